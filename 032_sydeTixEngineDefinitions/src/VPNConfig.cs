/*
 * Plain data classes that describe a VPN profile. VPNConfig implements IVPNConfig with
 * auto-properties that group the settings into five option objects: launch, connectivity, gateway,
 * authentication and corporate network. Most options come in pairs, an Allow flag next to the
 * setting it governs, and the classes store both without making one depend on the other. The only
 * logic is in VPNConfigAuthOptions, where three read-only flags are computed from the single
 * AuthMethod value.
 */
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.BasicStructs;

namespace sydeTix.EngineDefinitions
{
    /// <summary>
    /// Represents the basic IVPN information
    /// </summary>
    public class VPNConfig : IVPNConfig
    {
        public int ProfileID { get; set; }
        
        public EnumVPNType ConfiguredType { get; set; }

        /// <summary>
        /// VPNConfig never creates its option objects, so each of these properties is null until a
        /// caller assigns an instance.
        /// </summary>
        public VPNConfigLaunchOptions VPNConfigLaunchOptions { get; set; }   

        public VPNConfigConnectivityOptions VPNConfigConnectivityOptions { get; set; }

        public VPNConfigGatewayOptions VPNConfigGatewayOptions { get; set; }

        public VPNConfigAuthOptions VPNConfigAuthOptions { get; set; }

        public VPNConfigCorpNwOptions VPNConfigCorpNwOptions { get; set; }
    }

    /// <summary>
    /// Each Allow flag here sits beside its matching setting, for example AllowAutoConnect beside
    /// AutoConnect. Nothing in the class stops AutoConnect being true while AllowAutoConnect is
    /// false.
    /// </summary>
    public class VPNConfigLaunchOptions
    {
        public bool AllowAutoConnect { get; set; }
        public bool AutoConnect { get; set; }
        /// <summary>
        /// Null until set. An empty list and a null list are separate states that callers must
        /// handle.
        /// </summary>
        public List<EnumMediaType> AllowedAutoMediaTypes { get; set; }
        public bool AllowAutoConnectInheritedConnection { get; set; }
        public bool AutoConnectInheritedConnection { get; set; }

        public bool AllowVPNOnDemand { get; set; }
        public bool VPNOnDemand { get; set; }
    }

    public class VPNConfigConnectivityOptions
    {
        /// <summary>
        /// The time and count values in this class have no unit or range given in the code, and any
        /// int is accepted.
        /// </summary>
        public bool AllowWaitConnectionTimeout { get; set; }
        public int WaitConnectionTimeout { get; set; }

        public bool AllowAutoReconnect { get; set; }
        public bool AutoReconnect { get; set; }
        public int NumberOfAttempts { get; set; }

        public bool AllowAutoTeardown { get; set; }
        public bool AutoTeardown { get; set; }

        public bool AllowTunnelMonitoring { get; set; }
        public bool TunnelMonitoring { get; set; }
        public int MonitoringPollInterval { get; set; }

        public bool AllowDisconnectOnNetworkSwitch { get; set; }
        public bool DisconnectOnNetworkSwitch { get; set; }

        public bool AllowRunHidden { get; set; }

        public bool RunHidden { get; set; }
    }

    public class VPNConfigGatewayOptions
    {
        public bool AllowGatewaySelection { get; set; }
        public bool GatewaySelection { get; set; }
        public string DefaultDestination { get; set; }
        /// <summary>
        /// The INI route has both a flag and the file's full text, kept as a string in
        /// IniFileContent rather than a path.
        /// </summary>
        public bool AllowGatewayViaIniFile { get; set; }
        public bool GatewayViaIniFile { get; set; }
        public string IniFileContent { get; set; }

        public bool AllowGatewayViaEntry { get; set; }
        public bool GatewayViaEntry { get; set; }
        public string Name { get; set; }
        public string WebUrl { get; set; }
        public bool AllowVPNAuthType { get; set; }
        /// <summary>
        /// This uses EnumNortelVPNAuthType, which is separate from the EnumVPNAuthType held by
        /// VPNConfigAuthOptions.AuthMethod.
        /// </summary>
        public EnumNortelVPNAuthType VPNAuthType { get; set; }
        public string GroupId { get; set; }
        public string GroupPassword { get; set; }
    }

    public class VPNConfigAuthOptions 
    {
        public bool AllowAuthByCertificate { get; set; }
        /// <summary>
        /// This has no setter. It is recomputed from AuthMethod on every read, so setting
        /// AuthMethod to Certificate makes it true.
        /// </summary>
        public bool AuthByCertificate { get { return AuthMethod == EnumVPNAuthType.Certificate; } }

        public bool AllowMasterAccount { get; set; }

        public bool AllowAuthByUserOptions { get; set; }
        /// <summary>
        /// This is the only stored value behind AuthByCertificate, AuthByUserOptions and
        /// UseMasterAccount. To switch the authentication mode, change this property.
        /// </summary>
        public EnumVPNAuthType AuthMethod { get; set; } //'Use Master Account' or '<type>' - User Specified
        public bool AuthByUserOptions { get { return AuthMethod == EnumVPNAuthType.UserOptions; } }

        public string AccountName { get; set; }
        /// <summary>
        /// The Require flags only record which credentials are expected. The values themselves are
        /// kept in the string properties below as given.
        /// </summary>
        public bool RequireUserName { get; set; }
        public bool RequireDomain { get; set; }
        public bool RequirePassword { get; set; }
        public bool RequirePin { get; set; }
        public bool RequirePasscode { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string Pin { get; set; }
        public string TokenPin { get; set; }
        public string UserStringFormat { get; set; }
        /// <summary>
        /// This is true only while AuthMethod is Account. Like the other two derived flags, it
        /// cannot be assigned directly.
        /// </summary>
        public bool UseMasterAccount { get { return AuthMethod == EnumVPNAuthType.Account; } }
        public bool AllowRealm { get; set; }
        public string Realm { get; set; }
    }

    /// <summary>
    /// Each setting has an Allow flag beside it. The message text and its EnumMessageType are
    /// stored separately from the flags that decide whether the message applies.
    /// </summary>
    public class VPNConfigCorpNwOptions
    {
        public bool AllowVpnOnCorpNetwork { get; set; }
        public bool VpnOnCorpNetwork { get; set; }

        public bool AllowVpnOnCorpNetworkWithMessage { get; set; }
        public bool VpnOnCorpNetworkWithMessage { get; set; }

        public string WarningMessage { get; set; }
        public EnumMessageType WarningMessageType { get; set; }
    }
}
