using System.Diagnostics;
using sydeTix.Localizer;

namespace sydeTix.VpnUtilities
{
    /// <summary>
    /// Helpers the VPN client wrappers share.
    /// </summary>
    public static class VpnUtils
    {
        public static bool IsProcessRunning(string processName)
        {
            return Process.GetProcessesByName(processName).Length > 0;
        }

        /// <summary>
        /// The localized text of resourceId, else defaultText.
        /// </summary>
        public static string GetResource(string resourceId, string defaultText)
        {
            string text;
            if (!string.IsNullOrEmpty(resourceId) && Localize.DefaultLocalizer.GetResourceByID(resourceId, out text) && !string.IsNullOrEmpty(text))
            {
                return text;
            }
            return defaultText;
        }
    }
}
