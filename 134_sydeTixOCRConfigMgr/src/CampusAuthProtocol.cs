/*
 * Defines the XmlSerializer shapes for one AuthProtocol element of the auth protocols file;
 * AuthProtocolElementsConfigMgr deserializes these from outer XML. Attributes map XML names onto
 * fields: the type attribute, the AuthModes and CredentialSourceList arrays, outer and inner
 * tunnel Format lists, an optional PACConfig, and a Certificates block with Server and User parts.
 * Empty classes such as Manual matter only through their presence.
 */
using System.Collections;
using System.Xml.Serialization;

namespace sydeTix.OCRConfigMgr
{
    /// <summary>
    /// The root name "AuthProtocol" matches the elements selected by /AuthProtocols/AuthProtocol,
    /// so each outer XML string deserializes directly into this type.
    /// </summary>
    [System.Serializable()]
    [XmlRoot("AuthProtocol", Namespace = "")]
    public class CampusAuthProtocolElements
    {
        [XmlAttribute(AttributeName = "type")]
        public string Type;

        /// <summary>
        /// Each &lt;Value&gt; child under &lt;AuthModes&gt; becomes one string entry.
        /// </summary>
        [XmlArray("AuthModes")]
        [XmlArrayItem("Value", typeof(string))]
        public ArrayList AuthModes;

        [XmlArray("CredentialSourceList")]
        [XmlArrayItem("CredentialSource", typeof(CredentialSource))]
        public ArrayList CredentialSourceList;

        /// <summary>
        /// A missing &lt;OuterTunnelFormats&gt; element leaves this null, while an empty one gives
        /// a zero-length array; the config manager treats both as having no formats.
        /// </summary>
        [XmlArray("OuterTunnelFormats")]
        [XmlArrayItem("Format", typeof(Format))]
        public Format[] OuterTunnelFormats;

        [XmlArray("InnerTunnelFormats")]
        [XmlArrayItem("Format", typeof(Format))]
        public Format[] InnerTunnelFormats;

        [XmlElement("PACConfig")]
        public PACConfig PACConfig;

        [XmlElement("Certificates")]
        public Certificates Certificates;

        /// <summary>
        /// Has no serialization attribute, so XmlSerializer maps it to a child element of the same
        /// name; a missing element leaves it false.
        /// </summary>
        public bool TrustCAinUserStore;

        /// <summary>
        /// Returns the type attribute, so a list display shows the protocol name.
        /// </summary>
        public override string ToString()
        {
            return Type;
        }
    }

    // Set methods for EAP protocol elements
    public class AuthMode
    {
        // Return the AuthModes
        [XmlArray("values")]
        [XmlArrayItem("Value", typeof(AuthModeValue))]

        #region Public Methods

        public ArrayList AuthModeValues { get; set; }

        #endregion
    }

    public class AuthModeValue
    {
        #region Public Methods

        /// <summary>
        /// Takes the element's text content as Value.
        /// </summary>
        [XmlText(typeof(string))]
        public string Value { get; set; }

        #endregion

        public override string ToString()
        {
            return Value;
        }
    }

    public class Tunnel
    {
        [XmlArray("TunnelTypes")]
        [XmlArrayItem("Type", typeof(TunnelType))]
        public ArrayList TunnelTypes;
    }

    public class TunnelType
    {
        /// <summary>
        /// The attribute applies to TypeName even with the region directive in between, because
        /// regions do not change attribute targets.
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        #region Public Methods

        public string TypeName { get; set; }
        #endregion


        [XmlArray("values")]
        [XmlArrayItem("Value", typeof(string))]
        public ArrayList TunnelTypeValues { get; set; }

        public override string ToString()
        {
            return TypeName;
        }
    }


    public class CredentialSourceList
    {
        [XmlArray("CredentialSourceList")]
        [XmlArrayItem("CredentialSource", typeof(CredentialSource))]
        public ArrayList CredentialList { get; set; }
    }

    public class CredentialSource
    {
        /// <summary>
        /// Same pattern as above: the type attribute lands in CredentialType.
        /// </summary>
        [XmlAttribute(AttributeName = "type")]
        #region Public Methods

        public string CredentialType { get; set; }
        #endregion
    }

    /// <summary>
    /// One identity format. The attributes describe character restrictions, credential source and
    /// auth mode, and the element text is the format itself.
    /// </summary>
    public class Format
    {
        #region Public Methods

        [XmlAttribute(AttributeName = "type")]
        public string type { get; set; }

        [XmlAttribute(AttributeName = "UnsupportedChars")]
        public string UnsupportedChars { get; set; }

        [XmlAttribute(AttributeName = "UnsupportedIndependentChars")]
        public string UnsupportedIndependentChars { get; set; }

        [XmlAttribute(AttributeName = "CredentialSource")]
        public string CredentialSource { get; set; }

        [XmlAttribute(AttributeName = "AuthMode")]
        public string AuthMode { get; set; }

        [XmlText]
        public string Value { get; set; }
        #endregion
    }

    public class Certificates
    {
        [XmlElement("Server")]
        public Server Server;

        [XmlElement("User")]
        public User User;
    }

    public class User
    {
        /// <summary>
        /// The config manager compares this case-insensitively against "yes"; any other text counts
        /// as no.
        /// </summary>
        [XmlElement("Show")]
        public string Show;

        [XmlArray("PhysicalLocations")]
        [XmlArrayItem("Location", typeof(string))]
        public ArrayList PhysicalLocations;
    }

    public class Server
    {
        /// <summary>
        /// Kept as plain strings; the config manager treats "yes" in any case as enabling the
        /// matching flag.
        /// </summary>
        [XmlElement("ValidateServerCert")]
        public string ValidateServerCert { get; set; }

        [XmlElement("TrustedCAs")]
        public string TrustedCAs { get; set; }

        [XmlElement("FastReconnect")]
        public string FastReconnect { get; set; }
    }

    public class PACConfig
    {
        [XmlElement("ProvisionModes")]
        public ProvisionModes ProvisionModes { get; set; }
    }

    public class ProvisionModes
    {
        [XmlElement("Auto")]
        public Auto AutoMode { get; set; }

        [XmlElement("Manual")]
        public Manual ManualMode { get; set; }
    }

    public class Auto
    {
        [XmlArray("Types")]
        [XmlArrayItem("Type", typeof(string))]
        public ArrayList Types { get; set; }

        public override string ToString()
        {
            return "Auto";
        }
    }

    /// <summary>
    /// Has no content to read; only the presence of a &lt;Manual&gt; element matters to the config
    /// manager.
    /// </summary>
    public class Manual
    {
        public override string ToString()
        {
            return "Manual";
        }
    }
}
