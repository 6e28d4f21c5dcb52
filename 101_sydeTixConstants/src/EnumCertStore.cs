/*
 * Both is its own value, 2, not CurrentUser | Machine, which is 0 | 1 = 1, the same as Machine.
 */
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
        public enum EnumCertStore
        {
            [EnumMember(Value = "CurrentUser")]
            CurrentUser = 0,
            [EnumMember(Value = "Machine")]
            Machine = 1,
            [EnumMember(Value = "Both")]
            Both = 2,
        }

   
    }
