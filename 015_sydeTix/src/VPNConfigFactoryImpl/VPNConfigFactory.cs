/*
 * Chooses a builder for one VPN connection configuration and returns the finished engine config.
 * CreateVPNConfig stores its input, its VPN type (converted by ConvertType.ToLC) and its profile
 * ID in static fields. It then builds one of seven builder types and passes it to
 * ConstructVPNConfig. That method runs the builder's five option steps and stamps the stored type
 * and profile ID onto the result. Because these values live in static fields, each call overwrites
 * the values left by the previous call.
 */
using sydeTix.Constants;
using sydeTix.VPNConfigFactoryImpl;
using sydeTix.VPNConfigUtil;
using sydeTix.EngineDefinitions;

namespace sydeTix.VPNConfigFactoryImpl
{
    internal class VPNConfigFactory
    {
        /// <summary>
        /// These fields hold the values from the most recent CreateVPNConfig call.
        /// ConstructVPNConfig reads _vpnType and _profileId rather than taking them as arguments,
        /// so both must be assigned before it runs.
        /// </summary>
        private static VPNConnectionConfig _vpnConnectionConfig;
        private static EnumVPNType _vpnType;
        private static int _profileId;
        public static IVPNConfig CreateVPNConfig(VPNConnectionConfig vpnConnectionConfig)
        {
            _vpnConnectionConfig = vpnConnectionConfig;
            // A null configuration returns null here, before VPNClient.VpnType is read.
            if (_vpnConnectionConfig == null)
                return null;
            
            _vpnType = ConvertType.ToLC(vpnConnectionConfig.VPNClient.VpnType);
            _profileId = vpnConnectionConfig.ProfileID;
            

            // Only seven types have a builder. Aventail, Custom, SoftRemote and None, and any
            // other value, leave the switch and the method returns null.
            switch(_vpnType)
            {
                case EnumVPNType.CheckPoint:
                    VPNConfigBuilder checkPointVpnBuilder  = new CheckPointConfigBuilder(_vpnConnectionConfig);
                    return ConstructVPNConfig(checkPointVpnBuilder);
                case EnumVPNType.CiscoAnyConnect:
                    VPNConfigBuilder ciscoAnyConnectVpnBuilder = new CiscoAnyConnectConfigBuilder(_vpnConnectionConfig);
                    return ConstructVPNConfig(ciscoAnyConnectVpnBuilder);
                case EnumVPNType.CiscoIPSec:
                    VPNConfigBuilder ciscoIPSecVpnBuilder = new CiscoIPSecConfigBuilder(_vpnConnectionConfig);
                    return ConstructVPNConfig(ciscoIPSecVpnBuilder);
                case EnumVPNType.Juniper:
                    VPNConfigBuilder juniperVpnBuilder = new JuniperConfigBuilder(_vpnConnectionConfig);
                    return ConstructVPNConfig(juniperVpnBuilder);
                case EnumVPNType.JunosPulse:
                    VPNConfigBuilder junosPulseVpnBuilder = new JunosPulseConfigBuilder(_vpnConnectionConfig);
                    return ConstructVPNConfig(junosPulseVpnBuilder);
                case EnumVPNType.NCP:
                    VPNConfigBuilder NCPVpnBuilder = new NCPConfigBuilder(_vpnConnectionConfig);
                    return ConstructVPNConfig(NCPVpnBuilder);
                case EnumVPNType.Nortel:
                    VPNConfigBuilder nortelVpnBuilder = new NortelConfigBuilder(_vpnConnectionConfig);
                    return ConstructVPNConfig(nortelVpnBuilder);
            }
            return null;
        }

        private static IVPNConfig ConstructVPNConfig(VPNConfigBuilder vpnBuilder)
        {
            // The five option steps run in this fixed order on the same builder. Type and profile
            // ID are set last on the builder's VPNConfig, which is the object returned.
            vpnBuilder.VPNConfigLaunchOptions();
            vpnBuilder.VPNConfigAuthOptions();
            vpnBuilder.VPNConfigConnectivityOptions();
            vpnBuilder.VPNConfigCorpNwOptions();
            vpnBuilder.VPNConfigGatewayOptions();
            vpnBuilder.VPNConfig.ConfiguredType = _vpnType;
            vpnBuilder.VPNConfig.ProfileID = _profileId;
            return vpnBuilder.VPNConfig;
        }
    }    
}
