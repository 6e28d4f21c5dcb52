/*
 * Dial action points for data-contract serialization, numbered contiguously from 0 to 7 with wire
 * strings equal to member names; PRE_CONNECT, at 0, is the default value.
 */
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService")]
	public enum EnumDialActType
	{
		[EnumMember(Value = "PRE_CONNECT")]
		PRE_CONNECT = 0,
		[EnumMember(Value = "PRE_DIAL")]
		PRE_DIAL = 1,
		[EnumMember(Value = "PRE_TUNNEL")]
		PRE_TUNNEL = 2,
		[EnumMember(Value = "PRE_DISCONNECT")]
		PRE_DISCONNECT = 3,
		[EnumMember(Value = "POST_DISCONNECT")]
		POST_DISCONNECT = 4,
		[EnumMember(Value = "ON_CANCEL")]
		ON_CANCEL = 5,
		[EnumMember(Value = "ON_ERROR")]
		ON_ERROR = 6,
		[EnumMember(Value = "MODEM_CONNECTED")]
		MODEM_CONNECTED = 7
    }
};
