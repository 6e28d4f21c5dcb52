using System;
using System.IO;
using System.Linq;
using sydeTix.Logger;
using sydeTix.Constants;
using Microsoft.Win32;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Reads client settings under HKLM at Consts.LocalMachine_MobilityClientRegistryPath.
    /// </summary>
    public static class SharedRegkeyHelper
    {
        #region SetMaxWorkingSetSize Enable/Disable Methods
        /// <summary>
        /// Defaults to enabled. Only a string value other than "true" disables it.
        /// </summary>
        public static bool IsSetMaxWorkingSetEnabled()
        {
            bool retVal = true;
            try
            {
                // GetValue returns the "true" default when the value is absent and null when the
                // key is absent. A non-string value also becomes null through "as". All of these
                // leave the setting enabled.
                string EnableSetMaxWorkingSet = Registry.GetValue(Path.Combine("HKEY_LOCAL_MACHINE", Consts.LocalMachine_MobilityClientRegistryPath), "SetMaxWorkingSetEnabled", "true") as string;
                if (EnableSetMaxWorkingSet != null)
                {
                    // Any other string, such as "1" or "yes", disables it, because the match with
                    // "true" ignores case only.
                    retVal = string.Equals(EnableSetMaxWorkingSet, Boolean.TrueString, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception in IsSetMaxWorkingSetEnabled = {0}", ex);
            }
            return retVal;
        }
        #endregion

        /// <summary>
        /// Branding name in registry is of the form InstallBranding.
        /// Backward Compatibility - If Branding value is not present in registry then sydeTix
        /// will be the default branding.
        /// </summary>
        /// <returns>Returns enitity branding i.e. sydeTix if key not present</returns>
        public static string GetEntityName()
        {
            string brandingString = string.Empty;
            // Opened read-only. A missing key leaves brandingString empty, and it then gets the
            // default below.
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, false))
            {
                if (registryKey != null)
                {
                    brandingString = registryKey.GetValue("InstallBranding") as string; 
                }
            }
            // An empty InstallBranding value is treated the same as a missing or non-string one.
            if (string.IsNullOrEmpty(brandingString))
            {
                brandingString = "sydeTix";
            }
            return brandingString;
        }

        /// <summary>
        /// Method to Get current Refresh Mode Seeting from registry.
        /// </summary>
        /// <returns>The integer with current Refresh mode setting.</returns>
		public static int GetRefreshMode()
        {
            // Returns 0 when the key or value is missing. A value that is not a DWORD also gives
            // 0, because the failed cast is swallowed.
            int refreshModeKeyValue = 0;
            try
            {
                RegistryKey mobilityClientKey = GetMobilityClientKey();
                if (mobilityClientKey != null)
                {
                    refreshModeKeyValue = (Int32)mobilityClientKey.GetValue("RefreshMode", 0);
                    mobilityClientKey.Close();
                }
            }
            catch (Exception)
            {
            }
            return refreshModeKeyValue;
        }
		
        /// <summary>
        /// Returns null when the key does not exist. The caller owns the returned key and must
        /// close it.
        /// </summary>
        private static RegistryKey GetMobilityClientKey()
        {
            RegistryKey mobilityClientKey = null;
            mobilityClientKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath);
            return mobilityClientKey;
        }

        private static readonly IAppLog _log = new AppLog("SRHelper:", true);
    }
}
