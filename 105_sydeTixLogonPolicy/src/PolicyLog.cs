/*
 * Owns the process log file LogonPolicy.log. Construction opens it and writes a start marker, and
 * UnInitialize writes an end marker and finishes it. The _isInitialized flag lets each step run
 * once per open, so the finalizer's UnInitialize does nothing after an explicit call. The AppLog
 * field is static and shared by all instances.
 */
using sydeTix.Logger;

namespace sydeTix.LogonPolicy
{
    internal class PolicyLog : IPolicyLog
    {
        private static AppLog _log;
        private bool _isInitialized;

        #region Create/Destroy

        public PolicyLog()
        {
            _isInitialized = false;
            Initialize();
        }

        ~PolicyLog()
        {
            UnInitialize();
        }

        #endregion //Create/Destroy

        #region IPolicyLog

        public void Initialize()
        {
            if (!_isInitialized)
            {
                AppLog.Initialize("LogonPolicy.log", null);
                _log = new AppLog("", true);

                _isInitialized = true;
                _log.Info("***** Start *******");
            }
        }

        public void UnInitialize()
        {
            if (_isInitialized)
            {
                _log.Info("***** End *******");
                _log.Finish();
                _isInitialized = false;
            }
        }

        public AppLog LogObject => _log;
        #endregion
    }
}
