/*
 * Reports one provisioning progress step as an EnumProvisionProgress wrapped in an event argument.
 */
using System;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
	[Serializable]
	[DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    [KnownType(typeof(EnumProvisionProgress))]

    public class CProvisionProgressEventArg : CBaseEventArgs
	{
        [DataMember]
        public EnumProvisionProgress ProvsionProgress { get; set; }
	}
}
