#pragma warning disable 1591

namespace sydeTix.VPNConfigUtil
{
    using System.Xml.Serialization;

    // The rest of the VPNConnectionConfigEx.XML schema (the part in VPNConfigSerializer.cs holds
    // VPNConnectionConfig, VPNClient, Aventail, VPNDetailType, Gateway and CheckPoint).

    /// <summary>
    /// Which element VPNClient.Item was read from.
    /// </summary>
    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType {
        Aventail,
        CheckPoint,
        CiscoAnyConnect,
        CiscoAnyConnectSSL,
        CiscoIPSec,
        Custom,
        Juniper,
        JunosPulse,
        NCP,
        Nortel,
        SoftRemote,
        [XmlEnum("None")]
        None,
    }

    public enum MediaType {
        WiFi,
        Ethernet,
        MobileData,
        Dial,
        DSL,
    }

    [XmlType(AnonymousType = true)]
    public class CiscoIPSec {
        public string DefaultDestination;

        public bool RunHiddenEnabled;
    }

    [XmlType(AnonymousType = true)]
    public class Custom {
    }

    [XmlType(AnonymousType = true)]
    public class CiscoAnyConnect {
        public string DefaultDestination;

        public bool RunHiddenEnabled;

        public bool AuthByCertificate;

        [XmlIgnore()]
        public bool AuthByCertificateSpecified;
    }

    [XmlType(AnonymousType = true)]
    public class JunosPulse {
        public string DefaultDestination;

        public string Realm;

        public bool AuthByCertificate;

        [XmlIgnore()]
        public bool AuthByCertificateSpecified;
    }

    [XmlType(AnonymousType = true)]
    public class SoftRemote {
    }

    [XmlType(AnonymousType = true)]
    public class NCP {
        public string DefaultDestination;

        public bool AuthByCertificate;

        [XmlIgnore()]
        public bool AuthByCertificateSpecified;
    }

    [XmlType(AnonymousType = true)]
    public class Nortel {
        public string DefaultDestination;

        public bool RunHiddenEnabled;

        public NortelVPNAuthType VPNAuthType;

        public string GroupId;

        public string GroupPassword;

        public bool AuthByCertificate;

        [XmlIgnore()]
        public bool AuthByCertificateSpecified;
    }

    [XmlType(AnonymousType = true)]
    public class VpnPlugin {
        public VPNAccount VPNAccount;

        public PluginConfiguration PluginConfiguration;
    }

    [XmlType(AnonymousType = true)]
    public class VPNAccount {
        public string AccountName;

        public bool UseMasterAccount;

        public bool UserNameProvided;

        public bool DomainProvided;

        public bool PasswordProvided;

        public bool PinProvided;

        public bool PasscodeProvided;

        public string UserStringFormat;
    }

    [XmlType(AnonymousType = true)]
    public class PluginConfiguration {
        public AutoConnectEnabled AutoConnectEnabled;

        [XmlArrayItem("MediaType")]
        public MediaType[] AllowedMediaTypes;

        public AutoReconnect AutoReconnect;

        public AutoTeardown AutoTeardown;

        public bool DisconnectOnNetworkSwitch;

        public int WaitConnectionTimeout;

        public TunnelMonitoring TunnelMonitoring;

        public VpnOnCorpNetwork VpnOnCorpNetwork;

        public bool GatewaySelectionEnabled;

        public bool VPNOnDemandEnabled;
    }

    [XmlType(AnonymousType = true)]
    public class AutoConnectEnabled {
        [XmlAttribute()]
        public bool allowForInheritedConnection;

        [XmlText()]
        public bool Value;
    }

    [XmlType(AnonymousType = true)]
    public class AutoReconnect {
        public bool AutoReconnectEnabled;

        public int NumberOfAttempts;
    }

    [XmlType(AnonymousType = true)]
    public class AutoTeardown {
        public bool AutoTeardownEnabled;
    }

    [XmlType(AnonymousType = true)]
    public class VpnOnCorpNetwork {
        [XmlAttribute()]
        public bool Enabled;

        [XmlElement("WarnMessageString")]
        public VpnOnCorpNetworkWarnMessageString[] WarnMessageString;
    }

    [XmlType(AnonymousType = true)]
    public class VpnOnCorpNetworkWarnMessageString {
        [XmlAttribute()]
        public string ResourceId;

        [XmlAttribute()]
        public MessageType MsgType;
    }

    [XmlType(AnonymousType = true)]
    public class TunnelMonitoring {
        public bool MonitoringEnabled;

        public int MonitoringPollInterval;
    }
}

#pragma warning restore 1591
