using System.Collections.Generic;
using System.Xml.Serialization;

namespace sydeTix.ConfigMgr
{
    /// <summary>
    /// The Profile element of the active profile's Profile.xml: which profile (id, version), its
    /// account and status, and the software bundle it targets.
    /// </summary>
    [XmlRoot("Profile")]
    public class Profile
    {
        [XmlAttribute("id")]
        public string ProfileID { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlAttribute("delimiter")]
        public string Delimiter { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("AccountID")]
        public string AccountID { get; set; }

        [XmlElement("Status")]
        public string Status { get; set; }

        [XmlElement("TargetBundle")]
        public TargetBundle TargetBundle { get; set; }

        /// <summary>
        /// Id and version joined by the profile's delimiter, e.g. "ABC_1".
        /// </summary>
        [XmlIgnore]
        public string FormattedProfileVariable
        {
            get { return ProfileID + Delimiter + Version; }
        }
    }

    public class TargetBundle
    {
        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("Version")]
        public string Version { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }

        [XmlElement("Platform")]
        public string Platform { get; set; }

        [XmlElement("DefaultLocale")]
        public SupportedLocale DefaultLocale { get; set; }

        [XmlArray("SupportedLocales")]
        [XmlArrayItem("SupportedLocale")]
        public List<SupportedLocale> SupportedLocaleList { get; set; }
    }

    public class SupportedLocale
    {
        [XmlAttribute("Locale")]
        public string Locale { get; set; }
    }
}
