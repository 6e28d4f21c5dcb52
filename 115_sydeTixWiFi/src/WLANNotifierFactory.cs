/*
 * Picks the notifier from the running OS major version: 5 gives XPWLANNotifier, 6 gives
 * VistaWLANNotifier, and any other value, such as 10, gives null. WLANEventTranslator stores that
 * null result as it is.
 */
using System;
using sydeTix.Logger;

namespace sydeTix.WiFi
{
    class WLANNotifierFactory
    {
        private IAppLog log_;

        public WLANNotifierFactory()
        {
            log_ = new sydeTix.Logger.AppLog("`telleNix: ", true);
        }

        public IWLANNotifier GetWLANNotifier()
        {
            IWLANNotifier wlanNotifier = null;
			if (Environment.OSVersion.Version.Major == 5)
            {
                wlanNotifier = new XPWLANNotifier();
            }
            else if ((Environment.OSVersion.Version.Major == 6))
            {
                wlanNotifier = new VistaWLANNotifier();
            }
            return wlanNotifier;
        }
    }
}
