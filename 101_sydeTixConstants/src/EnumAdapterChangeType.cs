/*
 * Adapter change events for data-contract serialization, with wire strings equal to member names;
 * values 1 to 6 pair off as arrived/removed, off/on and link up/link down, and Undefined is the
 * default.
 */
using System.Runtime.Serialization;


namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService")]
	public enum EnumAdapterChangeType
	{
		[EnumMember(Value="Undefined")]					Undefined = 0,                               
		[EnumMember(Value="DEVICE_ARRIVED")]			DEVICE_ARRIVED = 1,      
		[EnumMember(Value="DEVICE_REMOVED")]			DEVICE_REMOVED = 2,
		[EnumMember(Value="DEVICE_OFF")]				DEVICE_OFF = 3,
		[EnumMember(Value="DEVICE_ON")]					DEVICE_ON = 4,            
		[EnumMember(Value="DEVICE_LINK_UP")]			DEVICE_LINK_UP = 5,       
		[EnumMember(Value="DEVICE_LINK_DOWN")]			DEVICE_LINK_DOWN = 6,      
   }
}
