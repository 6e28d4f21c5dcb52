/*
 * XML-bound root settings that group the DNS section and the TCP section, each bound from its own
 * element.
 */
using System.Xml.Serialization;
using sydeTix.Logger;
namespace sydeTix.RTNProtocolAgent
{
    public class RTNConfig
    {
        [XmlElement("DNSConfig")]
        public DNSConfig CDNSConfig { get; set; }   
        
        [XmlElement("TCPConfig")]
        public TCPConfig CTCPConfig { get; set; }

        private readonly IAppLog log = new AppLog("RTNProtocolAgent: ", true); 
    }
}
