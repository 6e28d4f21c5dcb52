/*
 * Bearer choices for data-contract serialization; TYPE_4G is 3, above TYPE_2G at 2, so numeric
 * order does not follow network generation, and TYPE_AUTOMATIC (0) is the default.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService"), Serializable]
	public enum EnumBearerType
	{
		[EnumMember (Value="TYPE_AUTOMATIC")]	
		TYPE_AUTOMATIC = 0,     
		[EnumMember (Value="TYPE_3G")]			
		TYPE_3G = 1,            
		[EnumMember (Value="TYPE_2G")]			
		TYPE_2G = 2,
        [EnumMember(Value = "TYPE_4G")]
        TYPE_4G			= 3
    }
}
