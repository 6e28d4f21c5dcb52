/*
 * Creates all data stores at startup and removes them at teardown, logging whether the store
 * manager reports success; the other lifecycle hooks do nothing.
 */
using sydeTix.Logger;
using sydeTix.DataStoreHelpers;

namespace sydeTix.MobilityServiceBootstrap
{
    public class DataStoreInitializer : IMobilityServiceInitializer
    {
        private readonly IAppLog _log;

        public DataStoreInitializer(IAppLog log)
        {
            _log = log;
        }

        #region IMobilityServiceInitializer Members

        public void DoInitialise()
        {
            _log.Info("Initializing DataStoreManager ...");
            var dataStoreMgr = new DataStoreManager();

            if(null != dataStoreMgr)
            {
                // Success is judged by InitSuccessful on this same instance after CreateAllStores;
                // a failure is only logged, not thrown, so the startup sequence carries on.
                dataStoreMgr.CreateAllStores();
                if (dataStoreMgr.InitSuccessful)
                {
                    _log.Info("DataStoreManager initialized successfully.");
                }
                else
                {
                    _log.Info("DataStoreManager NOT initialized."); 
                }
            }
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            _log.Info("Un-initializing DataStoreManager ...");
            var dataStoreMgr = new DataStoreManager();

            if (null != dataStoreMgr)
            {
                // Stores are removed whatever isStoppingService says, so sleep and hibernate take
                // this path too; the logged status is read after removal.
                dataStoreMgr.RemoveAllStores();
                _log.Info("DataStoreManager un-initialized. Status : {0}", dataStoreMgr.InitSuccessful); 
            }
        }

        public void SystemInitializationComplete()
        {
        }

        public void DoReinitializeOnResume()
        {
        }

        #endregion
    }
}
