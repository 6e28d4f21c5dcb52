/*
 * Provides the XML serialization helpers and the store opener used by both configuration managers.
 * XmlSerializer turns objects into namespace-free XML fragments and back. GetCampusNetworkStore
 * registers a named store descriptor for an XML file path with DataStoreManager, then creates and
 * opens the store through DataStoreFactory and returns it as IXML.
 */
using sydeTix.DataStoreHelpers;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.OCRConfigMgr
{
    internal class XmlStoreHelper
    {

        /// <summary>
        /// Exceptions from malformed XML, or from a root element that does not match T, are not
        /// caught here; the callers shown wrap this call in their own try blocks.
        /// </summary>
        internal static T DeserializeFromXml<T>(string xml)
        {
            T result;
            XmlSerializer ser = new XmlSerializer(typeof(T));
            using (TextReader tr = new StringReader(xml))
            {
                result = (T)ser.Deserialize(tr);
            }
            return result;
        }

        /// <summary>
        /// Returns an XML fragment with no declaration and no xmlns attributes on the root, so it
        /// can be inserted as inner XML of an existing document. Any exception is logged and yields
        /// an empty string, which callers treat as failure. T drives the serializer, so obj must be
        /// a T.
        /// </summary>
        internal static string SerializeToXml<T>(Object obj)
        {
            try
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                XmlSerializer xsSubmit = new XmlSerializer(typeof(T));
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
                // the xsi and xsd namespace declarations to the root.
                namespaces.Add(string.Empty, string.Empty);
                StringBuilder sb = new StringBuilder();
                XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings() { OmitXmlDeclaration = true });
                xsSubmit.Serialize(writer, obj, namespaces);
                return sb.ToString();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return string.Empty;
            }

        }
        #region References
        /// <summary>
        /// Converts a UTF8 encoded byte array to a string.  Renders UTF8 XML documents into managed data types.
        /// </summary>
        /// <param name="characters"></param>
        /// <returns></returns>
        private static string UTF8ByteArrayToString(byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            string constructedString = encoding.GetString(characters);
            return (constructedString);
        }
        /// <summary>
        /// Converts a string into a UTF8 encoded byte array.  Prepares managed data to be placed in an XML document.
        /// </summary>
        /// <param name="pXmlString"></param>
        /// <returns></returns>
        private static byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }
        #endregion

        #region XmlStore

        static IAppLog _log = new AppLog("`OCRConfigMgr: ", true);
        
        /// <summary>
        /// Builds the same folder path as XMLFilesPathHelper.GetCampusNetworkStoreFilePath and
        /// creates the folder if needed. It appends the file name with a literal backslash and does
        /// not create the file. Exceptions are logged and give an empty string.
        /// </summary>
        internal static string GetCampusNetworkStoreFilePath()
        {
            try
            {
                string strFile = string.Empty;
                string CurAppdataPath = CurrentUserUtils.GetCurrentUserAppDataPath();
                string CampusNetworksDirectory = System.IO.Path.Combine(CurAppdataPath, "CampusNetworks");
                if (!Directory.Exists(CampusNetworksDirectory))
                {
                    Directory.CreateDirectory(CampusNetworksDirectory);
                }
                strFile = CampusNetworksDirectory + @"\CampusNetworks.xml";
                _log.Info("Campus Networks file path = {0}", strFile);
                return strFile;
            }
            catch (Exception ex)
            {
                if (_log != null)
                {
                    _log.Info("MultiAccountMgr : Exception in GetAccountsStoreFilePath {0}", ex.Message);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// storeName and xmlFilePath are checked before the try, so an empty value throws to the
        /// caller instead of returning null. Inside the try, a missing descriptor is registered
        /// with the requested access, and one pointing to another file is removed and registered
        /// anew. A registration with the same path is reused as it is, including its registered
        /// access. The store is then created by name and opened with eStoreAccessType, and any
        /// exception there returns null.
        /// </summary>
        internal static IXML GetCampusNetworkStore(string storeName, string xmlFilePath, accessType eStoreAccessType)
        {
            if (String.IsNullOrEmpty(storeName))
            {
                throw new Exception("Store name can not be null or blank");
            }
            if (String.IsNullOrEmpty(xmlFilePath))
            {
                throw new Exception("Xml file path  can not be null or blank");
            }

            DataStoreFactory dsFactory = null;
            try
            {
                DataStoreManager _m = new DataStoreManager();
                IDatastoreDescriptor desc = _m.FindStore(storeName);
                if (desc == null)
                {
                    desc = new DatastoreDescriptor();
                    desc.AllowedAccess = eStoreAccessType;
                    desc.StorageMedia = storageType.XML;
                    desc.StoreName = storeName;
                    desc.PhysicalResource = xmlFilePath;
                    _m.AddStore(storeName, desc);
                }
                else
                {
                    //If the store is already there in configuration, but pointing to a different physical path, do this 
                    if (desc.PhysicalResource != xmlFilePath)
                    {
                        // Re-registering, rather than editing the descriptor, is what lets one
                        // store name move between files when it is requested with a different
                        // path.
                        _m.RemoveStore(storeName);
                        desc = new DatastoreDescriptor();
                        desc.AllowedAccess = eStoreAccessType;
                        desc.StorageMedia = storageType.XML;
                        desc.StoreName = storeName;
                        desc.PhysicalResource = xmlFilePath;
                        _m.AddStore(storeName, desc);
                    }
                } // else if desc is not null.

                dsFactory = new DataStoreFactory();
                dsFactory.CreateStore(storeName);
                dsFactory.DataStore.Open(eStoreAccessType);
            }
            catch (Exception ex)
            {
                _log.Error("Exception: {0}", ex.Message);
                return null;
            }
            if (dsFactory == null)
            {
                return null;
            }
            // A store that does not implement IXML yields null through the as cast.
            return (dsFactory.DataStore) as IXML;
        }
        #endregion 
    }
}
