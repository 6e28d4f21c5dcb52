/*
 * Client views for data-contract serialization with wire strings equal to member names; Networks,
 * at 0, is the default.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService"), Serializable]
	public enum EnumClientView
	{
		[EnumMember(Value="Networks")]		Networks = 0,
		[EnumMember(Value="DSL")]			DSL = 1,            
		[EnumMember(Value="Dial")]			Dial = 2,           
   }
}
