/*
 * Lists the port kinds as a data contract enum whose wire strings equal the member names. END at 0
 * is what an unset field holds. The other kinds run from 1 to 6 in declaration order, so a new
 * kind appended at the end would take 7.
 */
using System;

namespace sydeTix.Constants
{

    [Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumPortType
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "END")]
        END = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "SERIAL")]
        SERIAL = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "INFRARED")]
        INFRARED = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "BLUETOOTH")]
        BLUETOOTH = 3,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "USB")]
        USB = 4,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "PCCARD_MODEM")]
        PCCARD_MODEM = 5,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "PCCARD_NETWORK")]
        PCCARD_NETWORK = 6,
    }
}
