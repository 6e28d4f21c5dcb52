/*
 * Sharing states for data-contract serialization; Disabled is 0, so an unset value reads as
 * Disabled rather than NotShared.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService")]
	[Serializable]
	public enum EnumConnectionSharingState
	{
		[EnumMember(Value="Disabled")]					Disabled = 0,                               
		[EnumMember(Value="NotShared")]					NotShared = 1,                               
		[EnumMember(Value="Shared")]					Shared = 2,            
   }
}
