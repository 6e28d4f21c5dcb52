/*
 * Wraps a CDialConnectionData in a CBaseEventArgs for dial status notifications.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
	[Serializable]
	[DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    [KnownType(typeof(CDialConnectionData))]
	public class CDialConnectionStatusEventArg : CBaseEventArgs
	{
        [DataMember]
		public override string Name
		{
			// Reports the runtime type name, so a subclass gets its own name without overriding
			// again.
			get { return this.GetType().Name; }
		}

        [DataMember]
        public CDialConnectionData DialConnectionData { get; set; }
	}
}
