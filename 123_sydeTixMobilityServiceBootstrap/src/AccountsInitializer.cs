/*
 * Brings up and tears down the multi-user account manager as one step of the service's startup
 * sequence. Each operation first checks that both the data store and the configuration manager
 * report themselves ready. If either is not ready, it logs both flags and skips the work rather
 * than throwing. Teardown uses a shutdown handler when the whole service is stopping and a
 * power-mode handler otherwise. Resume from sleep always goes through the power-mode handler.
 */
using sydeTix.Logger;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.DataStoreHelpers;
using sydeTix.ConfigMgr;

namespace sydeTix.MobilityServiceBootstrap
{
    public class AccountsInitializer : IMobilityServiceInitializer
    {
        private readonly IAppLog _log;
        public AccountsInitializer(IAppLog log)
        {
            _log = log;
        }

        #region IMobilityServiceInitializer Members

        public void DoInitialise()
        {
            _log.Info("Initializing AccountManager ...");

            var dsManager = new DataStoreManager();
            var isInitialize = ConfigManager.ConfigManagerInstance.IsInitialized;
            if (dsManager.InitSuccessful && isInitialize)
            {
                // The returned name is discarded; this call with false is the only account work
                // this step performs, and it runs only when both readiness flags are true.
                MultiAccountMgr.Instance.GetMasterAccountName(false);
                _log.Info("AccountManager initialized successfully.");
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                       dsManager.InitSuccessful, isInitialize);
                _log.Info("Warning : AccountManager NOT initialized because Datastore/Config Manager is not fully initialized.");
            }
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            var resetSuccessful = false;
            _log.Info("Un-initializing AccountManager ...");
            var dsManager = new DataStoreManager();
            var isInitialize = ConfigManager.ConfigManagerInstance.IsInitialized;
            if (dsManager.InitSuccessful && isInitialize)
            {
                _log.Info("Accounts DoUnInitialise recieved shutdown event : {0}", isStoppingService);

                // True means the service itself is stopping and takes the shutdown path; false is
                // treated as sleep or hibernate. The reset result is only logged, so a failed
                // reset does not stop later teardown steps.
                if (isStoppingService)
                {
                    _log.Info("Calling reset password when service shutsdown");
                    resetSuccessful = MultiAccountMgr.HandleServiceShutdownEvent();
                    _log.Info("Reset password when service shutsdown successful ? : {0}", resetSuccessful);
                }
                else
                {
                    _log.Info("Calling reset password when sleep or hibernate");
                    resetSuccessful = MultiAccountMgr.HandlePowerModeEvent();
                    _log.Info("Reset password when sleep or hibernate successful ? : {0}", resetSuccessful);
                }
                _log.Info("AccountManager un-initialized successfully.");
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                    dsManager.InitSuccessful, isInitialize);
                _log.Info("Warning : AccountManager NOT un-initialized because Datastore/Config Manager is not fully initialized.");
            }
        }

        public void SystemInitializationComplete()
        {
        }

        public void DoReinitializeOnResume()
        {
            var resetSuccessful = false;
            _log.Info("Re-initializing AccountManager ...");
            _log.Info("Wipe out cached password on resume from sleep");
            // Unlike the other methods here, this call is not gated on the data store and
            // configuration readiness flags.
            resetSuccessful = MultiAccountMgr.HandlePowerModeEvent();
            _log.Info("Reset password when sleep or hibernate successful ? : {0}", resetSuccessful);
        }

        #endregion
    }
}
