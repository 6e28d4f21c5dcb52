/*
 * Holds only Undefined, so 0 is the sole value with a serialized name.
 */
using System.Runtime.Serialization;


namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService")]
	public enum EnumAdapterConnectionState
	{
		[EnumMember(Value="Undefined")]					Undefined = 0,                               
   }

}
