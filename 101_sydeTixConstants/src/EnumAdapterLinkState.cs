/*
 * Adapter link states for data-contract serialization, numbered 1 to 4 in the order LinkingUp,
 * LinkUp, LinkingDown, LinkDown, with Undefined as 0 and the default value.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService")]
	[Serializable]
	public enum EnumAdapterLinkState
	{
		[EnumMember(Value="Undefined")]					Undefined = 0,                               
		[EnumMember(Value="LinkingUp")]					LinkingUp = 1,                               
		[EnumMember(Value="LinkUp")]					LinkUp = 2,                               
		[EnumMember(Value="LinkingDown")]				LinkingDown = 3,                               
		[EnumMember(Value="LinkDown")]					LinkDown = 4,            
   }
}
