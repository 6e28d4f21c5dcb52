/*
 * Tears down connections when an auto-teardown policy requirement cannot be met: each method logs
 * the reason, then asks the shared command proxy to drop the Internet or the VPN link.
 */
using sydeTix.EPcmdHelper;
using sydeTix.Logger;

namespace sydeTix.PolicyEnforcer
{
    class ConnectivityActions
    {
        private readonly IAppLog _log;

        public ConnectivityActions(IAppLog log)
        {
            _log = log;
        }

        public void DisconnectInternet()
        {
            _log.Info("AutoTeardown: disconnect Internet connection because of auto-teardown policy requirement can't be met.");
            
            // The Internet link is dropped only if the connection manager reports it connected;
            // the VPN disconnect below is sent without such a check.
            if (EnforcerEPCmdProxy.Instance.ConnManagerIsInternetConnected())
            {
                EnforcerEPCmdProxy.Instance.DisconnectInternet();
            }
        }

        public void DisconnectVpn()
        {
            _log.Info("AutoTeardown: disconnect VPN connection because of auto-teardown policy requirement can't be met.");
            EnforcerEPCmdProxy.Instance.DisconnectVPN();
        }
    }
}
