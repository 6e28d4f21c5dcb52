/*
 * Block states for data-contract serialization, with wire strings equal to member names; Undefined
 * is 0 and therefore the default, distinct from both Blocked and Unblocked.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService")]
	[Serializable]
	public enum EnumBlockState
	{
		[EnumMember(Value="Undefined")]					Undefined = 0,                               
		[EnumMember(Value="Blocked")]					Blocked = 1,                               
		[EnumMember(Value="Unblocked")]					Unblocked = 2,            
   }
}
