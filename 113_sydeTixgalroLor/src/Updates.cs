using System;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using System.DirectoryServices;

using sydeTix.Constants;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    public static class Updates
    {
        //Reads the time of the last profile update of the active profile.
        //The method is used to display Last Updated property on the UI.
        public static string GetlastProfileUpdate()
        {
            string strLastUpdate = string.Empty;
            // Without an active profile there is no per-profile key, so the empty string is
            // returned.
            string id = ActivePath.GetActiveProfileId();
            if (!String.IsNullOrEmpty(id))
            {
                try
                {
                    RegistryKey cKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientConfigRegistryPath + @"\"
                        + id, false);
                    if (cKey != null)
                    {
                        strLastUpdate = cKey.GetValue("LastUpdated") as String;
                        // The key is closed before conversion; an exception in GetValue skips
                        // Close and leaves the handle for finalization.
                        cKey.Close();
                        strLastUpdate = ConvertToLocalTime(strLastUpdate);
                    }
                }
                catch (Exception)
                {
                }
            }

            return strLastUpdate;
        }

        public static string GetlastSQMUpload()
        {
            string strLastUpdate = string.Empty;
            try
            {
                RegistryKey cKey = Registry.LocalMachine.OpenSubKey(Consts
                    .LocalMachine_MobilityClientRegistryPath, false);
                if (cKey != null)
                {
                    // A missing or non-string value becomes null, which ConvertToLocalTime passes
                    // back unchanged.
                    strLastUpdate = cKey.GetValue("LastSQMUpload") as String;
                    cKey.Close();
                    strLastUpdate = ConvertToLocalTime(strLastUpdate);
                }

            }
            catch (Exception)
            {
            }

            return strLastUpdate;

        }

        /// <summary>
        /// Returns the time of last directory change
        /// </summary>
        /// <returns> Time that directory was last changed OR empty string if unknown</returns>
        public static string GetlastDirectoryUpdate()
        {
            string strLastUpdate = string.Empty;
            string id = ActivePath.GetActiveProfileId();
            if (!String.IsNullOrEmpty(id))
            {
                try
                {
                    RegistryKey cKey = Registry.LocalMachine.OpenSubKey(Consts
                        .LocalMachine_MobilityClientConfigRegistryPath + @"\" + id, false);
                    if (cKey != null)
                    {
                        // Same per-profile key as the profile update time, read under a different
                        // value name.
                        strLastUpdate = cKey.GetValue("LastDirectoryUpdate") as String;
                        cKey.Close();
                        strLastUpdate = ConvertToLocalTime(strLastUpdate);
                    }
                }
                catch (Exception)
                {
                }
            }

            return strLastUpdate;
        }

        /// <summary>
        /// Convert the DateTime written by the server API into the correct format for displaying.
        /// </summary>
        /// <param name="utcTime"></param>
        /// <returns></returns>
        private static string ConvertToLocalTime(string utcTime)
        {
            string localTime = utcTime;
            DateTime utcDateTime;
            // Only the "u" universal sortable pattern (yyyy-MM-dd HH:mm:ss'Z') is accepted; any
            // other text, including null or empty, is returned unchanged.
            if (DateTime.TryParseExact(utcTime, "u", null, System.Globalization.DateTimeStyles.None, out utcDateTime))
            {
                // "R" gives RFC1123 text, e.g. "2020-03-05 14:07:00Z" becomes "Thu, 05 Mar 2020
                // 14:07:00 GMT". The parsed value keeps its original clock time, so the display is
                // not shifted to local time.
                localTime = utcDateTime.ToString("R");
            }
            return localTime;
        }

        /// <summary>
        /// Reads whether any of the update types in the given mask is disabled.
        /// </summary>
        /// <param name="flagMask">The mask of flags indicating what update types to check.</param>
        /// <returns>True if any of the flags in the mask is set.</returns>
        public static bool ReadUpdateFlag(int flagMask)
        {
            bool result = false;
            // Any registry failure, including missing rights, is swallowed and reported as not
            // disabled.
            try
            {
                RegistryKey cKey = Registry.LocalMachine.OpenSubKey(Consts
                        .LocalMachine_MobilityClientRegistryPath, false);
                if (cKey != null)
                {
                    // A missing value reads as 0, meaning nothing disabled. The cast assumes a
                    // DWORD; a value of another type throws and falls through to false.
                    int DisableUpdateTypes = (int)cKey.GetValue("DisabledUpdateTypes", 0);
                    // Nonzero test on the masked bits; with the sign bit in both mask and value
                    // the result is negative and reads as false. Example: mask 0x4 against stored
                    // 0x6 gives 4, so true.
                    result = (DisableUpdateTypes & flagMask) > 0;
                    cKey.Close();
                }
            }
            catch (Exception) {}
            return result;
        }
    }
}
