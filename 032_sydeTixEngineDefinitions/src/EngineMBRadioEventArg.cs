/*
 * Serializable event argument that pairs a DeviceInfo with two separate EnumRadioState values,
 * SWRadioState and HWRadioState, each set independently with no checks between them.
 */
using System;
using sydeTix.EventDispatchAndSink;
using sydeTix.Constants;

namespace sydeTix.EngineDefinitions
{
    [Serializable]
    public class EngineMBRadioEventArg : AbstractTransactionEvent, IBaseEventArg
    {
        public DeviceInfo DeviceInfo { get; set; }
        public EnumRadioState SWRadioState
        {
            set;
            get;
        }

        public EnumRadioState HWRadioState
        {
            set;
            get;
        }
    }
}
