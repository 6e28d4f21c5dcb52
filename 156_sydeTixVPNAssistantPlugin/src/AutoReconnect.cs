/*
 * Reconnect settings that XmlSerializer binds to the named XML elements: an on/off flag and an
 * unsigned attempt count.
 */
using System.Xml.Serialization;

namespace sydeTix.VPNAssistantPlugin
{
    public class AutoReconnect
    {
        [XmlElement("AutoReconnectEnabled")]
        public bool AutoReconnectEnabled
        {
            get;
            set;
        }

        [XmlElement("NumberOfAttempts")]
        public uint NumberOfAttempts
        {
            get;
            set;
        }
    }
}
