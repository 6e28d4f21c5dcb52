/*
 * Event argument carrying a single usage meter registration flag, set once in the constructor and
 * readonly afterwards.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CUsageMeterRegEventArg : CBaseEventArgs
    {
        [DataMember]
        public readonly bool IsReg;
        public CUsageMeterRegEventArg(bool isReg) 
        {
            this.IsReg = isReg;
        }

    }
}
