namespace sydeTix.ConfigMgr
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    // Middle of the network directory schema: the Wi-Fi entry points and the authentication
    // procedures between NetworkDirectory.cs (head) and NetworkDirectory.Tail.cs (tail).

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class WifiEntryPoint {

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ssid;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("WildCardPattern")]
        public List<string> WildCardPattern;

        /// <remarks/>
        public int Security;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SecuritySpecified;

        /// <remarks/>
        public bool Broadcast;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BroadcastSpecified;

        /// <remarks/>
        public int KeyFormat;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeyFormatSpecified;

        /// <remarks/>
        public string KeyValue;

        /// <remarks/>
        public CertificateInfo Certificate;

        /// <remarks/>
        public bool ISEELEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ISEELEnabledSpecified;

        /// <remarks/>
        public string AuthenticationMethod;

        /// <remarks/>
        public string Prefix;

        /// <remarks/>
        public string Suffix;

        /// <remarks/>
        public WifiEntryPointPostConnectURL PostConnectURL;

        /// <remarks/>
        public int INPR;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool INPRSpecified;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class CertificateInfo {

        /// <remarks/>
        public string IssuedTo;

        /// <remarks/>
        public string IssuedBy;
    }

    /// <summary>
    /// Either a URL, or UseGatewayReturned (true: take the URL the gateway returns).
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class WifiEntryPointPostConnectURL {

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("URL", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("UseGatewayReturned", typeof(bool))]
        public object Item;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ServerCertificate {

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Name", IsNullable=false)]
        public string[] ServerNameList;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("CA", IsNullable=false)]
        public string[] TrustedCAList;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ValidateCertificate;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool TrustAnyCA;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class UsePACType {

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Disabled", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("Enabled", typeof(UsePACTypeEnabled))]
        public object Item;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class UsePACTypeEnabled {

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Auto", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Manual", typeof(object))]
        public object Provisioning;
    }

    /// <summary>
    /// A certificate named by its issuer and subject.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class CertificateType {

        /// <remarks/>
        public string IssuedTo;

        /// <remarks/>
        public string IssuedBy;
    }

    /// <summary>
    /// The outer identity is taken from the certificate, in the given format.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class CertificateCredentialSourceType {

        /// <remarks/>
        public string Format;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FASTMSCHAPV2AuthModeMachineCredentialSource {

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MachineAccount", typeof(object))]
        public object Item;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FASTMSCHAPV2AuthModeMachineOuterTunnel {

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Predefined", typeof(OuterTunnelPredefined))]
        [System.Xml.Serialization.XmlElementAttribute("UserSpecified", typeof(object))]
        public object Item;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FASTMSCHAPV2AuthModeUser {

        /// <remarks/>
        public FASTMSCHAPV2AuthModeUserOuterTunnel OuterTunnel;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FASTMSCHAPV2AuthModeUserOuterTunnel {

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Predefined", typeof(OuterTunnelPredefined))]
        [System.Xml.Serialization.XmlElementAttribute("UserSpecified", typeof(object))]
        public object Item;
    }

    /// <summary>
    /// A fixed outer identity.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OuterTunnelPredefined {

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("PEAP-GTC", Namespace="", IsNullable=false)]
    public class PEAPGTC {

        /// <remarks/>
        public ServerCertificate ServerCertificate;

        /// <remarks/>
        public bool FastReconnect;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("PEAP-MSCHAPV2", Namespace="", IsNullable=false)]
    public class PEAPMSCHAPV2 {

        /// <remarks/>
        public FASTMSCHAPV2AuthMode AuthMode;

        /// <remarks/>
        public ServerCertificate ServerCertificate;

        /// <remarks/>
        public bool FastReconnect;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("PEAP-TLS", Namespace="", IsNullable=false)]
    public class PEAPTLS {

        /// <remarks/>
        public PEAPTLSAuthMode AuthMode;

        /// <remarks/>
        public ServerCertificate ServerCertificate;

        /// <remarks/>
        public bool FastReconnect;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PEAPTLSAuthMode {

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Machine", typeof(TLSAuthModeMachine))]
        [System.Xml.Serialization.XmlElementAttribute("User", typeof(PEAPTLSAuthModeUser))]
        public object Item;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PEAPTLSAuthModeUser {

        /// <remarks/>
        public PEAPTLSAuthModeUserCredentialSource CredentialSource;

        /// <remarks/>
        public PEAPTLSAuthModeUserOuterTunnel OuterTunnel;
    }

    /// <remarks/>
    public enum PEAPTLSAuthModeUserOuterTunnelPredefinedValue {

        /// <remarks/>
        Anonymous,

        /// <remarks/>
        SubjectName,
    }

    /// <remarks/>
    public enum TLSAuthModeMachineOuterTunnelPredefinedValue {

        /// <remarks/>
        Anonymous,

        /// <remarks/>
        SubjectName,
    }

    /// <remarks/>
    public enum TLSAuthModeUserOuterTunnelPredefinedValue {

        /// <remarks/>
        Anonymous,

        /// <remarks/>
        SubjectName,
    }
}
