/*
 * Carries a device change as a serializable event argument: the adapter's DeviceInfo paired with
 * an EnumAdapterChangeType value, both plain settable properties with no checks.
 */
using System;
using sydeTix.EventDispatchAndSink;
using sydeTix.Constants;

namespace sydeTix.EngineDefinitions
{
    [Serializable]
    public class DeviceEventsArg : AbstractTransactionEvent, IBaseEventArg
    {
        private EnumAdapterChangeType _AdapterChangeType;

        private DeviceInfo _networkAdapterInfo;

        public DeviceInfo AdapterInfo
        {
            get
            {
                return _networkAdapterInfo;
            }

            set
            {
                _networkAdapterInfo = value;
            }
        }

        public EnumAdapterChangeType AdapterChangeType
        {
            get
            {
                return _AdapterChangeType;
            }

            set
            {
                _AdapterChangeType = value;
            }
        }

        /// <summary>
        /// Reports the runtime type name, so a subclass instance gives its own class name rather
        /// than this one.
        /// </summary>
        public override string Name { get { return this.GetType().Name; } }
    }
}
