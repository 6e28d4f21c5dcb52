using System;
using System.Xml.Serialization;
using System.Xml;

namespace sydeTix.EngineConfigData
{
    /// <summary>
    /// Enabled is an auto-property with no initializer, so it stays null when the attribute is
    /// absent; callers must handle null as well as "".
    /// </summary>
    public class ConnectionSharingCNDConfig
    {
        /// <summary>
        /// Enabled sydeTix Network Manager for Connection Sharing when the current default network is airtime.
        /// </summary>
        [XmlAttribute("Enabled")]
        public string Enabled { get; set; }
    }

    /// <summary>
    /// AdhocNetwork
    /// </summary>
    public class AdhocNetwork
    {
        /// <summary>
        /// Starts empty rather than null, so a missing Enabled attribute reads as "" here, while
        /// the auto-property classes read null.
        /// </summary>
        string _enabled = string.Empty;

        /// <summary>
        /// AdhocNetwork attribute
        /// </summary>
        [XmlAttribute("Enabled")]
        public string Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

    }

    public class UnlockAllowed
    {
        /// <summary>
        /// Enabled sydeTix Network Manager to unlock idle supplicant allowed on an internal wireless interface.
        /// </summary>
        [XmlAttribute("Enabled")]
        public string Enabled { get; set; }
    }

    /// <summary>
    /// sydeTixConnectMobileBroadbandBearerSelection
    /// </summary>
    public class MBBearerSelection
    {
        string _enabled = string.Empty;

        /// <summary>
        /// sydeTixConnectMobileBroadbandBearerSelection attribute
        /// </summary>
        [XmlAttribute("Enabled")]
        public string Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }

    /// <summary>
    /// BandSelection
    /// </summary>
    public class MBBandSelection
    {
        string _enabled = string.Empty;

        /// <summary>
        /// BandSelection attribute
        /// </summary>
        [XmlAttribute("Enabled")]
        public string Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }

    public class MBDisplayCausecodes
    {
        string _enabled = string.Empty;

        /// <summary>
        /// DisplayCausecodes attribute
        /// </summary>
        [XmlAttribute("Enabled")]
        public string Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }
    public class MBEndUserNetworkConfig
    {
        string _enabled = string.Empty;

        /// <summary>
        /// EndUserNetworkConfig attribute
        /// </summary>
        [XmlAttribute("Enabled")]
        public string Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }

    public class MBRoaming
    {
        string _enabled = string.Empty;

        /// <summary>
        /// sydeTixConnectMobileBroadbandRoaming attribute
        /// </summary>
        [XmlAttribute("Enabled")]
        public string Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }

    public class MBSMS
    {
        string _enabled = string.Empty;
        
        /// <summary>
        /// MobileBroadbandSMS attribute 
        /// </summary>
        [XmlAttribute("Enabled")]
        public string Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }

    /// <summary>
    /// USID
    /// </summary>
    public class Usid
    {
        string _enabled = string.Empty;

        /// <summary>
        /// USID attribute
        /// </summary>
        [XmlAttribute("Enabled")]
        public string Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }

    /// <summary>
    /// Differs from Usid only in case and in having no empty-string default; XmlSerializer matches
    /// names case-sensitively, so the two are distinct types.
    /// </summary>
    public class USID
    {
        /// <summary>
        /// Show User Standby Control UI. Only applicable to Windows 7/Windows 8/Windows 8.1
        /// </summary>
        [XmlAttribute("Enabled")]
        public string Enabled { get; set; }
    }

    /// <summary>
    /// VPNConfiguration
    /// </summary>
    public class VPNConfiguration
    {
        string _enabled = string.Empty;

        /// <summary>
        /// VPNConfiguration attribute
        /// </summary>
        [XmlAttribute("Enabled")]
        public string Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

    }

    /// <summary>
    /// Value reflects the element's InnerText, which joins the text of all descendant nodes, not
    /// just direct text.
    /// </summary>
    public class GenericString
    {
        private XmlElement _element;

        /// <summary>
        /// XmlAnyElement hands over the matched element whole rather than mapping it to a typed
        /// member, so any element name can be read here.
        /// </summary>
        [XmlAnyElement]
        public XmlElement element
        {
            get { return _element; }
            set { _element = value; }
        }

        public string Value
        {
            get
            {
                // Throws NullReferenceException if no element was captured, since _element is only
                // set when the serializer finds one.
                return _element.InnerText;
            }
        }
    }

    /// <summary>
    /// Same capture as GenericString, but Value parses the text on every read, so a malformed
    /// number only fails when Value is read, not when the file is loaded.
    /// </summary>
    public class GenericInt
    {
        private XmlElement _element;

        [XmlAnyElement]
        public XmlElement element
        {
            get { return _element; }
            set { _element = value; }
        }

        public int Value
        {
            get
            {
                // Convert.ToInt32 returns 0 for null text but throws FormatException on text like
                // "abc" or "" and OverflowException outside Int32, such as "3000000000".
                return Convert.ToInt32(_element.InnerText);
            }
        }
    }

}
