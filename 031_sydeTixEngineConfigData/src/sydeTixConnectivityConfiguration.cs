/*
 * Maps the Connectivity section of the engine configuration for XmlSerializer and adds a little
 * logic on top. SupportedMedia routes each media property setter through SetSupportedMedia, which
 * keeps a set of the media types currently assigned, and GetSupportedMediaList hands out that set.
 * AbstractSupportedMediaType gives every media type fixed "no" or null defaults, which subclasses
 * replace only for the settings they override. Threshold records which of its limits was assigned
 * last. The IsEnabled extension turns the yes/no Enabled text of any EnableableFeature into a
 * Boolean.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;
using System.Xml.Serialization;
using System.Xml;

namespace sydeTix.EngineConfigData
{
    public partial class Connectivity
    {
        
        #region Schema Elements

        [XmlElement("SupportedMedia")] 
        public SupportedMedia SupportedMedia { get; set; }
        
        [XmlElement("NetworkDetection")] 
        public NetworkDetection NetworkDetection { get; set; }
        
        [XmlElement("ONAAT")] 
        public ONAAT ONAAT { get; set; }

        [XmlElement("AmIOn")]
        public AmIOn AmIOn { get; set; }

        [XmlElement("SQM")]
        public SQMConfig SQM { get; set; }

        [XmlElement("ConnectionSharing")]
        public ConnectionSharingConfig ConnectionSharing { get; set; }

        #endregion
        
        #region Properties
        /// <summary>
        /// AutoConnect wraps repeated Network items, each read as a NetworkProperties. The backing
        /// field keeps the list non-null on a new Connectivity.
        /// </summary>
        [XmlArray("AutoConnect")]
        [XmlArrayItem("Network")]
        public List<NetworkProperties> AutoConnectNetworks
        {
            get { return _networksList; }
            set { _networksList = value; }
        }
        #endregion

        #region private members

        private List<NetworkProperties> _networksList = new List<NetworkProperties>();
        #endregion
    }

    public partial class SQMConfig
    {

        #region Schema Elements

        [XmlElement("UsernameAlternates")]
        public string UsernameAlternates { get; set; }

        #endregion
    }

    public partial class EnableableFeature
    {
        #region Schema Elements

        /// <summary>
        /// Enabled is raw text. IsEnabled maps "yes" and "no" in any letter case and falls back to
        /// a caller-chosen default for anything else.
        /// </summary>
        [XmlAttribute("Enabled")]
        public string Enabled { get; set;  }

        #endregion
    }

    public partial class ConnectionSharingConfig : EnableableFeature
    {
        #region Schema Elements

        /// <summary>
        /// CND has its own Enabled attribute, separate from the one ConnectionSharingConfig
        /// inherits, so the two switches are read independently.
        /// </summary>
        [XmlElement("CND")]
        public EnableableFeature CND { get; set; }

        #endregion
    }

    public partial class AmIOn
    {
        
        #region Schema Elements

        [XmlAttribute("UrlEvaluationOrder")]
        public string UrlEvaluationOrder { get; set; }
        #endregion
        
        #region private members
        private List<UrlEntry> _urlList = new List<UrlEntry>();
        #endregion

        #region Properties
        [XmlArray("UrlList")]
        [XmlArrayItem("UrlEntry")]
        public List<UrlEntry> UrlList
        {
            get { return _urlList; }
            set { _urlList = value; }
        }
        #endregion
    }
    
    public partial class UrlEntry
    {
        
        #region Schema Elements

        [XmlAttribute(AttributeName = "Url")] 
        public string Url { get; set; }
        
        [XmlAttribute(AttributeName = "UserAgent")] 
        public string UserAgent { get; set; }
        
        [XmlAttribute(AttributeName = "ResponseSubstring")] 
        public string ResponseSubstring { get; set; }
        #endregion
    }

    public partial class SupportedMedia
    {
        #region Schema Members

        /// <summary>
        /// Backing fields for the five media elements. Within this class each is written only
        /// through SetSupportedMedia, so the supported-media set matches which fields are non-null.
        /// </summary>
        private SupportedMediaWiFi _wifi;
        private SupportedMediaEthernet _ethernet;
        private SupportedMediaMobileBroadband _mobileBroadband;
        private SupportedMediaDial _dial;
        private SupportedMediaDSL _dsl;
        
        [XmlElement("WiFi")]
        public SupportedMediaWiFi WiFi
        {
            get { return _wifi; }
            // Assigning a WiFi object adds EnumMediaType.WiFi to the set, and assigning null
            // removes it. For example, setting WiFi, then Dial, then WiFi to null leaves only
            // Dial.
            set { SetSupportedMedia(ref _wifi, value, EnumMediaType.WiFi); }
        }

        [XmlElement("Ethernet")]
        public SupportedMediaEthernet Ethernet
        {
            get { return _ethernet; }
            set { SetSupportedMedia(ref _ethernet, value, EnumMediaType.Ethernet); }
        }

        [XmlElement("MobileBroadband")]
        public SupportedMediaMobileBroadband MobileBroadband
        {
            get { return _mobileBroadband; }
            // The MobileBroadband element is recorded under EnumMediaType.MobileData, the only
            // media here whose enum name differs from its element name.
            set { SetSupportedMedia(ref _mobileBroadband, value, EnumMediaType.MobileData); }
        }

        [XmlElement("Dial")]
        public SupportedMediaDial Dial
        {
            get { return _dial; }
            set { SetSupportedMedia(ref _dial, value, EnumMediaType.Dial); }
        }

        [XmlElement("DSL")]
        public SupportedMediaDSL DSL
        {
            get { return _dsl; }
            set { SetSupportedMedia(ref _dsl, value, EnumMediaType.DSL); }
        }

        #endregion

        #region Interface Members

        /// <summary>
        /// Returns list of all the supported Media Types
        /// </summary>
        /// <returns></returns>
        public HashSet<EnumMediaType> GetSupportedMediaList()
        {
            // Returns the class's own set, not a copy, so a caller that adds or removes entries
            // changes what later calls see.
            return _supportedMediaList;
        }

        #endregion

        #region Private Methods

        private void SetSupportedMedia<T>(ref T field, T value, EnumMediaType media) where T : AbstractSupportedMediaType
        {
            field = value;
            // A non-null value counts the media as supported. HashSet ignores a second add of the
            // same type, and removing a type that is not present does nothing.
            if (value != null)
            {
                _supportedMediaList.Add(media);
            }
            else
            {
                _supportedMediaList.Remove(media);
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Readonly and initialized at declaration, so the set exists before any setter, including
        /// those XmlSerializer calls while deserializing, can touch it.
        /// </summary>
        private readonly HashSet<EnumMediaType> _supportedMediaList = new HashSet<EnumMediaType>();

        #endregion
    }

    
    public abstract partial class AbstractSupportedMediaType
    {
        #region Schema Members

        /// <summary>
        /// Base default: a media type that does not override this always reads "no" and drops
        /// assigned values. Dial and Ethernet keep this behavior.
        /// </summary>
        [XmlAttribute("AllowUserToDisable")]
        public virtual string AllowUserToDisable
        {
            get { return "no"; }
            set {  }
        }

        /// <summary>
        /// Returns "no" and discards assigned values unless overridden. WiFi, Ethernet and
        /// MobileBroadband override it; Dial and DSL do not.
        /// </summary>
        [XmlAttribute("MNAATEnabled")]
        public virtual string MNAATEnabled
        {
            get { return "no"; }
            set {   }
        }

        /// <summary>
        /// Returns null and ignores assigned values in the base, so Dial and DSL never hold
        /// thresholds. WiFi, Ethernet and MobileBroadband replace it with a real auto-property.
        /// </summary>
        [XmlArray("UsageReportingThresholds")]
        [XmlArrayItem("Threshold")]
        public virtual List<Threshold> Thresholds { get { return null; } set { } }
        
        /// <summary>
        /// Account and USID are ordinary auto-properties, so every media type, Dial included,
        /// stores them.
        /// </summary>
        [XmlElement("Account")] 
        public Account Account { get; set; }
        
        [XmlElement("USID")] 
        public EnableableFeature Usid { get; set; }
        #endregion
    }

    public static class ConfigDataExtensions
    {
        /// <summary>
        /// Calling it on a null feature returns defaultValue instead of throwing, because an
        /// extension method receives the null as its argument.
        /// </summary>
        public static Boolean IsEnabled(this EnableableFeature feature, Boolean defaultValue = false)
        {
            Boolean result = defaultValue;
            // Enabled "Yes" gives true and "NO" gives false. A null or empty value, or unmatched
            // text such as "1", leaves defaultValue.
            if (feature != null && !String.IsNullOrEmpty(feature.Enabled))
            {
                switch (feature.Enabled.ToLower())
                {
                    case "yes":
                        result = true;
                        break;
                    case "no":
                        result = false;
                        break;
                }
            }

            return result;
        }
    }

    public partial class SupportedMediaWiFi : AbstractSupportedMediaType
    {
         #region Schema Members

        /// <summary>
        /// WiFi overrides all three virtual settings with auto-properties, so unlike the base they
        /// store whatever the XML supplies.
        /// </summary>
        [XmlAttribute("AllowUserToDisable")]
        public override string AllowUserToDisable { get; set; }

        [XmlAttribute("MNAATEnabled")]
        public override string MNAATEnabled { get; set; }

        [XmlArray("UsageReportingThresholds")]
        [XmlArrayItem("Threshold")]
        public override List<Threshold> Thresholds { get; set; }

        [XmlElement("PersonalNetwork")]
        public string PersonalNetwork { get; set; }

        [XmlElement("AdhocNetwork")]
        public EnableableFeature AdhocNetwork { get; set; }

        [XmlElement("Network_8021.X")]
        public CampusNetworkSettings CampusNetworkSettings { get; set; }

        #endregion
    }

    public partial class Threshold
    {
        #region Properties

        /// <summary>
        /// Not serialized. It is set by whichever limit setter ran, and stays at Unknown when
        /// neither ran.
        /// </summary>
        [XmlIgnore]
        public ThresholdType ThresholdFilter { get; set; }

        string _bytes;
        string _time;

        [XmlAttribute("ProvisionerType")]
        public string ProvisionerType { get; set; }

        [XmlAttribute("RoamingNetworks")]
        public string RoamingNetworks { get; set; }

        [XmlElement("Data")]
        public string BytesLimit
        {
            get { return _bytes; }
            // Any assignment, even null, switches the filter to ByBytesUsed. If Data and Time are
            // both assigned, the one assigned last decides: Data then Time gives ByTimeInterval.
            set { _bytes = value; ThresholdFilter = ThresholdType.ByBytesUsed; }
        }

        [XmlElement("Time")]
        public string TimeLimit
        {
            get { return _time;}
            set { _time = value; ThresholdFilter = ThresholdType.ByTimeInterval; }
        }

        #endregion
    }

    public partial class CampusNetworkSettings
    {
        [XmlArray("AuthProtocolList")]
        [XmlArrayItem("Protocol")]
        public List<CampusAuthProtocol> AuthProtocols { get; set; }

        [XmlElement("PermissionLevel")]
        public string PermissionLevel { get; set; }
    }

    public partial class CampusAuthProtocol
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
    }

    public partial class SupportedMediaEthernet:AbstractSupportedMediaType
    {
         #region Schema Members

        /// <summary>
        /// Ethernet overrides MNAATEnabled and Thresholds only, so AllowUserToDisable stays at the
        /// base value "no".
        /// </summary>
        [XmlAttribute("MNAATEnabled")]
        public override string MNAATEnabled { get; set; }

        [XmlArray("UsageReportingThresholds")]
        [XmlArrayItem("Threshold")]
        public override List<Threshold> Thresholds { get; set; }

        #endregion
    }

    public partial class SupportedMediaMobileBroadband:AbstractSupportedMediaType
    {
         #region Schema Members

        [XmlAttribute("AllowUserToDisable")]
        public override string AllowUserToDisable { get; set; }

        [XmlAttribute("MNAATEnabled")]
        public override string MNAATEnabled { get; set; }

        [XmlArray("UsageReportingThresholds")]
        [XmlArrayItem("Threshold")]
        public override List<Threshold> Thresholds { get; set; }

        /// <summary>
        /// Holds cause-code categories, each with an ID attribute and repeated CauseCode text
        /// elements collected into a list without a wrapper.
        /// </summary>
        [XmlElement("RestrictedCauseCodes")] 
        public MBRestrictedCauseCodes RestrictedCauseCodes { get; set; }
        
        [XmlElement("Roaming")] 
        public EnableableFeature Roaming { get; set; }
        
        [XmlElement("NetworkModeSelection")] 
        public NetworkModeSelection NetworkModeSelection { get; set; }
        
        [XmlElement("SMS")] 
        public EnableableFeature SMS { get; set; }
        
        [XmlElement("BearerSelection")] 
        public EnableableFeature BearerSelection { get; set; }
        
        [XmlElement("BandSelection")] 
        public EnableableFeature BandSelection { get; set; }
        
        [XmlElement("EndUserNetworkConfig")] 
        public EnableableFeature EndUserNetworkConfig { get; set; }
        
        [XmlElement("DisplayCausecodes")] 
        public EnableableFeature DisplayCausecodes { get; set; }
        
        [XmlElement("NetworkLock")] 
        public MBNetworkLock NetworkLock { get; set; }
        
        #endregion
    }

    public partial class MBNetworkLock
    {
        #region Schema Elements

        [XmlElement("UnlockAllowed")] 
        public EnableableFeature UnlockAllowed { get; set; }
        
        [XmlElement("UnlockSimMessage")] 
        public string UnlockSimMessage { get; set; }
        #endregion
    }

    /// <summary>
    /// Describes the categories of Mobile Broadband Restricted Causecodes to be used in configuration file.
    /// </summary>
    public partial class MBRestrictedCauseCodes
    {
        // define XML serialization for Categories here:
        [XmlArray("Categories")]
        [XmlArrayItem("Category")]
        public List<MBCategory> Categories { get; set; }
    }
    /// <summary>
    /// A single XML CauseCode category description
    /// </summary>
    public partial class MBCategory
    {
        // define the attribute for a category
        [XmlAttribute("ID")]
        public string ID { get; set; }
        // define the CauseCode descriptions for this category
        // each CauseCode contains its description as a value
        [XmlElement("CauseCode")]
        public List<string> CauseCode { get; set; }
    }

    public partial class NetworkModeSelection : EnableableFeature
    {
        #region Schema Elements

        /// <summary>
        /// Automatic and Manual are plain string elements beside the inherited Enabled switch.
        /// </summary>
        [XmlElement("Automatic")] 
        public string Automatic { get; set; }
        [XmlElement("Manual")] 
        public string Manual { get; set; }

        #endregion
    }

    public partial class SupportedMediaDial : AbstractSupportedMediaType
    {
    }

    public partial class SupportedMediaDSL : AbstractSupportedMediaType
    {
        #region Schema Members

        /// <summary>
        /// DSL adds ServiceName but overrides no base setting, so its AllowUserToDisable and
        /// MNAATEnabled read "no" and its Thresholds reads null.
        /// </summary>
        [XmlElement("ServiceName")]
        public string ServiceName { get; set; }

        #endregion
    }
    
    public partial class Account
    {

        #region Schema Elements

   
        /// <summary>
        /// The Account element's text is the name, and AuthFormat comes from an attribute on the
        /// same element.
        /// </summary>
        [XmlText] 
         public string Name { get; set; }

        [XmlAttribute(AttributeName = "AuthFormat")] 
        public string AuthFormat { get; set; }
        #endregion
    }
}
