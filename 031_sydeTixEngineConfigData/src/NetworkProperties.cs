/*
 * Describes one auto-connect network entry as three string attributes. The RoamingAllowed
 * attribute binds to MBRoamingAllowed, and all values stay unparsed text.
 */
using System.Xml.Serialization;

namespace sydeTix.EngineConfigData
{
    public partial class NetworkProperties
    {
        [XmlAttribute(AttributeName = "Media")]
        public string Media { get; set; }

        [XmlAttribute(AttributeName ="ProvisionerType")]
        public string ProvisionerType { get; set; }

        [XmlAttribute(AttributeName = "RoamingAllowed")]
        public string MBRoamingAllowed { get; set; }
    }
}
