using sydeTix.Constants;

namespace sydeTix.EngineDefinitions
{
    ///<tag>Mandatory</tag>
    ///<maps-to>Profile/VPNConfig element</maps-to>
    /// <summary>
    /// Represents the basic IVPN configuration interface
    /// </summary>
    public interface IVPNConfig
    {
        /// <summary>
        /// The configuration profile id
        /// </summary>
        int ProfileID { get; set; }

        /// <summary>
        /// The configured VPN type
        /// </summary>
        EnumVPNType ConfiguredType { get; set; }

        /// <summary>
        /// Options that control how and when the VPN is launched, such as auto-connect,
        /// inherited-connection auto-connect, and on-demand start.
        /// </summary>
        VPNConfigLaunchOptions VPNConfigLaunchOptions { get; set;}

        /// <summary>
        /// Represents all members pertaining to VPN connetivity options in intellimobility configuration
        /// </summary>
        VPNConfigConnectivityOptions VPNConfigConnectivityOptions { get; set; }

        /// <summary>
        /// Represents all members pertaining to VPN gateway options in intellimobility configuration
        /// </summary>
        VPNConfigGatewayOptions VPNConfigGatewayOptions { get; set; }

        /// <summary>
        /// Authentication options. The certificate, user-options and master-account flags are all
        /// derived from AuthMethod, so set AuthMethod rather than those flags.
        /// </summary>
        VPNConfigAuthOptions VPNConfigAuthOptions { get; set; }

        /// <summary>
        /// Represents all members pertaining to corporate network options in intellimobility configuration
        /// </summary>
        VPNConfigCorpNwOptions VPNConfigCorpNwOptions { get; set; }

    }
}
