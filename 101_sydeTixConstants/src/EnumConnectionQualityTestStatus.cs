/*
 * Status values for a connection quality test, serialized by data contract with wire strings equal
 * to member names. Values 1 to 5 follow the order Initializing, latency, packet loss, download,
 * upload. Values 6 to 9 are Complete, Canceled and the two Error values, so a status of 6 or more
 * selects exactly those four. Undefined, at 0, is the default.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService")]
	[Serializable]
	public enum EnumConnectionQualityTestStatus
	{
		[EnumMember(Value="Undefined")]					Undefined = 0,                               
		[EnumMember(Value="Initializing")]				Initializing = 1,                               
		[EnumMember(Value="TestingLatency")]			TestingLatency = 2,                               
		[EnumMember(Value="TestingPacketLoss")]			TestingPacketLoss = 3,                               
		[EnumMember(Value="TestingDownloadSpeed")]		TestingDownloadSpeed = 4,                               
		[EnumMember(Value="TestingUploadSpeed")]		TestingUploadSpeed = 5,                               
		[EnumMember(Value="Complete")]					Complete = 6,                               
		[EnumMember(Value="Canceled")]					Canceled = 7,                               
		[EnumMember(Value="ErrorUnknown")]				ErrorUnknown = 8,                               
		[EnumMember(Value="ErrorServerNotAvailable")]	ErrorServerNotAvailable = 9,                               
   }
}
