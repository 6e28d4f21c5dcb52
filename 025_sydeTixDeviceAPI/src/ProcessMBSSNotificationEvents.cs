/*
 * Forwards mobile broadband notification events to the engine's event dispatcher as callback event
 * args. OnMBSSNotificationEvent tests the runtime type of the event. MBSSCauseCodes becomes an
 * MBSSCallbackEventArg carrying cause code and category, and MBSSProfileCauseCodes becomes an
 * MBSSProfileCallBackEventArg that also carries the error. Events of any other type, including
 * null, are dropped silently. A single instance, obtained through GetInstance, is shared by
 * everything that subscribes it.
 */
using System;
using sydeTix.EventDispatchAndSink;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.MB.Events;
using sydeTix.MB;
namespace sydeTix.DeviceAPI
{
    public class ProcessMBSSNotificationEvents : IProcessMBSSNotificationEvents
    {
        #region Fields
        private static readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// The private constructor keeps this eagerly created object as the only instance.
        /// </summary>
        private static readonly ProcessMBSSNotificationEvents _instance = new ProcessMBSSNotificationEvents();
        #endregion
        #region Deligates
        /// <summary>
        /// Delegate for MBSS notification Event handler
        /// </summary>
        /// <param name="evt"></param>
        public delegate void MBSSNotificationEventDelegate(AbstractNotificationEvents evt);
        #endregion
        #region Methods
        public static IProcessMBSSNotificationEvents GetInstance()
        {
            return _instance;
        }
        private ProcessMBSSNotificationEvents()
        {
        }
        #region IProcessMBSSNotificationEvents delegate
        /// <summary>
        /// Handle MBSS notification Events
        /// </summary>
        /// <param name="evt"></param>
        public void OnMBSSNotificationEvent(AbstractNotificationEvents evt)
        {
            if (evt is MBSSCauseCodes)
            {
                // The dispatched arg is named with a fixed string, and its fields are copied from
                // the same event viewed as MBSSCauseCodes.
                MobilityEngineEventDispatcher.DispatchEvent(new MBSSCallbackEventArg()
                {
                    MBSSCallbackEventName = "MBSSCallbackEvent",
                    CauseCode = (evt as MBSSCauseCodes).CauseCode,
                    Category = (evt as MBSSCauseCodes).Category
                });
                // Returning here ensures an event matching the first type is dispatched only once
                // and never checked against the profile type.
                return;
            }
            if (evt is MBSSProfileCauseCodes)
            {
                MobilityEngineEventDispatcher.DispatchEvent(new MBSSProfileCallBackEventArg()
                {
                    MBSSProfileCallbackEventName = "MBSSProfileCallbackEvent",
                    CauseCode = (evt as MBSSProfileCauseCodes).CauseCode,
                    Category = (evt as MBSSProfileCauseCodes).Category,
                    Error = (evt as MBSSProfileCauseCodes).Error
                });

            }
        }
        #endregion
        #endregion
    }
}
