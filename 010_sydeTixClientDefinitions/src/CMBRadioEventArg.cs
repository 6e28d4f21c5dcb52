/*
 * Reports a mobile broadband radio state change: the device it concerns, plus separate software
 * and hardware radio states.
 */
using sydeTix.Constants;
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    [KnownType(typeof(EnumRadioState))]
    [KnownType(typeof(CDeviceInfo))]
    public class CMBRadioEventArg : CBaseEventArgs
    {
        [DataMember]
        public CDeviceInfo DeviceInfo { get; set; }
        [DataMember]
        public EnumRadioState SWRadioState { get; set; }
        [DataMember]
        public EnumRadioState HWRadioState { get; set; }
        /// <summary>
        /// Yields the runtime type name, so a subclass reports its own.
        /// </summary>
        public override string Name
        {
            get { return this.GetType().Name; }
        }
    }
}
