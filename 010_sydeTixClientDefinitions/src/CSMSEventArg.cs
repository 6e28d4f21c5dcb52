/*
 * Adds only an event name string to the base event arguments for SMS events.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CSMSEventArg : CBaseEventArgs
    {
        [DataMember]
        public string SMSEventName { get; set; }
    }
}
