/*
 * Starts the venue manager as a subsystem initializer, but only when the data store and
 * configuration manager both report ready. Otherwise it logs both flags plus a warning and skips
 * startup. DoUnInitialise repeats the same readiness check and only logs the result; it calls
 * nothing on the venue manager. The resume and startup-complete hooks do nothing.
 */
using sydeTix.ConfigMgr;
using sydeTix.DataStoreHelpers;
using sydeTix.Logger;
using sydeTix.Shared.VenueDiscovery;

namespace sydeTix.MobilityServiceBootstrap
{
    public class VenueDiscoveryInitializer : IMobilityServiceInitializer
    {
        private readonly IAppLog _log;

        public VenueDiscoveryInitializer(IAppLog log)
        {
            _log = log;
        }

        public void DoInitialise() 
        {
            _log.Info("Initializing VenueDiscovery ...");

            // Readiness needs both a new DataStoreManager's InitSuccessful and the configuration
            // manager's IsInitialized. If either is false, the venue manager is never initialised.
            DataStoreManager dbManager = new DataStoreManager();
            bool isConfigManagerInitialized = ConfigManager.ConfigManagerInstance.IsInitialized;
           
            if (dbManager.InitSuccessful && isConfigManagerInitialized)
            {
                InitializeVenueDiscovery();
                _log.Info("VenueDiscovery initialized successfully.");
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                    dbManager.InitSuccessful, isConfigManagerInitialized);
                _log.Info("Warning : VenueDiscovery NOT initialized because Datastore/Config Manager is not fully initialized.");
            }
        }

        private void InitializeVenueDiscovery()
        {
            // Initialises the process-wide venue manager singleton.
            VenueManager.VenueManagerInstance.Initialize();
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            _log.Info("Un-intializing VenueDiscovery ...");

            DataStoreManager dbManager = new DataStoreManager();
            bool isConfigManagerInitialized = ConfigManager.ConfigManagerInstance.IsInitialized;
            if (dbManager.InitSuccessful && isConfigManagerInitialized)
            {
                _log.Info("VenueDiscovery un-initialized successfully.");
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                    dbManager.InitSuccessful, isConfigManagerInitialized);
                _log.Info("Warning : VenueDiscovery NOT un-initialized because Datastore/Config Manager is not fully initialized.");
            }
        }

        public void SystemInitializationComplete()
        {         
        }

        public void DoReinitializeOnResume()
        {         
        }
    }
}
