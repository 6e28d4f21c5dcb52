/*
 * Reports SIM status for a device as an event argument: the device, whether it has a SIM, whether
 * the SIM lock is on, and the current EnumSIMState.
 */
using sydeTix.Constants;
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    [KnownType(typeof(EnumSIMState))]
    [KnownType(typeof(CDeviceInfo))]
    public class CSIMEventArg : CBaseEventArgs
    {
        [DataMember]
        public CDeviceInfo DeviceInfo { get; set; }
        [DataMember]
        public bool IsSIMDevice { get; set; }
        [DataMember]
        public bool IsSIMLockEnabled { get; set; }
        [DataMember]
        public EnumSIMState SIMState { get; set; }
        [DataMember]
        public override string Name
        {
            // Runtime type name, so subclasses report their own.
            get { return this.GetType().Name; }
        }
    }
}
