/*
 * Subscribes the shared MBSS notification processor to the engine's event dispatcher. Creating the
 * single instance at type initialization fetches the processor's instance and registers its
 * OnMBSSNotificationEvent handler. The finalizer unregisters the handler. Nothing else is exposed
 * beyond GetInstance.
 */
using System;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.DeviceAPI
{
    public class SubMBSSCallbackEvents : ISubMBSSCallbackEvents
    {
        #region Fields
        /// <summary>
        /// This holds the singleton returned by ProcessMBSSNotificationEvents.GetInstance, so every
        /// subscription targets the same processor.
        /// </summary>
        private readonly IProcessMBSSNotificationEvents _mbssNotificationProcessor;
         
        #region Delegate and Client events
        private delegate void MBSSCallbackNotificationEventDelegate(AbstractNotificationEvents evt);
        #endregion
        #endregion
        #region static fields
        private static readonly IAppLog log = new AppLog("", true);
        /// <summary>
        /// Building this instance runs the constructor, which performs the dispatcher registration.
        /// </summary>
        private static readonly SubMBSSCallbackEvents _instance = new SubMBSSCallbackEvents();
        #endregion
        #region Methods
        public static ISubMBSSCallbackEvents GetInstance()
        {
            return _instance;
        }
        #region private constructors
        private SubMBSSCallbackEvents()
        {
            // The processor is assigned before subscribing because the registered delegate is
            // built from its handler.
            _mbssNotificationProcessor = ProcessMBSSNotificationEvents.GetInstance();
            SubscribeToMBSSCallbackEvents();
        }
        ~SubMBSSCallbackEvents()
        {
            // A new delegate is built over the same processor method to remove the registration.
            MobilityEngineEventDispatcher.UnregisterEvent(new MBSSCallbackNotificationEventDelegate(_mbssNotificationProcessor.OnMBSSNotificationEvent));
        }
        #endregion

        private void SubscribeToMBSSCallbackEvents()
        {
            MobilityEngineEventDispatcher.RegisterEvent(new MBSSCallbackNotificationEventDelegate(_mbssNotificationProcessor.OnMBSSNotificationEvent));
        }
        #endregion
    }
}
