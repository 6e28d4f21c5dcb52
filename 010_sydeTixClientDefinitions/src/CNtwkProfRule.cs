/*
 * Maps a network, matched by name and media type, to the name of a target profile.
 */
using System;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    [KnownType(typeof(CNtwkProfCriteria))]
    public class CNtwkProfRule {
        [DataMember]
        public CNtwkProfCriteria Criteria;
        [DataMember]
        public string TargetProfile;

        public CNtwkProfRule()
        {
        }

        /// <summary>
        /// Builds a fresh criteria object from the name and media; the parameterless constructor
        /// leaves Criteria and TargetProfile null.
        /// </summary>
        public CNtwkProfRule(string networkName, EnumMediaType media, string profileName) {
            Criteria = new CNtwkProfCriteria(networkName, media);
            TargetProfile = profileName;
        }
    }
}
