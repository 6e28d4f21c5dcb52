/*
 * Teardown settings that XmlSerializer binds to the named XML elements: an on/off flag plus an
 * unsigned grace period and an unsigned poll interval.
 */
using System.Xml.Serialization;

namespace sydeTix.VPNAssistantPlugin
{
    public class AutoTeardown
    {
        [XmlElement("AutoTeardownEnabled")]
        public bool AutoTeardownEnabled
        {
            get;
            set;
        }

        [XmlElement("GracePeriod")]
        public uint GracePeriod
        {
            get;
            set;
        }

        [XmlElement("PollInterval")]
        public uint PollInterval
        {
            get;
            set;
        }
    }
}
