/*
 * Certificate location for data-contract serialization; Local, at 0, is what an unset value of
 * this type holds.
 */
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
        public enum EnumCertPhysicalLocation
        {
            [EnumMember(Value = "Local")]
            Local = 0,
            [EnumMember(Value = "SmartCard")]
            SmartCard = 1,
           
        }
}
