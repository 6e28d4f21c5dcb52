using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Stores the device information
    /// </summary>
    [Serializable]
    public class DeviceInfoConfig
    {
        public DeviceInfoConfig()
        {
            // The list is created here so an empty PnPEnumList element produces an empty list
            // rather than null.
            PnPEnums = new List<string>();
        }

        [XmlArray("PnPEnumList")]
        [XmlArrayItem("PnPEnum", typeof(string))]
        public List<string> PnPEnums { get; set; }
    }

    /// <summary>
    /// Persists the device config store into an xml file
    /// </summary>
    internal class DeviceConfigStore
    {
        private const string _configFile = "PnPEnums.xml";
        private DeviceInfoConfig _config;
        public DeviceInfoConfig Config
        {
            get { return _config; }
        }



        /// <summary>
        /// The path is fixed when the store is constructed.
        /// </summary>
        private string _configFileFullPath = CurrentUserUtils.GetCommonUserAppDataPath() + @"\" +_configFile;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceConfigStore()
        {
        }

        /// <summary>
        /// Destructor to Cleanup the resource.
        /// </summary> 
        ~DeviceConfigStore()
        {
        }

        /// <summary>
        /// Initializes the class and loads the config file and template file.
        /// </summary>
        /// 
        public void Initialize()
        {
            // Config stays null until this runs, and also stays null if loading fails.
            LoadConfigFile();
        }

        /// <summary>
        /// Loads the config file.
        /// </summary>
        private void LoadConfigFile()
        {
            FileStream fs = null;
            try
            {

                // Read it from a file in xml format using DeSerialize.
                XmlSerializer useroptions = new XmlSerializer(typeof(DeviceInfoConfig));
                fs = new FileStream(_configFileFullPath, FileMode.Open, FileAccess.Read);
                _config = (DeviceInfoConfig)useroptions.Deserialize(fs);
            }
            catch (Exception )
            {
                _config = null;
            }
            finally
            {
                // The stream is closed on every path, so the file is not held open after a failed
                // deserialize.
                if (fs != null)
                {
                    fs.Close();
                    fs = null;
                }
            }
        }

    }

}
