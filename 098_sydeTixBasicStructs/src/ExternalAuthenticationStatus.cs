/*
 * Three states of an external authentication step, with Open as the zero default, each serialized
 * by its EnumMember name.
 */
using System.Runtime.Serialization;

namespace sydeTix.BasicStructs
{
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum ExternalAuthenticationStatus
    {
        [EnumMember(Value = "Open")]     Open = 0,
        [EnumMember(Value = "Connected")]     Connected,
        [EnumMember(Value = "Close")]    Close
    }
}
