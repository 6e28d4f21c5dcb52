/*
 * Exposes client-update operations and forwards update progress events. The single static instance
 * subscribes to ConfigManager's client-update progress callback on construction and unsubscribes
 * in its finalizer; each callback goes unchanged to MobilityEngineEventDispatcher.
 * GetConfigUpdate, CopyDownloadedUpdate and ProcessDownloadedUpdate pass their calls straight to
 * ConfigManager and return its result.
 */
using sydeTix.ConfigMgr;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.galroLor;
using sydeTix.Aca;
using sydeTix.Constants;

namespace sydeTix.ClientUtilityAPI
{
    internal class ClientUpdateEventProvider : IClientUpdateEventProvider
    {
        readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Initialized before UpdateProvider first returns it, so the ConfigManager subscription
        /// exists once the provider is reachable.
        /// </summary>
        private static ClientUpdateEventProvider _instance = new ClientUpdateEventProvider();

        internal ClientUpdateEventProvider()
        {
            SubcribeClientUpdateProgressEvent();
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the instance, and builds a new delegate
        /// for the same handler to unsubscribe.
        /// </summary>
        ~ClientUpdateEventProvider()
        {
            UnSubcribeClientUpdateProgressEvent();
        }

        public static ClientUpdateEventProvider UpdateProvider
        {
            get
            {
                return _instance;
            }
        }

        public void SubcribeClientUpdateProgressEvent()
        {
            ConfigManager.ConfigManagerInstance.SubcribeClientUpdateProgressEvent(new ClientUpdateCallback(OnClientUpdateEvent));
        }

        public void UnSubcribeClientUpdateProgressEvent()
        {
            ConfigManager.ConfigManagerInstance.UnSubcribeClientUpdateProgressEvent(new ClientUpdateCallback(OnClientUpdateEvent));
        }

        public bool GetConfigUpdate()
        {
            return ConfigManager.ConfigManagerInstance.GetConfigUpdate();
        }

    #region sydeTix Client Update Processing Methods
        /// <summary>
        /// Returns true for any fileName; the argument is not read and ConfigManager is not called.
        /// </summary>
        public bool ProcessSQMUploaded(string fileName)
        {
            return true;
        }

        public bool CopyDownloadedUpdate(string fileName)
        {
            return ConfigManager.ConfigManagerInstance.CopyDownloadedUpdate(fileName);
        }

        public bool ProcessDownloadedUpdate(string parameter)
        {
            return ConfigManager.ConfigManagerInstance.ProcessDownloadedUpdate(parameter);
        }
    #endregion

        /// <summary>
        /// Unlike the ACA provider, no Name is set here; the argument is dispatched as
        /// ConfigManager supplied it.
        /// </summary>
        private void OnClientUpdateEvent(ClientUpdateEventArg updateEventArg)
        {
            MobilityEngineEventDispatcher.DispatchEvent(updateEventArg);
        }
    }
}
