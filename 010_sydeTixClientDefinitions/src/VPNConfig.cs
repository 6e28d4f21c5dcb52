/*
 * Holds the settings of one VPN profile as serializable data contracts: a root object carries a
 * profile number, a VPN type and five nested option groups for launch, connectivity, gateway,
 * authentication and corporate-network behaviour. Every property is marked [DataMember] and every
 * class uses the same contract namespace, so incoming data must use that namespace for its members
 * to bind. Most settings come as a pair, an Allow-prefixed bool beside the setting itself, and
 * nothing here ties one to the other, so any such check happens in the code that reads these
 * objects. The classes have no logic and share no state.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using System.Xml.Serialization;


namespace sydeTix.ClientDefinitions
{
    /// <summary>
    /// VPN Configuration Class
    /// </summary>
    [Serializable, DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CVPNConfig
    {
        /// <summary>
        /// When a member is absent from incoming data the serializer leaves its default, so
        /// ProfileID reads as 0.
        /// </summary>
        [DataMember]
        public int ProfileID { get; set; }
        [DataMember]
        public EnumVPNType ConfiguredType { get; set; }
        /// <summary>
        /// Each option group is a separate reference-type contract and stays null unless it is
        /// assigned or present in the serialized input, so readers must null-check it before use.
        /// </summary>
        [DataMember]
        public CVPNConfigLaunchOptions VPNConfigLaunchOptions{get;set;}
        [DataMember]
        public CVPNConfigConnectivityOptions VPNConfigConnectivityOptions { get; set; }
        [DataMember]
        public CVPNConfigGatewayOptions VPNConfigGatewayOptions { get; set; }
        [DataMember]
        public CVPNConfigAuthOptions VPNConfigAuthOptions { get; set; }
        [DataMember]
        public CVPNConfigCorpNwOptions VPNConfigCorpNwOptions { get; set; }

        /// <summary>
        /// The constructor sets nothing, so a new instance has all five option groups null;
        /// DataContractSerializer does not run constructors when deserializing, so setup placed
        /// here would not reach deserialized objects.
        /// </summary>
        public CVPNConfig()
        {
           
        }

    }


    /// <summary>
    /// VPN Configuration Launch Options Class
    /// </summary>
    [Serializable, DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CVPNConfigLaunchOptions
    {
        [DataMember]
        public bool AllowAutoConnect { get; set; }
        [DataMember]
        public bool AutoConnect { get; set; }
        /// <summary>
        /// Stays null rather than empty when not supplied, so check for null before enumerating.
        /// </summary>
        [DataMember]
        public List<EnumMediaType> AllowedAutoMediaTypes { get; set; }
        [DataMember]
        public bool AllowAutoConnectInheritedConnection { get; set; }
        [DataMember]
        public bool AutoConnectInheritedConnection { get; set; }
        [DataMember]
        public bool AllowVPNOnDemand { get; set; }
        [DataMember]
        public bool VPNOnDemand { get; set; }
    }


    /// <summary>
    /// VPN Configuration Connectivity Options Class
    /// </summary>
    [Serializable, DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CVPNConfigConnectivityOptions
    {
        [DataMember]
        public bool AllowWaitConnectionTimeout { get; set; }
        /// <summary>
        /// A plain int with no unit or range enforced here; whether it applies depends on callers
        /// reading AllowWaitConnectionTimeout.
        /// </summary>
        [DataMember]
        public int WaitConnectionTimeout { get; set; }
        [DataMember]
        public bool AllowAutoReconnect { get; set; }
        [DataMember]
        public bool AutoReconnect { get; set; }
        /// <summary>
        /// No range is enforced, so zero or negative values pass through unchanged; an omitted
        /// value arrives as 0.
        /// </summary>
        [DataMember]
        public int NumberOfAttempts { get; set; }
        [DataMember]
        public bool AllowAutoTeardown { get; set; }
        [DataMember]
        public bool AutoTeardown { get; set; }
        [DataMember]
        public bool AllowTunnelMonitoring { get; set; }
        [DataMember]
        public bool TunnelMonitoring { get; set; }
        /// <summary>
        /// Like the other numeric settings, accepted as given with no validation.
        /// </summary>
        [DataMember]
        public int MonitoringPollInterval { get; set; }
        [DataMember]
        public bool AllowDisconnectOnNetworkSwitch { get; set; }
        [DataMember]
        public bool DisconnectOnNetworkSwitch { get; set; }
        [DataMember]
        public bool AllowRunHidden { get; set; }
        [DataMember]
        public bool RunHidden { get; set; }
    }

    /// <summary>
    /// VPN Configuration Gateway Options Class
    /// </summary>
    [Serializable, DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CVPNConfigGatewayOptions
    {
        [DataMember]
        public bool AllowGatewaySelection { get; set; }
        [DataMember]
        public bool GatewaySelection { get; set; }
        [DataMember]
        public string DefaultDestination { get; set; }
        [DataMember]
        public bool AllowGatewayViaIniFile { get; set; }
        [DataMember]
        public bool GatewayViaIniFile { get; set; }
        /// <summary>
        /// Holds the text of the file itself rather than a path, and is serialized in full with the
        /// object.
        /// </summary>
        [DataMember]
        public string IniFileContent { get; set; }
        [DataMember]
        public bool AllowGatewayViaEntry { get; set; }
        [DataMember]
        public bool GatewayViaEntry { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string WebUrl { get; set; }
        [DataMember]
        public bool AllowVPNAuthType { get; set; }
        /// <summary>
        /// Uses a different enum from AuthMethod in the authentication options; the two members are
        /// set independently and nothing here keeps them consistent.
        /// </summary>
        [DataMember]
        public EnumNortelVPNAuthType VPNAuthType { get; set; }
        [DataMember]
        public string GroupId { get; set; }
        [DataMember]
        public string GroupPassword { get; set; }

    }

    /// <summary>
    /// VPN Configuration Authentication Options Class
    /// </summary>
    [Serializable, DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CVPNConfigAuthOptions
    {
        [DataMember]
        public bool AllowAuthByCertificate { get; set; }
        [DataMember]
        public bool AllowMasterAccount { get; set; }
        [DataMember]
        public bool AllowAuthByUserOptions { get; set; }
        [DataMember]
        public EnumVPNAuthType AuthMethod { get; set; }
        [DataMember]
        public string AccountName { get; set; }
        [DataMember]
        public bool RequireUserName { get; set; }
        [DataMember]
        public bool RequireDomain { get; set; }
        [DataMember]
        public bool RequirePassword { get; set; }
        [DataMember]
        public bool RequirePin { get; set; }
        [DataMember]
        public bool RequirePasscode { get; set; }
        /// <summary>
        /// Free text stored as given; no format is applied to UserName or Domain in these classes.
        /// </summary>
        [DataMember]
        public string UserStringFormat { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public string Domain { get; set; }
        [DataMember]
        public string Pin { get; set; }
        [DataMember]
        public string TokenPin { get; set; }
        [DataMember]
        public bool AllowRealm { get; set; }
        [DataMember]
        public string Realm { get; set; }

    }

    /// <summary>
    /// VPN Configuration Corporate Network Options Class
    /// </summary>
    [Serializable, DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CVPNConfigCorpNwOptions
    {
        [DataMember]
        public bool AllowVpnOnCorpNetwork { get; set; }
        [DataMember]
        public bool VpnOnCorpNetwork { get; set; }
        [DataMember]
        public bool AllowVpnOnCorpNetworkWithMessage { get; set; }
        [DataMember]
        public bool VpnOnCorpNetworkWithMessage { get; set; }
        [DataMember]
        public string WarningMessage { get; set; }
        /// <summary>
        /// When omitted, the serializer leaves the enum's zero value.
        /// </summary>
        [DataMember]
        public EnumMessageType WarningMessageType { get; set; }

    }

}
