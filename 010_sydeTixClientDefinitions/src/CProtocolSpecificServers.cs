/*
 * Groups separate proxy server addresses for HTTP, HTTPS, FTP and SOCKS; any entry may be null
 * when no server is set for that protocol.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CProtocolSpecificServers {
        [DataMember]
        public CServerAddress HttpServer;
        [DataMember]
        public CServerAddress HttpsServer;
        [DataMember]
        public CServerAddress FtpServer;
        [DataMember]
        public CServerAddress SocksServer;
    }
}
