/*
 * Tunnel monitoring settings that XmlSerializer binds to the named XML elements: an on/off flag
 * and a poll interval, which here is a signed int.
 */
using System.Xml.Serialization;

namespace sydeTix.VPNAssistantPlugin
{
    public class TunnelMonitoring
    {
        [XmlElement("MonitoringEnabled")]
        public bool MonitoringEnabled
        {
            get;
            set;
        }

        [XmlElement("MonitoringPollInterval")]
        public int MonitoringPollInterval
        {
            get;
            set;
        }
    }
}
