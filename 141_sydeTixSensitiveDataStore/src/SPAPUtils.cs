/*
 * Keeps a small XML store, SPAP.xml under the common application-data folder, whose node "value"
 * attributes hold the USID dialer values and the SPAP points and public key. It guards the file
 * with an MD5 digest kept in the local-machine registry. The singleton constructor runs
 * InitSPAPFile once: it creates the file if absent, or compares its hash with the registry digest
 * and recreates it with default values on mismatch. ReadValue and WriteValue then address nodes by
 * a path relative to the root element, and every write saves the file and stores its new hash so
 * the next startup check matches.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Security.Cryptography;
using sydeTix.Logger;
using Microsoft.Win32;
using sydeTix.Constants;


namespace sydeTix.SensitiveDataStore
{
    /// <summary>
    /// This class provides utility functions for the SPAP component used by other SPAP classes
    /// </summary>
    internal class SPAPUtils 
    {        
        #region Private Constants

        private const string SPAP_XML_FILENAME = "SPAP.xml";
        private const string SPAP_DIGEST_KEY = "SPAPDigest";
        
        private const string SPAP_FOLDERNAME = @"NGC\spap";

        private const string VALUE_ATTRIBUTE = "value";
        private const string DIGEST_ATTRIBUTE = "digest";

        private const string CONFIG = "config";       
        private const string SPAP_NODE = "SPAP";
        private const string USID_NODE = "USID";

        private const string RPOINT = "rPoint";
        private const string EPOINT = "ePoint";
        private const string PUBLIC_KEY = "PublicKey";

        #endregion Private Constants        
        #region Singleton Implementation

        /// <summary>
        /// Static fields initialize in textual order, so this constructor runs first; _log is
        /// assigned inside it and has no initializer of its own, which is what keeps it set.
        /// </summary>
        private static readonly SPAPUtils _instance = new SPAPUtils();
        private static IAppLog _log;

        public static SPAPUtils Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion Singleton Implementation
        
        #region Private Variables

        /// <summary>
        /// Set by InitSPAPFile even when file creation failed; ReadValue and WriteValue use it to
        /// recreate the file if it was deleted after startup.
        /// </summary>
        private static string _strFile;

        /// <summary>
        /// Constructor for this class.
        /// - Initializes the SPAP file here, we do this at initialization itself
        /// - so that multiple threads will never try to create this file simultaneously
        /// </summary>
        private SPAPUtils()
        {
            _log = new AppLog("", true);
            InitSPAPFile();
        }

        /// <summary>
        /// Step 1: Get the Xml file for SPAP data
        /// Step 2: Read the MD5 sum for the SPAP.xml
        /// Step 3: Get the previous MD5 sum digest stored in the registry
        ///         If the two match, all is well
        ///         If they differ, recreate the file.
        /// Step 4: If the SPAP.xml exists, but no digest is present in registry,
        ///         then just write the digest to the registry.
        ///         
        /// Note: We need the MD5 check here because we want to ensure that
        ///       the user can't change the SPAP.xml outside OM, or replace
        ///       it with an old copy of the file.
        ///       In those cases, security will be compromised.
        /// </summary>
        private void InitSPAPFile()
        {
            string appDataLocalFolder = Path.Combine((Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).ToString()), SPAP_FOLDERNAME);
            if (!Directory.Exists(appDataLocalFolder))
            {
                Directory.CreateDirectory(appDataLocalFolder);
            }
            string strPath = Path.Combine(appDataLocalFolder, SPAP_XML_FILENAME);
            // A missing file is created with defaults and its digest written, replacing any older
            // digest in the registry.
            if (!File.Exists(strPath))
            {
                _log.Info("spap.xml not found......creating the file in location = " + strPath);
                CreateSPAPFile(strPath);
            }
            else
            {
                // Check if the XML file has been tampered, using the MD5 value
                // If it has been tampered, i.e. if it doesn't match the
                // digest stored in the registry, recreate the file
                string spapDigest = GetMD5HashFromFile(strPath);
                string spapDigestFromRegistry = GetSPAPDigest();
                // With no stored digest, the current file is kept and its hash becomes the
                // reference; GetSPAPDigest also returns empty when the registry read throws, so
                // that case ends here too.
                if (!String.IsNullOrEmpty(spapDigestFromRegistry))
                {
                    // Both sides come from GetMD5HashFromFile's lowercase hex, so the
                    // case-sensitive compare is consistent. Recreating resets rPoint, ePoint and
                    // PublicKey to empty and the USID values to their defaults.
                    if (!spapDigestFromRegistry.Equals(spapDigest))
                    {
                        _log.Info("spap.xml has been modified outside OM.. recreating file");
                        File.Delete(strPath);
                        CreateSPAPFile(strPath);
                    }
                }
                else
                {
                    if (!String.IsNullOrEmpty(spapDigest))
                    {
                        _log.Info("No SPAP.xml digest found in registry. Recreating digest");
                        UpdateSPAPDigest(spapDigest);
                    }
                }    
            }
            _strFile = strPath;
        }

        private bool CreateSPAPFile(string strPath)
        {
            bool retValue = true;
            try
            {
                
                // Two passes: the writer emits the root with empty USID and SPAP children, and
                // disposing it closes the still-open root; the document is then reloaded, the
                // value-bearing children are added, and it is saved over the same path.
                XmlDocument xmldoc = new XmlDocument();
                
                using (XmlTextWriter xw = new XmlTextWriter(strPath, Encoding.UTF8))
                {
                    xw.Formatting = Formatting.Indented;
                    xw.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                    xw.WriteStartElement(CONFIG);
                    xw.WriteStartElement(USID_NODE);
                    xw.WriteEndElement();
                    xw.WriteStartElement(SPAP_NODE);
                    xw.WriteEndElement();
                }
                xmldoc.Load(strPath);
                XmlNode root = xmldoc.DocumentElement;
                XmlNode usidNode = root.SelectSingleNode(USID_NODE);
                XmlElement xe;
                xe = xmldoc.CreateElement("DialerId");
                XmlElement xe1 = xmldoc.CreateElement("DialerCounter");
                // DialerId and DialerCounter start at the USID defaults; the three SPAP children
                // start with empty values.
                xe.SetAttribute(VALUE_ATTRIBUTE, USID.DEFAULT_ID);
                xe1.SetAttribute(VALUE_ATTRIBUTE, USID.DEFAULT_Counter.ToString());
                usidNode.AppendChild(xe);
                usidNode.AppendChild(xe1);

                XmlNode spapNode = root.SelectSingleNode(SPAP_NODE);
                xe = xmldoc.CreateElement(RPOINT);
                XmlElement xe2 = xmldoc.CreateElement(EPOINT);
                XmlElement xe3 = xmldoc.CreateElement(PUBLIC_KEY);
                xe2.SetAttribute(VALUE_ATTRIBUTE, String.Empty);
                xe.SetAttribute(VALUE_ATTRIBUTE, String.Empty);
                xe3.SetAttribute(VALUE_ATTRIBUTE, String.Empty);
                spapNode.AppendChild(xe);
                spapNode.AppendChild(xe2);
                spapNode.AppendChild(xe3);

                xmldoc.Save(strPath);

                // The hash is taken after the final Save so it matches the bytes InitSPAPFile will
                // hash on the next start.
                string hash = GetMD5HashFromFile(strPath);
                // Update the MD5 sum in registry
                if (!String.IsNullOrEmpty(hash))
                {
                    UpdateSPAPDigest(hash);
                }
            }
            catch (Exception ex)
            {
                // A failure while writing or reloading the XML is logged and reported as false;
                // any partly written file is left in place.
                _log.Error("Exception in creating spap.xml: {0}", ex);
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// This method reads the value attribute from the specified Xml node.
        /// </summary>
        
        public string ReadValue(string nodePath)
        {            
            // Returns an empty string when the node or its value attribute is missing, or on any
            // exception, so callers cannot tell that apart from a stored empty value.
            string valueAttribute = String.Empty;
            bool bReadValue = false;
            try
            {                
                // If the file was deleted since startup it is recreated with defaults, so the read
                // returns the default value.
                if (!File.Exists(_strFile))
                {
                    CreateSPAPFile(_strFile);
                }
                XmlNode spapNode;
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(_strFile);
                XmlElement root = xmldoc.DocumentElement;
                // nodePath is an XPath evaluated from the root element, e.g. "USID/DialerId" or
                // "SPAP/PublicKey".
                spapNode = root.SelectSingleNode(nodePath);
                if (spapNode != null)
                {
                    XmlAttributeCollection xmlAttributes = spapNode.Attributes;
                    if (xmlAttributes != null)
                    {
                        XmlNode xmlAttribute = xmlAttributes.GetNamedItem(VALUE_ATTRIBUTE);
                        if (xmlAttribute != null)
                        {
                            valueAttribute = xmlAttribute.Value;
                            bReadValue = true;
                        }
                    }
                }
                if (!bReadValue)
                {
                    _log.Error("Could not read value from node = {0}", nodePath);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return valueAttribute;  
        }


        public bool WriteValue(string nodePath, string valueToSet)
        {
            bool retValue = false;

            try
            {
                if (!File.Exists(_strFile))
                {
                    CreateSPAPFile(_strFile);
                }
                XmlNode spapNode;
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(_strFile);
                XmlElement root = xmldoc.DocumentElement;
                spapNode = root.SelectSingleNode(nodePath);
                // A missing node returns false before saving, so neither the file nor the registry
                // digest changes.
                if (spapNode == null)
                {
                    return retValue;
                }
                XmlAttributeCollection xmlAttributes = spapNode.Attributes;
                XmlNode xmlAttribute = null;
                // Only an existing value attribute is changed; a node without one is still saved
                // and rehashed, but the call returns false.
                if (xmlAttributes != null)
                {
                    xmlAttribute = xmlAttributes.GetNamedItem(VALUE_ATTRIBUTE);
                    if( xmlAttribute != null)
                    {
                        xmlAttribute.Value = valueToSet;
                        retValue = true;
                    }
                }

                // Rehashing after the save keeps the registry digest in step with the file;
                // otherwise the next startup would see a mismatch, recreate the file and discard
                // the written value.
                xmldoc.Save(_strFile);

                // Set digest values in registry
                string hash = GetMD5HashFromFile(_strFile);                
                if (!String.IsNullOrEmpty(hash))
                {
                    UpdateSPAPDigest(hash);
                }

                if (!retValue)
                {
                    _log.Error("Could not write value to node = {0}", nodePath);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);

            }
            return retValue;
        }        

        #endregion Private Variables 
      
        #region MD5 Sums and Digests         

        // Get the md5 hash from a file
        private string GetMD5HashFromFile(string fileName)
        {
            // Returns empty for a blank name or a missing file; callers skip storing an empty
            // hash.
            if (string.IsNullOrEmpty(fileName))
            {
                return String.Empty;
            }
            if (!File.Exists(fileName))
            {
                return string.Empty;
            }
            byte[] retVal;
            // FileShare.ReadWrite lets the hash be read while other handles hold the file open for
            // writing.
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                retVal = md5.ComputeHash(file);                
            }
            StringBuilder sb = new StringBuilder();
            // Each of the 16 MD5 bytes becomes two lowercase hex digits, giving a 32-character
            // string.
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));                 
            }
            return sb.ToString();
        }

        // Update the Digest registry key
        private void UpdateSPAPDigest(string spapDigest)
        {
            try
            {
                // If the key does not exist, nothing is stored; exceptions such as denied access
                // are only logged.
                using (RegistryKey spapClientDigestKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, true))
                {
                    if (spapClientDigestKey != null)
                        spapClientDigestKey.SetValue(SPAP_DIGEST_KEY, spapDigest);
                   
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception in UpdateSPAPDigest = {0}", ex);
            }

        }

        // Fetch the Digest registry key
        private string GetSPAPDigest()
        {           
            String spapDigest = String.Empty;
            try
            {
                // The key is opened with write access for this read as well, so a process that
                // cannot write it gets an exception here, which is logged and yields an empty
                // digest.
                using (RegistryKey spapClientDigestKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, true))
                {
                    if (spapClientDigestKey != null)
                    {
                        object value = spapClientDigestKey.GetValue(SPAP_DIGEST_KEY);
                        // A non-string value yields null from the as cast; InitSPAPFile tests with
                        // IsNullOrEmpty, which covers both null and empty.
                        if (value != null)
                            spapDigest = value as string;                        
                    }
                }

            }
            catch (Exception ex)
            {
                _log.Error("Exception in GetSPAPDigest = {0}", ex);
            }
            return spapDigest;
        }

        #endregion MD5 Sums and Digests
    }
}
