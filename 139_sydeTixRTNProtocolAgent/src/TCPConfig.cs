/*
 * XML-bound TCP settings holding the key-exchange URL read from the KeyExchange element.
 */
using System.Xml.Serialization;
namespace sydeTix.RTNProtocolAgent
{
    public class TCPConfig
    {
        [XmlElement("KeyExchange")]
        public string KeyExchangeURL { get; set; }
    }
}
