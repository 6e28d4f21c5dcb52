#region Using directives

using System;

#endregion Using directives

namespace sydeTix.VPNConfigUtil
{
    /// <summary>
    /// factory class creating a minimal VPNConnectionConfig for a vpn type
    /// </summary>
    internal static class VPNConnectionConfigFactory
    {
        /// <summary>
        /// construct a VPNConnectionConfig with default plugin configuration and a client item for the vpn type
        /// </summary>
        /// <param name="vpnType"></param>
        /// <param name="vpnName"></param>
        /// <returns></returns>
        public static VPNConnectionConfig ConstructFromConfig(sydeTix.Constants.EnumVPNType vpnType, string vpnName)
        {
            // Builds a skeleton config: every optional plugin element is created empty, so the
            // builders take their present-element branches rather than the null fallbacks.
            VPNConnectionConfig vpnConnectionConfig = new VPNConnectionConfig();
            // Convert.ToInt32 throws on a non-numeric profile ID; a null string converts to 0.
            vpnConnectionConfig.ProfileID = Convert.ToInt32(sydeTix.galroLor.ActivePath.GetActiveProfileId());

            // setup vpn client
            vpnConnectionConfig.VPNClient = new VPNClient();
            vpnConnectionConfig.VPNClient.name = vpnName;
            // The caller's enum is converted to the serialized client type enum stored in the
            // config.
            vpnConnectionConfig.VPNClient.VpnType = ConvertType.ToSC(vpnType);

            // setup plugin configuration
            vpnConnectionConfig.VpnPlugin = new VpnPlugin();
            PluginConfiguration pluginConfig = new PluginConfiguration();
            pluginConfig.AutoConnectEnabled = new AutoConnectEnabled();
            pluginConfig.AutoReconnect = new AutoReconnect();
            pluginConfig.AutoTeardown = new AutoTeardown();
            pluginConfig.VpnOnCorpNetwork = new VpnOnCorpNetwork();
            pluginConfig.TunnelMonitoring = new TunnelMonitoring();
            vpnConnectionConfig.VpnPlugin.VPNAccount = new VPNAccount();
            vpnConnectionConfig.VpnPlugin.PluginConfiguration = pluginConfig;

            // setup client specific item
            switch (vpnType)
            {
                // Each VPN type gets an empty client item of the type its builder casts to.
                case sydeTix.Constants.EnumVPNType.CheckPoint:
                    vpnConnectionConfig.VPNClient.Item = new CheckPoint();
                    break;
                case sydeTix.Constants.EnumVPNType.CiscoAnyConnect:
                    vpnConnectionConfig.VPNClient.Item = new CiscoAnyConnect();
                    break;
                case sydeTix.Constants.EnumVPNType.CiscoIPSec:
                    vpnConnectionConfig.VPNClient.Item = new CiscoIPSec();
                    break;
                // Juniper uses the generic VPNDetailType with no gateway or INI content set.
                case sydeTix.Constants.EnumVPNType.Juniper:
                    vpnConnectionConfig.VPNClient.Item = new VPNDetailType();
                    break;
                case sydeTix.Constants.EnumVPNType.JunosPulse:
                    vpnConnectionConfig.VPNClient.Item = new JunosPulse();
                    break;
                case sydeTix.Constants.EnumVPNType.NCP:
                    vpnConnectionConfig.VPNClient.Item = new NCP();
                    break;
                case sydeTix.Constants.EnumVPNType.Nortel:
                    vpnConnectionConfig.VPNClient.Item = new Nortel();
                    break;
                // None and any unlisted type leave the item null, so builders that use the
                // item unchecked would throw.
                case sydeTix.Constants.EnumVPNType.None:
                    vpnConnectionConfig.VPNClient.Item = null;
                    break;
            }
            return vpnConnectionConfig;
        }
    }
}
