/*
 * XML-bound DNS settings. The response timeout is kept as text and read through
 * DNSResponseTimeout.
 */
using System.Xml.Serialization;
namespace sydeTix.RTNProtocolAgent
{
    public class DNSConfig
    {
        private const int DEFAULT_TIMEOUT = 300;

        [XmlElement("HostnameSuffix")]
        public string HostnameSuffix { get; set; }

        [XmlElement("DNSResponseTimeout")]
        public string DNSResponseTimeoutStr { get; set; }

        /// <summary>
        /// "host[:port]" of the DNS server that answers the RTN queries; empty: the system's resolver.
        /// </summary>
        [XmlElement("DNSServer")]
        public string DNSServer { get; set; }

        public int DNSResponseTimeout()
        {
            var timeData = DEFAULT_TIMEOUT;
            if (!string.IsNullOrEmpty(DNSResponseTimeoutStr))
            {
                // TryParse leaves 0 on failure, so a missing, unparsable, zero or negative value
                // is reset to 300. For example, "abc" or "-5" gives 300, while "120" gives 120.
                if (!int.TryParse(DNSResponseTimeoutStr, out timeData) || timeData <= 0) timeData = DEFAULT_TIMEOUT;
            }             
            return timeData;
        }
    }
}
