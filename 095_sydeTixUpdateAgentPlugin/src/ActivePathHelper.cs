using System.Collections.Generic;
using System.IO;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.galroLor;

namespace sydeTix.UpdateAgent.Plugin
{
    /// <summary>
    /// The update agent's folders: the active profile's configuration folder (read from the
    /// registry's active profile), its Updater caches there, and the active dial folder.
    /// </summary>
    internal static class ActivePathHelper
    {
        public static readonly string registryPath = Consts.LocalMachine_MobilityClientConfigRegistryPath;
        public const string activeProfileKeyName = "Active";
        private const string UpdaterFolder = "Updater";

        private static IDataStorePath _configPath;

        /// <summary>
        /// Re-reads the configuration folder, after the active profile has changed.
        /// </summary>
        public static void setConfigPath(IDataStorePath configPath)
        {
            _configPath = configPath;
        }

        public static string GetConfigPath()
        {
            if (_configPath == null)
                _configPath = new FromActiveConfigPath(registryPath, activeProfileKeyName);
            return _configPath.GetStorePath();
        }

        public static string GetDownloadCachePath()
        {
            return Path.Combine(GetConfigPath(), UpdaterFolder, "Download");
        }

        public static string GetUploadCachePath()
        {
            return Path.Combine(GetConfigPath(), UpdaterFolder, "Upload");
        }

        /// <summary>
        /// The upload caches that exist (the active profile's).
        /// </summary>
        public static IEnumerable<string> GetAllUploadCachePath()
        {
            var paths = new List<string>();
            if (Directory.Exists(GetUploadCachePath()))
                paths.Add(GetUploadCachePath());
            return paths;
        }

        public static string GetActiveDialPath()
        {
            return sydeTix.DialPhonebook.Util.GetActiveDialPath();
        }

        public static void SetRegistryActiveProfileId(string profileId)
        {
            ActivePath.SetRegistryValue(registryPath, activeProfileKeyName, profileId);
        }

        public static void SetActivationState(int state)
        {
            ActivePath.SetRegistryIntValue(registryPath, Consts.ActivationStateKeyName, state);
        }
    }
}
