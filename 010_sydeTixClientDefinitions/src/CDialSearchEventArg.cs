/*
 * Carries a list of dial-in POPs as an event argument, together with a search Guid and a
 * transaction count and index.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CDialSearchEventArg : CBaseEventArgs
    {
        [DataMember]
        public override string Name
        {
            // Returns the runtime type name, so subclasses report their own.
            get { return this.GetType().Name; }
        }

        [DataMember]
        public Guid SearchId { get; set; }
        [DataMember]
        public int TransactionCount { get; set; }
        [DataMember]
        public int TransactionIndex { get; set; }
        [DataMember]
        public List<CDialPop> PopList { get; set; }
    }
}
