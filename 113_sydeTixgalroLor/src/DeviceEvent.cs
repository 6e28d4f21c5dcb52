namespace sydeTix.galroLor
{
    /// <summary>
    /// Device event storage entity for handling eventual broadcasted plug / unplug
    /// events.
    /// </summary>
    public class DeviceEvent
    {
        #region Properties

        /// <summary>
        /// Plain public fields, not properties, so callers assign them directly.
        /// </summary>
        public DeviceEventType Type;
        public string Name;
        public DEV_BROADCAST_DEVICEINTERFACE eventData;

        #endregion
    }
}
