/*
 * Holds the SSID, the security type as a raw long and the network key for a shared connection,
 * exchanged as a data contract.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    [KnownType(typeof(CCampusNetworkProfile))]

    public class CSharedConnectionNetworkProfile
    {
        [DataMember]
        public string SSID { get; set; }
        [DataMember]
        public long SecurityType { get; set; }
        [DataMember]
        public string NetworkKey { get; set; }
    }
}
