/*
 * TLS is 13 here and in EnumCampusEapType, so casting between them keeps it; MSCHAPV2 (26) has no
 * counterpart there.
 */
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
        public enum EnumCampusAuthType
        {
            [EnumMember(Value = "MSCHAPV2")]
            MSCHAPV2 = 26,
            [EnumMember(Value = "TLS")]
            TLS = 13,      
        }
}
