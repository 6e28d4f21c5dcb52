using System.Collections.Generic;

namespace sydeTix.Migrator
{
    /// <summary>
    /// MigrationSettings
    /// </summary>
    public class MigrationSettings
    {
        /// <summary>
        /// Name of the source software entry read from the migration settings xml.
        /// </summary>
        public string Software { get; set; }

        /// <summary>
        /// Install folder of the older client, used to locate its ini files.
        /// </summary>
        public string InstallPath { get; set; }

        /// <summary>
        /// Each entry points at one section and key inside an ini file.
        /// </summary>
        public List<IniSetting> IniSettings { get; set; }

        /// <summary>
        /// Uninstaller to run when the old client is removed, with the arguments in
        /// IPCRemovalUtilParam.
        /// </summary>
        public string IPCRemovalUtil { get; set;}

        public string IPCRemovalUtilParam { get; set; }
    }

    /// <summary>
    /// Ini Setting
    /// </summary>
    public class IniSetting
    {
        /// <summary>
        /// Key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Section
        /// </summary>
        public string Section { get; set; }

        /// <summary>
        /// IniFileName
        /// </summary>
        public string IniFileName { get; set; }
    }
}
