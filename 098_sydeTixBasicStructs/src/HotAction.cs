/*
 * Action being taken on the hot network; Ignore is the zero default, and each member serializes
 * under its EnumMember name.
 */
using System.Runtime.Serialization;

namespace sydeTix.BasicStructs
{
	[DataContract (Namespace = "http://sydeTix.MobilityService")]
	public enum HotAction
	{
        [EnumMember (Value="Ignore")]
		Ignore = 0,

        [EnumMember (Value="Connecting")]
        Connecting,

        [EnumMember (Value="Autoconnecting")]
        Autoconnecting,
        
        [EnumMember (Value="Disconnecting")]
        Disconnecting,

        [EnumMember (Value="Canceling")]
        Canceling
	}
}
