/*
 * Describes a proxy configuration: a state, one server, bypass and auto-detect flags, an
 * auto-config URL, an optional per-protocol server set and a list of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CProxySetting {
        [DataMember]
        public EnumProxyState State;
        [DataMember]
        public CServerAddress Server;
        [DataMember]
        public bool BypassLocalAddresses = false;
        [DataMember]
        public bool AutoDetect = false;
        [DataMember]
        public string AutoConfigUrl;
        /// <summary>
        /// The explicit false initializers match the bool default, so deserialized objects agree
        /// with newly built ones.
        /// </summary>
        [DataMember]
        public bool UseProtocolSpecificServers = false;
        [DataMember]
        public CProtocolSpecificServers ProtocolSpecificServers;
        [DataMember]
        public List<string> Exceptions;
    }
}
