/*
 * Permission bit flags that combine with OR; View | Edit is 3, and all three together are 7.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService"), Flags]
	public enum EnumCampusNetworksPermissionCode
	{
		[EnumMember(Value="None")]		None = 0,
		[EnumMember(Value="View")]		View = 1,
		[EnumMember(Value="Edit")]		Edit = 2,
		[EnumMember(Value = "Export")]  Export = 4
   }
}
