using System;
using sydeTix.Logger;

namespace sydeTix.OMInstallUtil
{
    /**
    * Helper class for supporting Install and Uninstall of OMClient
    */ 
    public class OMInstallHelper
    {
        public const string LOGFILE_NAME = "OMInstallUtil.log";
        public const string LOG_TAG = "`OMInstallUtil:";
        /// <summary>
        /// Static, so each new helper instance replaces the logger used by all instances.
        /// </summary>
        private static AppLog _log;
        
        /**
        * Default Constructor
        */ 
        public OMInstallHelper()
        {
            // The log file must be initialized before any AppLog instance is created and written
            // to.
            AppLog.Initialize(LOGFILE_NAME);
            _log = new AppLog(LOG_TAG);
        }
 
        /**
        * Uninstalls OM Client
        * Returns true on success
        * Returns false on error
        */
        public bool Uninstall()
        {
            bool uninstallStatus = false;
            _log.Info("***** Start *******");
            try
            {
                NativeWiFiInstallUtil nativeWiFiInstallUtil = new NativeWiFiInstallUtil();
                uninstallStatus = nativeWiFiInstallUtil.Uninstall();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            _log.Info("***** End *******");
            return uninstallStatus;
        }
    }
}
