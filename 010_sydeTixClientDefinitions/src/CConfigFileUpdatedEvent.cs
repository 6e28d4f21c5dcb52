/*
 * Describes an event listing configuration files that were updated. Its Name reports the runtime
 * type name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CConfigFileUpdatedEvent : CBaseEventArgs
    {
        /// <summary>
        /// UpdatedFiles starts as an empty list rather than null.
        /// </summary>
        public CConfigFileUpdatedEvent()
        {
            UpdatedFiles = new List<string>();
        }

        [DataMember]
        public override string Name
        {
            get
            {
                return this.GetType().Name;
            }
        }

        [DataMember]
        public List<string> UpdatedFiles { get; set; }
    }
}
