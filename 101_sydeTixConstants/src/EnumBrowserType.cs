/*
 * Browser choice for data-contract serialization; None, at 0, is the default.
 */
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService")]
	public enum EnumBrowserType
	{
		[EnumMember (Value="None")]	None = 0,			
	    [EnumMember (Value="IE")]	IE = 1
    }
}
