using System;
using System.Runtime.Serialization;
using sydeTix.BasicStructs;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    /// <summary>
    /// A device event. The KnownType attribute resolves the device info subtypes.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    [KnownType(typeof(CDeviceInfo))]
    public class CDeviceEventArg : CBaseEventArgs
    {
        [DataMember]
        public CDeviceInfo AdapterInfo { get; set; }

        [DataMember]
        public EnumAdapterChangeType AdapterChangeType { get; set; }

        /// <summary>
        /// override the name to help distinguish between DeviceEvent and NetworkEvent
        /// this is specifically needed for the UI.
        /// </summary>
        [DataMember]
        public override string Name
        {
            get
            {
                return GetType().Name; // returns: "CDeviceEventArg"
            }
        }
    }
}
