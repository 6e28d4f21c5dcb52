/*
 * Settings that XmlSerializer binds to the named elements: an on/off flag and a warning message
 * string.
 */
using System.Xml.Serialization;

namespace sydeTix.VPNAssistantPlugin
{
    public class VpnOnCorpNetwork
    {
        [XmlElement("Enabled")]
        public bool Enabled
        {
            get;
            set;
        }

        [XmlElement("WarnMessageString")]
        public string WarnMessageString
        {
            get;
            set;
        }
    }
}
