/*
 * Starts and stops SQM data collection as one of the service's subsystem initializers.
 * DoInitialise subscribes to network directory events first. Then, only when both the data store
 * and the configuration manager report ready, it runs InitSQM on a background thread.
 * DoUnInitialise mirrors this: it unsubscribes unconditionally and uninitialises the collector
 * only under the same readiness check. While subscribed, each completed full directory import
 * rebuilds the client SQM record. The resume and startup-complete hooks do nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using sydeTix.ConfigMgr;
using sydeTix.DataStoreHelpers;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.SQM.DataCollector;
using sydeTix.SQM.SQMRecorder;

namespace sydeTix.MobilityServiceBootstrap
{
    public class SQMDataCollectorInitializer : IMobilityServiceInitializer
    {
        private readonly IAppLog _log;

        /// <summary>
        /// Gives OnNetworkDirectoryEvent a concrete delegate type. Register and unregister both
        /// cast to this type, so the two delegates have the same type, target and method and
        /// compare equal.
        /// </summary>
        private delegate void NetworkDirectoryDelegate(NetworkDirectoryEvent evt);

        public SQMDataCollectorInitializer(IAppLog log)
        {
            _log = log;
        }

        public void DoInitialise()
        {
            _log.Info("Initializing SQMDataCollector ...");
            // Subscription happens before the readiness check and regardless of its outcome, so
            // the handler is registered even when collection is not started.
            SubscribeEvents();

            // Readiness is read from a freshly constructed DataStoreManager's InitSuccessful flag
            // combined with the configuration manager singleton's flag.
            DataStoreManager dbManager = new DataStoreManager();
            bool isConfigManagerInitialized = ConfigManager.ConfigManagerInstance.IsInitialized;

            if (dbManager.InitSuccessful && isConfigManagerInitialized)
            {
                // As a background thread, InitSQM does not block DoInitialise and does not keep
                // the process alive. The success message below is logged before InitSQM has
                // finished.
                var sqmThread = ManagedThread.CreateThread("InitSQM", new ThreadStart(InitSQM));
                sqmThread.IsBackground = true;
                sqmThread.Start();

                _log.Info("SQMDataCollector initialized successfully");  
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                    dbManager.InitSuccessful, isConfigManagerInitialized);
                _log.Info(
                    "Warning: SQMDataCollector NOT initialized because Datastore/Config Manager is not initialized");            
            }
        }

        private void SubscribeEvents()
        {
            // Client List Changes
            MobilityEngineEventDispatcher.RegisterEvent((NetworkDirectoryDelegate) OnNetworkDirectoryEvent);
        }

        private void UnsubscribeEvents()
        {
            // Client List Changes
            MobilityEngineEventDispatcher.UnregisterEvent((NetworkDirectoryDelegate) OnNetworkDirectoryEvent);
        }

        /// <summary>
        /// The collector singleton is initialised before either helper creates its record, so the
        /// records are built on an initialised collector.
        /// </summary>
        private void InitSQM()
        {
            SQMDataCollector.Instance.Initialize();

            // Create Client SQM Record
            var clientHelper = new SQMClientHelper();
            clientHelper.SQMCreateClientRecord();

            // Create UA SQM record 
            var userAcceptanceHelper = new SQMUserAcceptanceHelper();
            userAcceptanceHelper.CheckForSoftwareAcceptance();
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            _log.Info("Un-initializing SQMDataCollector ...");
            // Unsubscribing comes before the readiness check, matching the unconditional subscribe
            // in DoInitialise.
            UnsubscribeEvents();
            DataStoreManager dbManager = new DataStoreManager();
            bool isConfigManagerInitialized = ConfigManager.ConfigManagerInstance.IsInitialized;
            if (dbManager.InitSuccessful && isConfigManagerInitialized)
            {
                SQMDataCollector.Instance.UnInitialize();
                _log.Info("SQMDataCollector un-initialized successfully");
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                    dbManager.InitSuccessful, isConfigManagerInitialized);
                _log.Info(
                    "Warning: SQMDataCollector NOT un-initialized because Datastore/Config Manager is not initialized");
               
            }
        }

        public void SystemInitializationComplete()
        {
        }

        public void DoReinitializeOnResume()
        {
        }

        /// <summary>
        /// Only a NetworkDirectoryImportDoneEvent with IsCompleteUpdate set triggers a new client
        /// record; any other event is just logged. Exceptions are logged at info level and
        /// swallowed, so they do not propagate out of the handler.
        /// </summary>
        private void OnNetworkDirectoryEvent(NetworkDirectoryEvent evt)
        {
            _log.Info("Received {0}...", evt);
            try
            {
                // Create SQM Data for any client list changes.
                NetworkDirectoryImportDoneEvent importDateEvent = evt as NetworkDirectoryImportDoneEvent;
                if (importDateEvent != null && importDateEvent.IsCompleteUpdate)
                {
                    new SQMClientHelper().SQMCreateClientRecord();
                }
            }
            catch (Exception e)
            {
                _log.Info(e);
            }
        }
    }
}
