/*
 * Loads lists of wizard settings from a fixed XML file in the app-data folder, and keeps the last
 * saved output folder in a second small XML file. ODFWizardConfig and its Flag and NetworkType
 * items are mapped by XmlSerializer attributes. ODFWizardConfigStore deserializes them when
 * Initialize is called and exposes the result through Config, which is null before that call or
 * after any load error. ODFWizardSavePath writes a LastSavedPath/Path document with CreateXML.
 * That file must exist before WritePath or ReadSavedPath are used, since both open it and throw if
 * it is missing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using sydeTix.galroLor;


namespace ODFWizard
{
    [Serializable]
    public class ODFWizardConfig
    {
        /// <summary>
        /// Creates empty lists, so an XML file that lacks one of these six elements still gives an
        /// empty, non-null list. deviceRadio and deviceFamily are not created here and stay null
        /// when their elements are absent.
        /// </summary>
        public ODFWizardConfig()
        {
            ErrorResult = new List<String>();
            deviceFlags = new List<Flag>();
            deviceBaudRates = new List<String>();
            devicePnPID = new List<String>();
            deviceRatMode = new List<string>();
            deviceNetworkType = new List<NetworkType>();
        }

        /// <summary>
        /// Each list is written as a wrapper element named by XmlArray, holding one child per item
        /// named by XmlArrayItem, e.g. an ATCommandErrorResult element containing ErrorResult
        /// children.
        /// </summary>
        [XmlArray(ElementName = "ATCommandErrorResult")]
        [XmlArrayItem("ErrorResult", typeof(String))]
        public List<String> ErrorResult { get; set; }

        [XmlArray(ElementName = "DeviceFlags")]
        [XmlArrayItem("Flag", typeof(Flag))]
        public List<Flag> deviceFlags { get; set; }

        [XmlArray(ElementName = "DeviceBaudRate")]
        [XmlArrayItem("BaudRates", typeof(String))]
        public List<String> deviceBaudRates { get; set; }

        [XmlArray(ElementName = "DevicePnPIDShared")]
        [XmlArrayItem("PnPIDShared", typeof(String))]
        public List<String> devicePnPID { get; set; }

        [XmlArray(ElementName = "DeviceRadioEnabled")]
        [XmlArrayItem("RadioEnabled", typeof(String))]
        public List<String> deviceRadio { get; set; }

        [XmlArray(ElementName = "DeviceRatModeEnabled")]
        [XmlArrayItem("RatModeEnabled", typeof(String))]
        public List<String> deviceRatMode { get; set; }

        [XmlArray(ElementName = "DefaultNetworkType")]
        [XmlArrayItem("NetworkType", typeof(NetworkType))]
        public List<NetworkType> deviceNetworkType { get; set; }

        [XmlArray(ElementName = "RATModeFamily")]
        [XmlArrayItem("Family", typeof(String))]
        public List<String> deviceFamily { get; set; }

    }
    /// <summary>
    /// Maps an element whose Description attribute labels the entry and whose text content is the
    /// value; NetworkType with Description x and text y gives Description x and Value y.
    /// </summary>
    [Serializable]
    public class NetworkType
    {
        [XmlAttribute(AttributeName = "Description")]
        public string Description { get; set; }

        [XmlText()]
        public string Value { get; set; }
    }
    /// <summary>
    /// Has the same attribute-plus-text shape as NetworkType and is used for the items of
    /// DeviceFlags.
    /// </summary>
    [Serializable]
    public class Flag
    {
        [XmlAttribute(AttributeName = "Description")]
        public string Description { get; set; }

        [XmlText()]
        public string Value { get; set; }


    }

    public class ODFWizardConfigStore
    {
        /// <summary>
        /// Resolved once when the store is constructed; the file name is fixed.
        /// </summary>
        private string _configFileFullPath = Path.Combine(sydeTix.galroLor.CurrentUserUtils.GetCommonUserAppDataPath(), "ODFWzdConfig.xml");
        private ODFWizardConfig _config;

        public ODFWizardConfig Config { get { return _config; } }

        public void Initialize()
        {
            LoadConfigFile();
        }


        /// <summary>
        /// Any failure, such as a missing file or XML that does not match ODFWizardConfig, is
        /// swallowed and leaves _config null, so readers of Config must check for null.
        /// </summary>
        private void LoadConfigFile()
        {
            FileStream fs = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ODFWizardConfig));
                fs = new FileStream(_configFileFullPath, FileMode.Open, FileAccess.Read);
                _config = (ODFWizardConfig)serializer.Deserialize(fs);
            }
            catch (Exception)
            {

                _config = null;
            }
            finally
            {
                // Closes the stream whether or not deserialization succeeded; fs is still null
                // when the FileStream constructor itself threw.
                if (fs != null)
                {
                    fs.Close();
                    fs = null;
                }
            }
        }

    }
    public class ODFWizardSavePath
    {
        String _configFileFullPath;
        public ODFWizardSavePath()
        {
            // The saved-path file lives in a LOGS subfolder of the app-data folder, under the name
            // held in Consts.ODFFilePath.
            _configFileFullPath = Path.Combine(sydeTix.galroLor.CurrentUserUtils.GetCommonUserAppDataPath(), "LOGS\\" + Consts.ODFFilePath);
        }

        /// <summary>
        /// Creates or overwrites the file with a standalone declaration, two-space indentation and
        /// one value nested as ODFWizardSavedData, then LastSavedPath, then Path.
        /// </summary>
        public void CreateXML(String value)
        {
            XmlTextWriter writer = new XmlTextWriter(_configFileFullPath, System.Text.Encoding.UTF8);
            writer.WriteStartDocument(true);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 2;
            writer.WriteStartElement("ODFWizardSavedData");
            createNode(value, writer);
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
        }
        void createNode(String value, XmlTextWriter writer)
        {
            writer.WriteStartElement("LastSavedPath");
            writer.WriteStartElement("Path");
            writer.WriteString(value);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns the trimmed text of the last Path element anywhere in the document, or null when
        /// there is none. The file must exist, because opening it throws otherwise.
        /// </summary>
        public String ReadSavedPath()
        {
            XmlDataDocument xmldoc = new XmlDataDocument();
            // A null resolver keeps the document from fetching external resources while it loads.
            xmldoc.XmlResolver = null;
            XmlNodeList xmlnode;
            int i = 0;
            String SavedPath = null;
            FileStream fs = new FileStream(_configFileFullPath, FileMode.Open, FileAccess.Read);
            xmldoc.Load(fs);
            xmlnode = xmldoc.GetElementsByTagName("Path");
            for (i = 0; i <= xmlnode.Count - 1; i++)
            {
                // An empty Path element gives an empty string.
                SavedPath = xmlnode[i].InnerText.Trim();
            }
            fs.Close();
            return SavedPath;
        }

        /// <summary>
        /// Replaces the text of the existing Path element and saves the whole document back. When
        /// that element is missing, the file is saved again unchanged, so only CreateXML can put a
        /// path into a file that has none.
        /// </summary>
        public void WritePath(String strpath)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(_configFileFullPath);
            XmlNode node = doc.SelectSingleNode("/ODFWizardSavedData/LastSavedPath/Path") as XmlElement;
            if (node != null)
            {
                node.InnerText = strpath;
            }
            doc.Save(_configFileFullPath);

        }
    }
}
