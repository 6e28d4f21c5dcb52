/*
 * Pause reasons for data-contract serialization; NetworkDefinitionUnavailable is 0, so an unset
 * value of this type reads as that reason.
 */
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumCampusNetworkConnectionPausedReason
    {
        [EnumMember(Value = "NetworkDefinitionUnavailable")]
        NetworkDefinitionUnavailable = 0,
        [EnumMember(Value = "CredentialsRequired")]
        CredentialsRequired = 1,

    }
}
