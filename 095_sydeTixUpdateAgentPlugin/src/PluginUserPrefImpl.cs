/*
 * Keeps a small XML preference file in the common application data folder that records how many
 * credential prompts were shown and on which day. The constructor makes sure the file exists,
 * writing a template with an empty root when it is missing. GetCredentialPromptCount returns the
 * stored count only when the stored date is today, and returns 0 otherwise. UpdateProxyPref stores
 * a new count with today's date. Both load the file through SecuredXML and add the
 * UpdateAgent/Proxy branch first if it is absent. Exceptions are logged rather than thrown.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Globalization;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.UpdateAgent.Plugin
{
    public class PluginUserPrefImpl
    {
        /// <summary>
        /// Joined to the directory built in GetPrefPath, so every method reads and writes the same
        /// single file.
        /// </summary>
        private const string PluginUserPrefFileName = "PluginUserPref.xml";

        /// <summary>
        /// Starting content: only the root element, with no children. CreateProxyNode later adds
        /// the UpdateAgent/Proxy branch beneath it.
        /// </summary>
        private const string PluginUserPrefFormat = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + 
            "<PluginUserPref xsi:noNamespaceSchemaLocation=\"PluginUserPref.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema\">" +
            "</PluginUserPref>";

        private const string CredentialPromptCount = "CredentialPromptCount";
        private const string LastPrompt = "LastPrompt";
        private const string ProxyXPath = "UpdateAgent/Proxy";
        /// <summary>
        /// Month has no padding and day is always two digits, so month 3 and day 5 are written as
        /// the year followed by /3/05. The same pattern is used for writing and for exact parsing,
        /// so the two must stay identical.
        /// </summary>
        private const string DateFormat = "yyyy/M/dd";

        private IAppLog _log = new AppLog("`UA: ", true);

        public PluginUserPrefImpl()
        {
            // A failure here is only logged. The object is still built, and later reads fail
            // inside their own try blocks.
            CheckAndCreatePrefFile();
        }

        /// <summary>
        /// Returns true when the file already exists or was just created, and false when creation
        /// or path building failed.
        /// </summary>
        private bool CheckAndCreatePrefFile()
        {
            string prefPath = string.Empty;
            try
            {
                prefPath = GetPrefPath();
                // An existing file is kept as it is and its content is not checked.
                if (File.Exists(prefPath) == false)
                    return CreatePrefFormat(prefPath);
                return true;
            }
            catch (Exception ex)
            { _log.Info("exception occured - <{0}>", ex.Message); }
            return false;
        }

        private bool CreatePrefFormat(string prefPath)
        {
            try
            {
                // File.Create truncates any file at this path. The template bytes are then written
                // in UTF-8.
                FileStream fileStream = File.Create(prefPath);
                if (fileStream != null)
                {
                    byte[] textBytes = new UTF8Encoding(true).GetBytes(PluginUserPrefFormat);
                    fileStream.Write(textBytes, 0, textBytes.Length);
                    // The stream is closed before returning, so the later loads in this class can
                    // open the file.
                    fileStream.Close();
                    return true;
                }
            }
            catch (Exception ex)
            { _log.Error(ex); }
            return false;
        }
        /// <summary>
        /// Creates the directory if needed. Returns an empty string on failure, and later file
        /// calls on that empty path throw into their callers' catch blocks.
        /// </summary>
        private string GetPrefPath()
        {
            string sydetixPath = string.Empty;
            try
            {
                sydetixPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

                sydetixPath = System.IO.Path.Combine(sydetixPath, "NGC");

                if (!Directory.Exists(sydetixPath))
                {
                    Directory.CreateDirectory(sydetixPath);
                }
                string prefFilePath = System.IO.Path.Combine(sydetixPath, PluginUserPrefFileName);
                return prefFilePath;
            }
            catch (Exception ex)
            {
                _log.Info("exception occured - <{0}>", ex.Message);
            }
            return string.Empty;
        }
        /// <summary>
        /// Builds UpdateAgent/Proxy under the existing root with empty CredentialPromptCount and
        /// LastPrompt children. It changes the caller's document in place, so a later
        /// SelectSingleNode on the same root finds the new node.
        /// </summary>
        private bool CreateProxyNode(ref XmlDocument xmlDoc)
        {
            string prefPath = GetPrefPath();
            if (xmlDoc != null)
            {
                // Create root element - UpdateAgent
                XmlElement root = xmlDoc.DocumentElement;
                XmlElement updateagent = xmlDoc.CreateElement("UpdateAgent");
                XmlNode updateagentNode = root.AppendChild(updateagent);

                // Create Proxy
                XmlElement proxy = xmlDoc.CreateElement("Proxy");
                XmlNode proxyNode = updateagentNode.AppendChild(proxy);

                // Create credentialpromptcount
                XmlElement credentialpromptcount = xmlDoc.CreateElement(CredentialPromptCount);

                // Create lastpromptdate
                XmlElement lastprompt = xmlDoc.CreateElement(LastPrompt);

                proxyNode.AppendChild(credentialpromptcount);
                proxyNode.AppendChild(lastprompt);

                // Saving right away puts the new branch on disk even when the caller returns
                // without writing.
                xmlDoc.Save(prefPath);
            }
            return true;
        }

        public int GetCredentialPromptCount()
        {
            try
            {
                string prefPath = GetPrefPath();

                XmlDocument xmlDoc = new XmlDocument();
                if (xmlDoc == null)
                {
                    _log.Info("Loading plugin userpref error");
                    return 0;
                }
                
                xmlDoc = SecuredXML.ReadXML(prefPath, SecuredXML.UnSecureOption.None);
                XmlElement root = xmlDoc.DocumentElement;

                // The XPath is relative to the root element, so it matches only an UpdateAgent
                // child of the root.
                XmlNode proxyNode = root.SelectSingleNode(ProxyXPath);
                if (proxyNode == null)
                {
                    _log.Info("Proxy node was not available and created");
                    // A newly created branch has empty values, so 0 is the count it would yield
                    // anyway.
                    CreateProxyNode(ref xmlDoc);
                    return 0;
                }
                
                string credentialpromptcount = string.Empty;
                string lastprompt = string.Empty;

                // Child names are matched without regard to case. If an element appears twice, the
                // later one wins.
                if (proxyNode.HasChildNodes)
                {
                    for (int i = 0; i < proxyNode.ChildNodes.Count; i++)
                    {
                        XmlNode node = proxyNode.ChildNodes[i];

                        if (node != null)
                        {
                            if (string.Compare(node.Name, CredentialPromptCount, true) == 0)
                            {
                                credentialpromptcount = node.InnerText;
                            }
                            else if (string.Compare(node.Name, LastPrompt, true) == 0)
                            {
                                lastprompt = node.InnerText;
                            }
                        }

                    }
                }

                // Both values are required. An empty count or date, such as one left by
                // CreateProxyNode, gives 0.
                if (string.IsNullOrEmpty(credentialpromptcount) || string.IsNullOrEmpty(lastprompt))
                    return 0;

                // Text that is not a number throws here. The catch below turns that into 0.
                int count = Convert.ToInt32(credentialpromptcount);

                // The count is only kept for the current day. A stored 4 dated today returns 4,
                // while a stored 4 from any earlier day returns 0.
                if (IsValidDay(lastprompt))
                    return count;
                return 0;

            }
            catch (Exception ex)
            { _log.Error(ex); }
            return 0;
        }

        /// <summary>
        /// True only when the text parses exactly with DateFormat and falls on the local current
        /// calendar day.
        /// </summary>
        private bool IsValidDay(string date)
        {
            try
            {
                if (string.IsNullOrEmpty(date))
                    return false;
                DateTime lastPromptdate = new DateTime();
                lastPromptdate = default(DateTime);

                CultureInfo cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                // Parsing uses the fixed en-US culture, matching how UpdateProxyPref writes the
                // date. A day written with one digit does not match "dd" and is rejected.
                if (DateTime.TryParseExact(date, DateFormat, cultureInfo, DateTimeStyles.None, out lastPromptdate) == false)
                {
                    _log.Info("Invalid date format: {0}", date);
                    return false;
                }

                DateTime currDateTime = DateTime.Now;

                // Only year, month and day are compared, so the time of day does not matter.
                if (lastPromptdate.Year == currDateTime.Year && lastPromptdate.Month == currDateTime.Month && lastPromptdate.Day == currDateTime.Day)
                    return true;
                
            }
            catch (Exception ex)
            { _log.Error(ex); }
            return false;
        }

        public bool UpdateProxyPref(int currentPromptCount)
        {
            try
            {
                // Read once, so the stored date is the day this call began.
                DateTime currDateTime = DateTime.Now;

                string prefPath = GetPrefPath();

                XmlDocument xmlDoc = new XmlDocument();
                if (xmlDoc == null)
                {
                    _log.Info("Loading plugin userpref error");
                    return false;
                }

                xmlDoc = SecuredXML.ReadXML(prefPath, SecuredXML.UnSecureOption.None);
                XmlElement root = xmlDoc.DocumentElement;

                XmlNode proxyNode = root.SelectSingleNode(ProxyXPath);
                if (proxyNode == null)
                {
                    CreateProxyNode(ref xmlDoc);
                    // The lookup is repeated because CreateProxyNode changed this same document.
                    proxyNode = root.SelectSingleNode(ProxyXPath);
                    
                }

                if (proxyNode.HasChildNodes)
                {
                    for (int i = 0; i < proxyNode.ChildNodes.Count; i++)
                    {
                        XmlNode node = proxyNode.ChildNodes[i];

                        if (node != null)
                        {
                            if (string.Compare(node.Name, CredentialPromptCount, true) == 0)
                            {
                                // The integer is written as given. No range check is applied, so
                                // negative values are stored too.
                                node.InnerText = currentPromptCount.ToString();
                            }
                            else if (string.Compare(node.Name, LastPrompt, true) == 0)
                            {
                                node.InnerText = currDateTime.ToString(DateFormat, CultureInfo.CreateSpecificCulture("en-US"));
                            }
                        }
                    }
                    // The save happens only when Proxy has child nodes. A Proxy element with no
                    // children is left unwritten.
                    xmlDoc.Save(prefPath);
                }
            }
            catch (Exception ex)
            { _log.Error(ex); }
            return true;
        }
    }
}
