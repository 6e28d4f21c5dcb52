/*
 * Username and password from a server entry's Credentials element, handed to every test module.
 */
using System.Xml.Serialization;
namespace sydeTix.NetworkConnectionsProfiler
{
    public class ServerCreds
    {
        [XmlElement("Username")]
        public string Username { get; set; }
        [XmlElement("Password")]
        public string Password { get; set; }
    }
}
