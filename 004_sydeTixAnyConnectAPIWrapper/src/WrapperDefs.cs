/*
 * Gathers string constants for finding the Cisco client through the Windows registry, for naming
 * its executable, process and service, and for the keys of connection parameters.
 */
using VpnApiLib;

namespace sydeTix.AnyConnectAPIWrapper
{
    public abstract class WrapperDefs
    {
        public const string CiscoRegKey = @"SOFTWARE\\Cisco\\Cisco AnyConnect VPN Client";
        /// <summary>
        /// This is a second registry path under the other client product name, kept next to
        /// CiscoRegKey.
        /// </summary>
        public const string CiscoRegKey_ver3 = @"SOFTWARE\\Cisco\\Cisco AnyConnect Secure Mobility Client";
        public const string InstallKeyName = @"InstallPathWithSlash";
        public const string CiscoExeName = "vpnui.exe";
        /// <summary>
        /// This is the executable name without its .exe extension.
        /// </summary>
        public const string CiscoProcessName = "vpnui";
        public const string CiscoServiceName = "vpnagent";
        public const string UpgradeMessage = "You are using an older version of the VPN Client. If you do not upgrade it, sydeTix Open Mobile will lose some functionality. Please contact you System Administrator or Help Desk for further assistance.";

        /// <summary>
        /// Each key string here is the same text as its constant's name.
        /// </summary>
        public static class ConnectionParameters
        {
            public const string Host = "Host";
            public const string GuiVisible = "GuiVisible";
            public const string AuthByCert = "AuthByCert";
            public const string AuthBySoftToken = "AuthBySoftToken";
            public const string AuthByHardToken = "AuthByHardToken";
        }
    }
}
