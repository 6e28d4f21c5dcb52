/*
 * Holds the address text read from a PingServer element.
 */
using System.Xml.Serialization;
using sydeTix.NetworkConnectionsProfiler;
namespace sydeTix.NetworkConnectionsProfiler
{
    public class LatencyConfig
    {
        [XmlElement("PingServer")]
        public string IPAddr;
    }
}
