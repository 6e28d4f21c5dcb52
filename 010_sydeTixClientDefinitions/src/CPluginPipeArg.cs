/*
 * Carries a plugin command as an event argument: the command text, a transaction id and the target
 * process id, with Name reporting the runtime type name.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CPluginPipeArg : CBaseEventArgs
    {
        [DataMember]
        public override string Name
        {
            get { return this.GetType().Name; }
        }
        [DataMember]
        public string Command { get; set; }
        [DataMember]
        public Int32 CommandTransactionId { get; set; }
        [DataMember]
        public Int32 TargetProcessId { get; set; }
    }
}
