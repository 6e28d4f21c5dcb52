using System.Collections.Generic;
using System.IO;

using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.Localizer;

namespace sydeTix.ConfigMgr
{
    /// <summary>
    /// The usage limits the administrator ships in the active profile: CMPolicy.xml and
    /// UsageLimits.xml. Read-only.
    /// </summary>
    public class AdminDefinedUsagePolicy : AbstractUsagePolicy
    {
        private const string AdminUsageLimitConfigFileName = "UsageLimits.xml";

        public AdminDefinedUsagePolicy()
        {
            string profilePath = ActivePath.GetActiveProfilePath();
            if (!string.IsNullOrEmpty(profilePath))
            {
                _cmPolicyPath = Path.Combine(profilePath, ConfigManager.ProfileCMPolicyFileName);
                _usageLimitPath = Path.Combine(profilePath, AdminUsageLimitConfigFileName);
            }
        }

        /// <summary>
        /// The profile's limits are not written by the client; always false.
        /// </summary>
        public override bool SaveUserUsageLimits(List<UserUsageAlert> userUsageAlerts)
        {
            _log.Error("Admin defined usage limits are read-only");
            return false;
        }

        /// <summary>
        /// The string of the profile's resources for the user's locale.
        /// </summary>
        public override string GetResourceId(string id)
        {
            string display = string.Empty;
            string profilePath = ActivePath.GetActiveProfilePath();
            if (!string.IsNullOrEmpty(profilePath)
                && !new Localize(profilePath).GetResourceByID(CurrentUserUtils.GetUserLocale(), id, out display))
            {
                _log.Error("Locale {0} id {1} is empty", CurrentUserUtils.GetUserLocale(), id);
            }
            return display;
        }
    }
}
