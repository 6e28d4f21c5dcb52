using System;
using sydeTix.EventDispatchAndSink;
using sydeTix.Constants;
using sydeTix.BasicStructs;

namespace sydeTix.EngineDefinitions
{
    /// <summary>
    /// Serializable event that reports the SIM presence, lock and state for one device.
    /// </summary>
    [Serializable]
    public class EngineSIMEventArg : AbstractTransactionEvent, IBaseEventArg
    {
        public DeviceInfo DeviceInfo { get; set; }
        /// <summary>
        /// Gets a value indicating whether sim state of the adapter is insert or not insert. 
        /// </summary>
        public bool IsSIMDevice { get; set; }

        public bool IsSIMLockEnabled { get; set; }
        /// <summary>
        /// Gets a value indicating the SIM state of the SIM inserted device.
        /// </summary>
        public EnumSIMState SIMState { get; set; }
    }
}
