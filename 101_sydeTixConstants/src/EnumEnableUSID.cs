/*
 * Undefined is -1, so an unset value of this type is No (0) rather than Undefined.
 */
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService")]
        public enum EnumEnableUSID
        {
            [EnumMember(Value = "Undefined")]
            Undefined = -1,   //undefined
            [EnumMember(Value = "No")]
            No = 0,
            [EnumMember(Value = "Yes")]
            Yes = 1
        }
}
