using System;
using System.Threading;
using sydeTix.Logger;
using sydeTix.RasAdapter.RasDef;

namespace sydeTix.RasAdapter.Interop
{
    /// <summary>
    /// Raises Connected when any RAS connection comes up and Disconnected when one goes down, from
    /// RAS's connection notifications, on a pool thread.
    /// </summary>
    internal class RasConnectionWatcher
    {
        public delegate void RasNotificationDelegate(RasConnectionEventArgs e);

        public event RasNotificationDelegate Connected;
        public event RasNotificationDelegate Disconnected;

        private readonly IAppLog _log = new AppLog("", true);
        private readonly AutoResetEvent _connectionEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent _disconnectionEvent = new AutoResetEvent(false);
        private RegisteredWaitHandle _connectionWait;
        private RegisteredWaitHandle _disconnectionWait;

        public bool EnableRaisingEvents
        {
            get { return null != _connectionWait; }
            set
            {
                if (value == EnableRaisingEvents)
                {
                    return;
                }
                if (value)
                {
                    try
                    {
                        Register(_connectionEvent, RasStructCommon.RASCN_Connection);
                        Register(_disconnectionEvent, RasStructCommon.RASCN_Disconnection);
                        _connectionWait = ThreadPool.RegisterWaitForSingleObject(_connectionEvent,
                            (state, timedOut) => OnNotification(RasConnectionState.Connected), null, Timeout.Infinite, false);
                        _disconnectionWait = ThreadPool.RegisterWaitForSingleObject(_disconnectionEvent,
                            (state, timedOut) => OnNotification(RasConnectionState.Disconnected), null, Timeout.Infinite, false);
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex, "RAS connection notifications are not available");
                    }
                }
                else
                {
                    _connectionWait.Unregister(null);
                    _disconnectionWait.Unregister(null);
                    _connectionWait = null;
                    _disconnectionWait = null;
                }
            }
        }

        /// <summary>
        /// Asks RAS to signal the event for that kind of change on every connection.
        /// </summary>
        private static void Register(AutoResetEvent notifyEvent, int kind)
        {
            int result = RasNativeMethods.RasConnectionNotification(RasStructCommon.INVALID_HANDLE_VALUE.DangerousGetHandle(),
                notifyEvent.SafeWaitHandle, kind);
            if (0 != result)
            {
                throw new System.ComponentModel.Win32Exception(result, RasDialHelper.Instance.GetRasErrorString(result));
            }
        }

        private void OnNotification(RasConnectionState state)
        {
            RasNotificationDelegate handler = (RasConnectionState.Connected == state) ? Connected : Disconnected;
            if (null != handler)
            {
                handler(new RasConnectionEventArgs(state));
            }
        }
    }

    /// <summary>
    /// The change a notification reports.
    /// </summary>
    internal class RasConnectionEventArgs : EventArgs
    {
        public RasConnectionEventArgs(RasConnectionState state)
        {
            RasConnection = state;
        }

        public RasConnectionState RasConnection { get; private set; }
    }
}
