/*
 * Bundles, as public fields, a VPN client's name, that client's configuration XML kept as a
 * string, the plugin configuration and the account settings, each starting non-null.
 */
using sydeTix.PluginConstants;
using System.Xml.Serialization;
using System.Diagnostics;
using sydeTix.Shared.MultiUserAccount;
using os = System.Diagnostics.EventLog;


namespace sydeTix.VPNAssistantPlugin
{
    #region VpnConfiguration

    public class VpnConfiguration
    {
        public string VpnClientName = "";
        public string VpnClientConfigurationXML = "";
        public PluginConfiguration pluginConfiguration = new PluginConfiguration();
        public VPNAccount       vpnAccount = new VPNAccount();
    }
    

    #endregion VpnConfiguration
}
