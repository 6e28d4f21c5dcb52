/*
 * Reports a batch of usage meter readings together with the time they were taken.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    [KnownType(typeof(CUsageMeterData))]
    public class CUsageMeterEventArg : CBaseEventArgs
    {
        [DataMember]
        public readonly List<CUsageMeterData> UsageMeterList;
        [DataMember]
        public readonly DateTime TimeStamp;

        public  CUsageMeterEventArg()
        {

        }

        /// <summary>
        /// Stores usageMeter by reference, so later changes to the caller's list show through; the
        /// parameterless constructor leaves the list null and TimeStamp at DateTime.MinValue.
        /// </summary>
        public CUsageMeterEventArg(List<CUsageMeterData> usageMeter, DateTime time)
        {
            this.UsageMeterList = usageMeter;
            this.TimeStamp = time;
        }
    }
}
