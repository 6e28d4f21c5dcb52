/*
 * A host name and port pair; Port is a plain int with no range check.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CServerAddress
    {
        [DataMember]
        public string Hostname;
        [DataMember]
        public int Port;
    }
}
