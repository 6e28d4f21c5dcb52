/*
 * Carries a profile callback notification as an event argument: the callback event name, an
 * integer error, and a cause code and category as strings.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CMBSSProfileCallBackArg : CBaseEventArgs
    {
        [DataMember]
        public string MBSSProfileCallbackEventName { get; set; }
        [DataMember]
        public int Error { get; set; }
        [DataMember]
        public string CauseCode { get; set; }
        [DataMember]
        public string Category { get; set; }
    }
}
