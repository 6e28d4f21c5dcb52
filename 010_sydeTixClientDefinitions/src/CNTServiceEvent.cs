/*
 * Delivers one EnumServiceEvent as an event argument whose Name is the runtime type name.
 */
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
	[DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
	public class CNTServiceEvent : CBaseEventArgs
	{
        [DataMember]
		public override string Name
		{
			get { return this.GetType().Name; }
		}

        [DataMember]
		public Constants.EnumServiceEvent Message { get; set; }
	}
}
