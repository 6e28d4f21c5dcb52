/*
 * Describes an authentication procedure document as a tree of XML-serializable classes, rooted at
 * an <AuthProcedure> element named after its class. The root holds one Protocol, and the name of
 * that element's child, such as TLS or FAST-GTC, selects which BaseEapProtocol subclass
 * XmlSerializer builds. The protocol carries an auth mode, server certificate rules and, for FAST
 * variants, PAC settings. An auth mode in turn nests a User or Machine mode, a credential source,
 * and outer and inner tunnel identity formats. Subclass constructors set a name or type string, so
 * that string follows the element that was matched.
 */
using System;
using System.Xml.Serialization;

namespace sydeTix.OCRConfigMgr
{
    //EAP Authentication Protocol
    [XmlRoot]
    public class AuthProcedure
    {
        /// <summary>
        /// Read from the Name attribute of the root element.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlElement("Protocol")]
        public Protocol protocol { get; set; }
    }

    public class Protocol
    {
        /// <summary>
        /// XmlSerializer picks the subclass from the child element's name; for example, a
        /// &lt;FAST-GTC&gt; child becomes a FastGtc. An element name not listed here is not bound
        /// to ProtocolType.
        /// </summary>
        [XmlElement(ElementName = "TTLS-PAP", Type = typeof(TtlsPap))]
        [XmlElement(ElementName = "PEAP-TLS", Type = typeof(PeapTls))]
        [XmlElement(ElementName = "PEAP-GTC", Type = typeof(PeapGtc))]
        [XmlElement(ElementName = "FAST-MSCHAPV2", Type = typeof(FastMschapv2))]
        [XmlElement(ElementName = "TTLS-GTC", Type = typeof(TtlGtc))]
        [XmlElement(ElementName = "TLS", Type = typeof(Tls))]
        [XmlElement(ElementName = "PEAP-MSCHAPV2", Type = typeof(PeapMschapv2))]
        [XmlElement(ElementName = "FAST-GTC", Type = typeof(FastGtc))]
        [XmlElement(ElementName = "FAST-TLS", Type = typeof(FastTls))]
        [XmlElement(ElementName = "TTLS-MSCHAPV2", Type = typeof(TtlsMschapv2))]
        public BaseEapProtocol ProtocolType { get; set; }
    }

    public class BaseEapProtocol
    {
        /// <summary>
        /// Filled by each subclass constructor. Because it is public with no attribute,
        /// XmlSerializer also reads and writes it as a &lt;ProtocolName&gt; element, which would
        /// replace the constructor value on read.
        /// </summary>
        public string ProtocolName { get; set; }

        [XmlElement(ElementName = "AuthMode", Type = typeof(BaseAuthMode))]
        public BaseAuthMode AuthMode { get; set; }

        [XmlElement(ElementName = "ServerCertificate", Type = typeof(ServerCertificate))]
        public ServerCertificate ServerCertificate { get; set; }

        /// <summary>
        /// Parsed as an XML boolean, so the text must be true, false, 1 or 0, unlike the "yes"
        /// strings in the auth protocols file.
        /// </summary>
        [XmlElement(ElementName = "FastReconnect", Type = typeof(bool))]
        public bool FastReconnect { get; set; }
    }

    //EAP Authentication Protocols
    public class PeapMschapv2 : BaseEapProtocol
    {
        public PeapMschapv2()
        {
            ProtocolName = "PEAP-MSCHAPV2";
        }
    }

    public class Tls : BaseEapProtocol
    {
        public Tls()
        {
            ProtocolName = "TLS";
        }
    }

    public class PeapTls : BaseEapProtocol
    {
        public PeapTls()
        {
            ProtocolName = "PEAP-TLS";
        }
    }

    public class PeapGtc : BaseEapProtocol
    {
        public PeapGtc()
        {
            ProtocolName = "PEAP-GTC";
        }
        /// <summary>
        /// Only the PEAP-GTC variant carries this extra element.
        /// </summary>
        [XmlElement(ElementName = "EncryptionLabelVersion")]
        public string EncryptionLabelVersion { get; set; }
    }

    public class FastMschapv2 : BaseEapProtocol
    {
        public FastMschapv2()
        {
            ProtocolName = "FAST-MSCHAPV2";    
        }
        /// <summary>
        /// Each of the three FAST variants adds a UsePAC block; the other protocols have none.
        /// </summary>
        [XmlElement(ElementName = "UsePAC", Type = typeof(UsePac))]
        public UsePac UsePAC { get; set; }
    }

    public class FastGtc : BaseEapProtocol
    {
        public FastGtc()
        {
            ProtocolName = "FAST-GTC";
        }
        [XmlElement(ElementName = "UsePAC", Type = typeof(UsePac))]
        public UsePac UsePAC { get; set; }
    }

    public class FastTls : BaseEapProtocol
    {
        public FastTls()
        {
            ProtocolName = "FAST-TLS";
        }
        [XmlElement(ElementName = "UsePAC", Type = typeof(UsePac))]
        public UsePac UsePAC { get; set; }
    }

    public class TtlsPap : BaseEapProtocol
    {
        public TtlsPap()
        {
            ProtocolName = "TTLS-PAP";    
        }
    }

    public class TtlsMschapv2 : BaseEapProtocol
    {
        public TtlsMschapv2()
        {
            ProtocolName = "TTLS-MSCHAPV2";        
        }
    }

    /// <summary>
    /// The element name TTLS-GTC maps to this class even though the class name differs.
    /// </summary>
    public class TtlGtc : BaseEapProtocol
    {
        public TtlGtc()
        {
            ProtocolName = "TTLS-GTC";        
        }
    }

    //Authentication Methods
    public class BaseAuthMode
    {
        /// <summary>
        /// Set by the User and Machine subclass constructors; it stays null on a plain
        /// BaseAuthMode.
        /// </summary>
        public string AuthModeName { get; set; }

        public BaseAuthMode()
        {
        }


        /// <summary>
        /// Nests a second BaseAuthMode chosen by element name, so an &lt;AuthMode&gt; holds a
        /// &lt;User&gt; or &lt;Machine&gt; child whose own fields carry the credential source and
        /// tunnels.
        /// </summary>
        [XmlElement(ElementName = "User", Type = typeof(AuthMode_User))]
        [XmlElement(ElementName = "Machine", Type = typeof(AuthMode_Machine))]
        public BaseAuthMode AuthModeType { get; set; }

        [XmlElement(ElementName = "CredentialSource", Type = typeof(BaseCredentialSource))]
        public BaseCredentialSource CredentialSource { get; set; }

        /// <summary>
        /// Has no XmlElement attribute, so it binds to child elements named OuterTunnel and
        /// InnerTunnel by default.
        /// </summary>
        public OuterTunnel OuterTunnel { get; set; }

        public InnerTunnel InnerTunnel { get; set; }
    }

    public class AuthMode_User : BaseAuthMode
    {
        public AuthMode_User()
        {
            AuthModeName = "User";
        }
    }

    public class OuterTunnel
    {
        /// <summary>
        /// The outer identity may be user-specified, predefined or taken from the credential
        /// source; the inner tunnel below allows only the last two.
        /// </summary>
        [XmlElement("UserSpecified", typeof(UserSpecifiedFormat))]
        [XmlElement("Predefined", typeof(PredefinedFormat))]
        [XmlElement("DefinedCredentialSource", typeof(DefinedCredentialSourceFormat))]
        public BaseFormat OuterTunnelFormat { get; set; }
    }

    public class InnerTunnel
    {
        [XmlElement("DefinedCredentialSource", typeof(DefinedCredentialSourceFormat))]
        [XmlElement("Predefined", typeof(PredefinedFormat))]
        public BaseFormat InnerTunnelFormat { get; set; }
    }

    public class AuthMode_Machine : BaseAuthMode
    {
        public AuthMode_Machine()
        {
            AuthModeName = "Machine";
        }
    }

    //Identity Definitions
    public class BaseCredentialSource
    {
        /// <summary>
        /// Set by each subclass constructor. Both certificate kinds use "Certificate", so only the
        /// C# type tells user and machine certificates apart.
        /// </summary>
        public string CredentialType { get; set; }


        /// <summary>
        /// As with AuthModeType, the wrapper &lt;CredentialSource&gt; holds one child whose element
        /// name selects the subclass; for example, &lt;SmartCard/&gt; gives a SmartCard.
        /// </summary>
        [XmlElement(ElementName = "MachineCertificate", Type = typeof(MachineCertificate))]
        [XmlElement(ElementName = "UserCertificate", Type = typeof(UserCertificate))]
        [XmlElement(ElementName = "Account", Type = typeof(Account))]
        [XmlElement(ElementName = "SmartCard", Type = typeof(SmartCard))]
        [XmlElement(ElementName = "WindowsLogon", Type = typeof(WindowsLogon))]
        [XmlElement(ElementName = "MachineCredential", Type = typeof(MachineCredential))]
        public BaseCredentialSource CredentialSource { get; set; }
    }

    public class Account : BaseCredentialSource
    {
        public Account()
        {
            CredentialType = "Account";
        }

        /// <summary>
        /// The account name is the element's text, so &lt;Account&gt;guest&lt;/Account&gt; gives
        /// AccountName "guest".
        /// </summary>
        [XmlText]
        public string AccountName { get; set; }
    }

    public class WindowsLogon : BaseCredentialSource
    {
        public WindowsLogon()
        {
            CredentialType = "WindowsLogon";  
        }
    }

    public class SmartCard : BaseCredentialSource
    {
        public SmartCard()
        {
            CredentialType = "SmartCard";
        }
    }

    public class MachineCredential : BaseCredentialSource
    {
        public MachineCredential()
        {
            CredentialType = "MachineCredential";
        }
    }

    public class UserCertificate : BaseCredentialSource
    {
        public UserCertificate()
        {
            CredentialType = "Certificate";
        }

        /// <summary>
        /// Each &lt;Criteria&gt; under &lt;CriteriaList&gt; supplies one Key and Value pair.
        /// </summary>
        [XmlArray("CriteriaList")]
        [XmlArrayItem(ElementName = "Criteria", Type = typeof(Criteria))]
        public Criteria[] criteriaList { get; set; }

        /// <summary>
        /// A public field read from a &lt;Location&gt; child element.
        /// </summary>
        [XmlElement(ElementName = "Location")]
        public string CertPhysicalLocation;
    }

    public class MachineCertificate : BaseCredentialSource
    {
        public MachineCertificate()
        {
            CredentialType = "Certificate";
        }
        [XmlArrayItem(ElementName = "Criteria", Type = typeof(Criteria))]
        [XmlArray("CriteriaList")]
        public Criteria[] criteriaList { get; set; }
    }

    public class BaseFormat
    {

        /// <summary>
        /// Set by each subclass constructor to the element name it is bound from.
        /// </summary>
        public string IdentityType { get; set; }
    }

    public class PredefinedFormat : BaseFormat
    {
        public PredefinedFormat()
        {
            IdentityType = "Predefined";
        }

        /// <summary>
        /// Taken from the Value attribute, not from the element text.
        /// </summary>
        [XmlAttribute(AttributeName = "Value")]
        public string PredefinedValue { get; set; }
    }

    public class DefinedCredentialSourceFormat : BaseFormat
    {
        public DefinedCredentialSourceFormat()
        {
            IdentityType = "DefinedCredentialSource";
        }

        /// <summary>
        /// Has no attribute, so it is read from a child &lt;Format&gt; element.
        /// </summary>
        public string Format { get; set; }
    }

    public class UserSpecifiedFormat : BaseFormat
    {
        public UserSpecifiedFormat()
        {
            IdentityType = "UserSpecified";
        }

        /// <summary>
        /// The element text is the identity format as entered.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }

    public class Criteria
    {
        [XmlElement(ElementName = "Key")]
        public string Key;

        [XmlElement(ElementName = "Value")]
        public string Value;
    }

    //Server Certificate
    public class ServerCertificate
    {
        string[] serverNameListField;
        string[] trustedCAListField;
        bool validateCertificateField;
        bool trustAnyCA;


        /// <summary>
        /// Each &lt;Name&gt; under &lt;ServerNameList&gt; becomes one array entry; a missing list
        /// leaves the array null.
        /// </summary>
        [XmlArray(ElementName = "ServerNameList")]
        [XmlArrayItem(ElementName = "Name", Type = typeof(String))]
        public string[] ServerNameList
        {
            get
            {
                return serverNameListField;
            }
            set
            {
                serverNameListField = value;
            }
        }

        [XmlArray(ElementName = "TrustedCAList")]
        [XmlArrayItem("CA", IsNullable = false)]
        public string[] TrustedCAList
        {
            get
            {
                return trustedCAListField;
            }
            set
            {
                trustedCAListField = value;
            }
        }

        /// <summary>
        /// Both booleans here are attributes of &lt;ServerCertificate&gt;, and each stays false
        /// when its attribute is absent.
        /// </summary>
        [XmlAttribute()]
        public bool ValidateCertificate
        {
            get
            {
                return validateCertificateField;
            }
            set
            {
                validateCertificateField = value;
            }
        }

        [XmlAttribute]
        public bool TrustAnyCA
        {
            get
            {
                return trustAnyCA;
            }
            set
            {
                trustAnyCA = value;
            }
        }
    }

    //PAC Configrations
    public class UsePac
    {
        /// <summary>
        /// Enabled and Disabled are separate optional elements. PacDisabled has no content, so only
        /// whether the property is non-null carries meaning.
        /// </summary>
        [XmlElement(ElementName = "Enabled", Type=typeof(PacEnabled))]
        public PacEnabled Enabled { get; set; }

        [XmlElement(ElementName = "Disabled", Type = typeof(PacDisabled))]
        public PacDisabled Disabled { get; set; }
    }

    public class PacEnabled
    {
        [XmlElement(ElementName = "Provisioning", Type = typeof(Provisioning))]
        public Provisioning Provisioning { get; set; }
    }

    public class PacDisabled
    {
    }

    /// <summary>
    /// Auto and Manual may each be present; PacManualProvisioning is likewise an empty presence
    /// marker.
    /// </summary>
    public class Provisioning
    {
        [XmlElement(ElementName = "Auto", Type = typeof(PacAutoProvisioning))]
        public PacAutoProvisioning Auto { get; set; }

        [XmlElement(ElementName = "Manual", Type = typeof(PacManualProvisioning))]
        public PacManualProvisioning Manual { get; set; }
    }

    public class PacAutoProvisioning
    {
        /// <summary>
        /// The provisioning type is the text of the &lt;Auto&gt; element.
        /// </summary>
        [XmlText]
        public string Type { get; set; }
    }
    public class PacManualProvisioning
    {
    }
}
