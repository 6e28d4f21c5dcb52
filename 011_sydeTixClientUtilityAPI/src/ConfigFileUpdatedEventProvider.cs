/*
 * Forwards configuration-file update notifications from ConfigManager to
 * MobilityEngineEventDispatcher through a single instance. The private constructor subscribes its
 * handler, so forwarding begins as soon as UpdateProvider is first read. The finalizer removes the
 * subscription. The public subscribe and unsubscribe methods let callers toggle the forwarding
 * later.
 */
namespace sydeTix.ClientUtilityAPI
{
    using sydeTix.ConfigMgr;
    using sydeTix.EngineDefinitions;
    using sydeTix.EventDispatchAndSink;
    using sydeTix.Logger;

    
    internal class ConfigFileUpdatedEventProvider : IConfigFileUpdatedEventProvider
    {
        private readonly static ConfigFileUpdatedEventProvider _instance = new ConfigFileUpdatedEventProvider();
        private IAppLog _log;
        private ConfigFileUpdatedEventProvider()
        {
            _log = new AppLog("", true);
            // Subscribing here means forwarding starts without any explicit subscribe call.
            SubscribeConfigFileUpdatedEvent();
        }
        ~ConfigFileUpdatedEventProvider()
        {
            UnSubscribeConfigFileUpdatedEvent();
        }

        public static ConfigFileUpdatedEventProvider UpdateProvider
        {
            get
            {
                return _instance;
            }
        }

        #region Interface Implementation
        public void SubscribeConfigFileUpdatedEvent()
        {
            ConfigManager.ConfigManagerInstance.SubscribeConfigFileUpdatedEvent(OnConfigFileUpdatedEvent);
        }
        public void UnSubscribeConfigFileUpdatedEvent()
        {
            ConfigManager.ConfigManagerInstance.UnSubscribeConfigFileUpdatedEvent(OnConfigFileUpdatedEvent);
        }
        #endregion


        /// <summary>
        /// Passes the event object to the engine dispatcher unchanged.
        /// </summary>
        private void OnConfigFileUpdatedEvent(ConfigFileUpdatedEvent updateEventArg)
        {
            MobilityEngineEventDispatcher.DispatchEvent(updateEventArg);
        }
    }
}
