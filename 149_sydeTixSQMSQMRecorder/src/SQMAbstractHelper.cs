/*
 * Base class for the SQM record helpers, supplying the identifiers they stamp onto records. It
 * provides the customer ID, profile ID, profile version and a combined "<id>.V<version>" string;
 * each call asks ConfigManager for the current profile. It also reads the install ID from the
 * local-machine registry. Every profile getter returns an empty string when there is no profile or
 * the field is empty.
 */
using System;
using System.Linq;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.galroLor;
using System.Data;
using sydeTix.ConfigMgr;
using System.Security;
using sydeTix.SensitiveDataStore;
using Microsoft.Win32;

namespace sydeTix.SQM.SQMRecorder
{
    public abstract class SQMAbstractHelper
    {

        #region Public Functions

        /// <summary>
        /// Method to get the Customer ID
        /// </summary>
        /// <returns> Returns a string</returns>
        public string GetCompanyID()
        {
            string customerID = string.Empty;
            Profile dProfile = sydeTix.ConfigMgr.ConfigManager.ConfigManagerInstance.GetProfileProperties();

            // AccountID is the value reported as the company or customer ID.
            if (dProfile != null && !string.IsNullOrEmpty(dProfile.AccountID))
            {
                customerID = dProfile.AccountID;
            }

            return customerID;
        }

        /// <summary>
        /// Method to get the Profile ID
        /// </summary>
        /// <returns>Returns string</returns>
        public string GetProfileID()
        {
            string profileID = string.Empty;

            Profile profile = ConfigManager.ConfigManagerInstance.GetProfileProperties();

            if (profile != null && !string.IsNullOrEmpty(profile.ProfileID))
            {
                profileID = profile.ProfileID;
            }

            return profileID;
        }

        /// <summary>
        /// Method to get the Profile version
        /// </summary>
        /// <returns>Returns string</returns>
        public string GetProfileVersion()
        {
            string profileVersion = string.Empty;
            Profile profile = ConfigManager.ConfigManagerInstance.GetProfileProperties();
            if (profile != null && !string.IsNullOrEmpty(profile.Version))
            {
                profileVersion = profile.Version;
            }
            return profileVersion;
        }

        /// <summary>
        /// Method to get the Profile ID and version as &lt;profileid&gt;.V&lt;version&gt;
        /// </summary>
        /// <returns>Returns string</returns>
        public string GetProfileIDVersion()
        {
            string profileVersion = string.Empty;
            Profile profile = ConfigManager.ConfigManagerInstance.GetProfileProperties();
            // Both parts must be non-empty: ProfileID "123" and Version "4" give "123.V4", and if
            // either is missing the whole value is empty.
            if (profile != null && !string.IsNullOrEmpty(profile.ProfileID) && !string.IsNullOrEmpty(profile.Version))
            {
                profileVersion = string.Format("{0}.V{1}", profile.ProfileID, profile.Version);
            }
            return profileVersion;
        }

        /// <summary>
        /// Api to get the Install ID from registry
        /// </summary>
        /// <returns></returns>
        protected string GetInstallID()
        {
            // This fallback text survives only when the registry key cannot be opened.
            string installID = "not defined";
            IAppLog _log = new AppLog("", true);
            
            const string UserInfoRegistryValue = "InstallID";

            // Read-only access is enough, and the key is closed once the value is read.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath);
            if (key != null)
            {
                // The as-cast yields null when InstallID is absent or stored as a non-string
                // registry type.
                installID = key.GetValue(UserInfoRegistryValue) as string;
                key.Close();
            }
            if (!string.IsNullOrEmpty(installID))
            {
                _log.Info("Open Mobile InstallID Information : {0}", installID);
            }
            // The value is XML-escaped here, so a character such as & comes back as &amp;.
            return SecurityElement.Escape(installID);
        }
        #endregion Public Functions
    }
}
