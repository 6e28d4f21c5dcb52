/*
 * Loads the GUI settings, which currently hold only the last selected skin, by deserializing an
 * XML file whose path is worked out once and kept in a static field.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace iMobility.Util
{
    [Serializable]
    public class CSkin
    {
        public String Name { get; set; }
        public String Filename { get; set; }
    }

    [Serializable]
    public class CGuiSettings
    {
        [XmlIgnore]
        static string _settingsFilename;

        [XmlIgnore]
        static string SettingsFilename
        {
            get
            {
                // The path is resolved on first use only. The per-user app-data file is preferred.
                // If it does not exist, the common app-data path is used even when that file is
                // missing too. The cached result is then returned on every later call.
                if (String.IsNullOrEmpty(_settingsFilename))
                {
                    _settingsFilename = App.AppSkin.Utilities.GetAppDataFilename("GuiSettings.xml");

                    if (!File.Exists(_settingsFilename))
                        _settingsFilename = App.AppSkin.Utilities.GetCommonAppDataFilename("GuiSettings.xml");
                }

                return _settingsFilename;
            }
        }

        // Last selected skin
        public CSkin SelectedSkin { get; set; }

        /// <summary>
        /// Load current settings
        /// </summary>
        public static CGuiSettings Load()
        {
            // Defaults (SelectedSkin null) are returned when the file is absent or when
            // deserialization throws, because the catch swallows the exception and res keeps this
            // instance.
            CGuiSettings res = new CGuiSettings();

            if (File.Exists(SettingsFilename))
            {
                try
                {
                    using (TextReader tr = new StreamReader(SettingsFilename))
                    {
                        XmlSerializer x = new XmlSerializer(typeof(CGuiSettings));
                        res = (CGuiSettings)x.Deserialize(tr);
                    }
                }
                catch { }
            }

            return res;
        }
    }
}
