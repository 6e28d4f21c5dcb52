/*
 * EAP types for data-contract serialization; TLS 13, LEAP 17 and PEAP 25 equal their IANA EAP
 * method type numbers, while None is 0 and the default.
 */
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
    [DataContract(Namespace="http://sydeTix.MobilityService")]
        public enum EnumCampusEapType
        {
            [EnumMember (Value="None")]
            None = 0,
            [EnumMember(Value = "TLS")]
            TLS = 13,
            [EnumMember(Value = "LEAP")]
            LEAP = 17,
            [EnumMember(Value = "PEAP")]
            PEAP = 25,
            [EnumMember(Value = "PEAPTLS")]
            PEAPTLS = 80
        }
    }
