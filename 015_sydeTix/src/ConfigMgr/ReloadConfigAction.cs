/*
 * Handles a changed configuration file by choosing, from its file name, which store of the shared
 * ConfigManager instance to reload, and reports whether that reload succeeded. Engine and profile
 * files are recognized by name, and other files go first to the directory check and then to the
 * policy check. A successful directory update also records a UTC timestamp in the machine registry
 * under the active profile's key.
 */
using System;
using System.IO;
using Microsoft.Win32;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.galroLor;
namespace sydeTix.ConfigMgr
{
    /// <summary>
    /// Reloads engine and profile config files.
    /// </summary>
    internal class ReloadConfigAction {
        private IAppLog _logger;
        internal ReloadConfigAction() {
            _logger = new AppLog("", true);
        }

        public bool ExecuteReloadAction(string filePath) {
            _logger.TraceEnter();
            bool isOk = false;
            string fileName = Path.GetFileName(filePath);

            // Only the file name is compared, lower-cased on both sides, so folder and letter case
            // are ignored: "C:\cfg\ENGINE.XML" takes this branch.
            if (fileName.ToLower() == "Engine.xml".ToLower()) {
                isOk = ConfigManager.ConfigManagerInstance.ReloadEngineStore();
                if (isOk) {
                    // Mobile data configurations are rebuilt only after the engine store reloaded,
                    // so they are not refreshed from a failed load.
                    ConfigManager.ConfigManagerInstance.ReloadMBConfigurations(true);
                    _logger.Info("Engine.xml reload succeeded.");
                } else {
                    _logger.Info("Engine.xml reload failed");
                }
            } else if (fileName.ToLower() == "Profile.xml".ToLower()) {
                isOk = ConfigManager.ConfigManagerInstance.ReloadProfileStore();
                if (isOk) {
                    _logger.Info("Profile.xml reload succeeded.");
                } else {
                    _logger.Info("Profile.xml reload failed");
                }
            }
            else {
                string dirFileName = String.Empty;
                string policyFile = String.Empty;
                // The directory check runs before the policy check, so a file both accept is
                // treated as a directory; the out value, not the raw path, is what gets loaded. A
                // file neither accepts leaves isOk false.
                if (ConfigManager.ConfigManagerInstance.IsValidDirectoryFile(filePath, out dirFileName)) {
                    isOk = ConfigManager.ConfigManagerInstance.UpdateDirectory(dirFileName);
                    // storing the successful time of the directory update to registry
                    if (isOk) {
                        UpdateDirectorySuccessTime();
                        _logger.Info("Directory reload succeeded");
                    } else {
                        _logger.Info("Directory reload failed");
                    }
                }
                else if (ConfigManager.ConfigManagerInstance.IsValidPolicyFile(filePath, out policyFile)) {
                    isOk = ConfigManager.ConfigManagerInstance.UpdatePolicy(policyFile);
                    if (isOk) {
                        _logger.Info("Policy reload succeeded");
                    } else {
                        _logger.Info("Policy reload failed");
                    }
                }

            }
            _logger.TraceExit();
            return isOk;
        }

        /// <summary>
        /// Stores the Time when directory update is successful 
        /// </summary>

        private void UpdateDirectorySuccessTime()
        {
            try
            {
                string profileId = ActivePath.GetActiveProfileId();
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientConfigRegistryPath + "\\" + profileId, true);
                if (registryKey != null)
                {
                    // "u" gives the universal sortable form yyyy-MM-dd HH:mm:ssZ, taken from UTC
                    // so the stored value does not depend on the local time zone.
                    string LastUpdatetimeStamp = DateTime.UtcNow.ToString("u");
                    registryKey.SetValue("LastDirectoryUpdate", LastUpdatetimeStamp, RegistryValueKind.String);
                    registryKey.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged and swallowed, so a registry problem does not change
                // the reload result, which is still returned as successful.
                _logger.Info(ex.ToString());
            }
        }    
    }
}
