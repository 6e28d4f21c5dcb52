/*
 * Carries a callback notification as an event argument: the callback event name plus a cause code
 * and a category, all strings.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CMBSSCallbackEventArg : CBaseEventArgs
    {
        [DataMember]
        public string MBSSCallbackEventName { get; set; }
        [DataMember]
        public string CauseCode { get; set; }
        [DataMember]
        public string Category { get; set; }
    }
}
