/*
 * These levels have numbers equal to OR-combinations of EnumCampusNetworksPermissionCode bits, so
 * ViewEdit (3) cast to that type gives View | Edit.
 */
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService")]
	public enum EnumCampusNetworksPermissionLevel
	{
		[EnumMember(Value="None")]				None = 0,
		[EnumMember(Value="View")]				View = 1,
		[EnumMember(Value="ViewEdit")]			ViewEdit = 3,
		[EnumMember(Value = "ViewEditExport")]  ViewEditExport = 7  //all rights
   }
}
