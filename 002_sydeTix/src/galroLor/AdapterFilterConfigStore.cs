/*
 * Loads an adapter filter configuration from XML into Config when Initialize is called. A copy in
 * the common user app data folder is preferred; otherwise a folder named by a registry value is
 * tried. If neither file exists, Config is left unchanged; if reading fails, it becomes null, so
 * callers should check it.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.Constants;

namespace sydeTix.galroLor
{
    public class AdapterFilterConfigStore
    {
         const string _configFile = "AdapterFilter_V2.xml";

		
        /// <summary>
        /// Built when the instance is constructed, before Initialize runs.
        /// </summary>
        String _configFileFullPath = Path.Combine(CurrentUserUtils.GetCommonUserAppDataPath(), _configFile);


        AdapterFiltersConfig _config = null;
        public AdapterFiltersConfig Config { get { return _config; } }
        public AdapterFilterConfigStore()
        {
        }

        ~AdapterFilterConfigStore()
        {
        }

        public void Initialize()
        {
            LoadConfigFile();
        }

        void LoadConfigFile()
        {
            FileStream fs = null;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(AdapterFiltersConfig));
                if (File.Exists(_configFileFullPath))
                {
                    fs = new FileStream(_configFileFullPath, FileMode.Open, FileAccess.Read);
                }
                else
                {
                    // The fallback folder comes from the AppDataPath value under the machine-wide
                    // registry key.
                    string appData = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
                    string configInLocalMachineAppData = Path.Combine(appData, _configFile);
                    if (File.Exists(configInLocalMachineAppData))
                    {
                        fs = new FileStream(configInLocalMachineAppData, FileMode.Open, FileAccess.Read);
                    }
                }

                if (fs != null)
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // Prohibiting DTDs and setting no resolver stops the XML from pulling in
                    // external entities or documents.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    _config = (AdapterFiltersConfig)xs.Deserialize(XmlReader.Create(fs, settings));
                }
            }
            catch (Exception)
            {
                // Failures while reading or deserializing leave Config null instead of throwing.
                _config = null;
            }
            finally
            {
                if (fs != null)
                {
                    // Runs even when deserialization throws, so the file handle is released.
                    fs.Close();
                    fs = null;
                }
            }
        }
    }
}
