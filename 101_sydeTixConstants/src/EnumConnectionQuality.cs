/*
 * Quality grades are ordered from POOR (1) to EXCELLENT (4), so numeric comparison ranks them;
 * UNDEFINED is 0 and below every grade.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService"), Serializable]
	public enum EnumConnectionQuality
	{
		[EnumMember(Value="UNDEFINED")]	UNDEFINED = 0,     
		[EnumMember(Value="POOR")]		POOR = 1,            
		[EnumMember(Value="FAIR")]		FAIR = 2,            
		[EnumMember(Value="GOOD")]		GOOD = 3,            
		[EnumMember(Value="EXCELLENT")]	EXCELLENT = 4             
    }
}
