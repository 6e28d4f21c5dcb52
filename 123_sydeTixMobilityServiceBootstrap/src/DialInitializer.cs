/*
 * Resets any dial connection during suspend or logoff. It is used only there, as DoUnInitialise is
 * the only member with a body. ResetDialConnection reads the connection state once and issues at
 * most one call.
 */
using sydeTix.Constants;
using sydeTix.DialAPI;
using sydeTix.Logger;

namespace sydeTix.MobilityServiceBootstrap
{
    public class DialInitializer : IMobilityServiceInitializer
    {
        private readonly IAppLog _log;

        public DialInitializer(IAppLog log)
        {
            _log = log;
        }

        public void DoInitialise()
        {
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            _log.Info("Resetting dial connection ...");
            ResetDialConnection();
            _log.Info("Dial connection reset ...");
        }

        public void DoReinitializeOnResume()
        {
        }

        public void SystemInitializationComplete()
        {
            //nothing extra to do
        }

        /// <summary>
        /// A connected dial link is disconnected, and one still connecting has its attempt
        /// cancelled. Any other state is left alone, so a reset is harmless when no dial connection
        /// exists.
        /// </summary>
        private void ResetDialConnection()
        {
            EnumDialConnectionState dialStatus = DialUtility.Instance.GetDialConnectionStatus();

            switch (dialStatus)
            {
                case EnumDialConnectionState.CONN_STATE_CONNECTED:
                    DialUtility.Instance.Disconnect();
                    break;
                case EnumDialConnectionState.CONN_STATE_CONNECTING:
                    DialUtility.Instance.CancelConnection();
                    break;
                default:
                    break;
            }
        }
    }
}
