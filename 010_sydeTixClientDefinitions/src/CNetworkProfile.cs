/*
 * Describes a wireless network profile: name, SSID, security, encryption, key and connection
 * options. CCampusNetworkProfile adds campus flags, and KnownType lets it serialize where
 * CNetworkProfile is declared.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    [KnownType(typeof(CCampusNetworkProfile))]
    public class CNetworkProfile
    {
        /// <summary>
        /// KeyIndex starts at 1. The other members keep their defaults: false for bools and null
        /// for strings.
        /// </summary>
        public CNetworkProfile()
        {
            KeyIndex = 1;
        }

        [DataMember]
        public string ProfileName { get; set; }

        [DataMember]
        public string SSID { get; set; }

        [DataMember]
        public string SecurityType { get; set; }

        [DataMember]
        public string EncryptionType { get; set; }

        [DataMember]
        public string NetworkKey { get; set; }
        
        [DataMember]
        public int KeyIndex { get; set; }

        [DataMember]
        public bool AutoConnect { get; set; }

        [DataMember]
        public bool NonBroadcast { get; set; }

        [DataMember]
        public bool AdhocNetwork { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CCampusNetworkProfile : CNetworkProfile
    {
        /// <summary>
        /// ConnectionMethod is a free string, and the flags below mark whether the profile is
        /// external, convertible and deletable.
        /// </summary>
        [DataMember]
        public string ConnectionMethod { get; set; }

        [DataMember]
        public bool IsExternalProfile { get; set; }

        [DataMember]
        public bool IsConvertibleProfile { get; set; }

        [DataMember]
        public bool IsDeletableProfile { get; set; }
    }
}
