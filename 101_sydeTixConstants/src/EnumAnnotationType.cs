/*
 * Annotation kinds for data-contract serialization; Undefined is 0 and so the default, IMAGE is 1
 * and TEXT is 2.
 */
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService")]
    public enum EnumAnnotationType
    {
		[EnumMember(Value="Undefined")]					Undefined = 0,
		[EnumMember(Value="IMAGE")]						IMAGE = 1,       
		[EnumMember(Value="TEXT")]						TEXT = 2,       
   }
}
