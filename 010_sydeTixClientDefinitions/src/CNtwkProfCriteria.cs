/*
 * Pairs a network name with a media type as the match key for a network profile rule; the
 * parameterless constructor leaves the name null and the media at its default.
 */
using System;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CNtwkProfCriteria {
        [DataMember]
        public string NetworkName;
        [DataMember]
        public EnumMediaType Media;

        public CNtwkProfCriteria() {
        }
        public CNtwkProfCriteria(string network, EnumMediaType media) {
            NetworkName = network;
            Media = media;
        }
    }
}
