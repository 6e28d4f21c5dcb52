using System.IO;
using sydeTix.galroLor;

namespace sydeTix.AppLaunchLib
{
    /// <summary>
    /// Where the application sets are kept: the administrator's in the active profile, the user's
    /// in the logged-on user's data folder.
    /// </summary>
    static class AppUtil
    {
        public const string AdminConfigFile = "AppLauncher.xml";
        public const string QuickLaunchConfigFile = "QuickLaunchApps.xml";

        public static string GetCurrentUserAppDataPath()
        {
            return CurrentUserUtils.GetCurrentUserAppDataPath();
        }

        public static string GetQuickLaunchConfigFile()
        {
            return Path.Combine(Path.Combine(GetCurrentUserAppDataPath(), "QuickLaunch"), QuickLaunchConfigFile);
        }

        public static string GetAdminConfigFile()
        {
            return Path.Combine(ActivePath.GetActiveProfilePath(), AdminConfigFile);
        }
    }
}
