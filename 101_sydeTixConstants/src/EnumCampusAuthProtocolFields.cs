/*
 * Bit flags for data-contract serialization, each member a distinct power of two, so settings
 * combine with OR; OuterTunnelIdentity | ValidateServerCertificate is 1 + 4 = 5, and None is 0.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService"), Flags]
	public enum EnumCampusAuthProtocolFields
	{
		[EnumMember (Value="None")]
		None= 0,
		[EnumMember (Value="OuterTunnelIdentity")]
		OuterTunnelIdentity = 1,
		[EnumMember (Value="InnerTunnelIdentity ")]
		InnerTunnelIdentity  = 2,
		[EnumMember (Value="ValidateServerCertificate")]
		ValidateServerCertificate = 4,
		[EnumMember (Value="FastReconnect")]
		FastReconnect = 8,
		[EnumMember (Value="UserCertificate")]
		UserCertificate = 16,
		[EnumMember (Value="UsePAC")]
		UsePAC = 32

				
	   }
}
