/*
 * Keeps a snapshot of available networks and invokes a callback when it changes. A background
 * thread waits on a monitor for up to ten seconds. On a timeout it takes a new snapshot and
 * compares it with the previous one. On a Pulse from Refresh, which has already taken the snapshot
 * under the lock, it treats the networks as changed. In both cases the list is logged and the
 * callback runs outside the lock, and exceptions are logged so the loop continues.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using sydeTix.ClientDefinitions;
using sydeTix.ConnectivitySDK;
using sydeTix.Logger;
using System.Text;
using sydeTix.BasicStructs;

namespace sydeTix.ConflictDetection
{
    public class NetworkUpdater
    {
        readonly IAppLog _log;
        readonly OnNetworksUpdateDelegate _onNetworksUpdate;
        /// <summary>
        /// Guards snapshots and carries the wait/pulse handshake between Refresh and the updater
        /// thread.
        /// </summary>
        readonly object _refresh = new object();
        readonly int _updateIntervalSec = 10;

        /// <summary>
        /// Reassigned by each snapshot and never left null by SetAvailableNetworks.
        /// </summary>
        List<CNetwork> _networks = new List<CNetwork>();
        public List<CNetwork> Networks { get { return _networks; } }

        public NetworkUpdater(IAppLog log, OnNetworksUpdateDelegate onNetworksUpdate)
        {
            _log = log;
            _onNetworksUpdate = onNetworksUpdate;
            var updaterThread = ManagedThread.CreateThread("CD.NetworkUpdater", UpdaterThread);
            updaterThread.IsBackground = true;
            _log.Info("Starting NetworkUpdater");
            updaterThread.Start();
        }

        public void Refresh()
        {
            lock (_refresh)
            {
                _log.Info("Refresh");
                SetAvailableNetworks();
                Monitor.Pulse(_refresh);
            }
        }

        void UpdaterThread()
        {
            while (true)
            {
                try
                {
                    bool reorient = false;
                    lock (_refresh)
                    {
                        // Wait releases the lock while waiting; true means Refresh pulsed, false
                        // means 10 * 1000 ms passed.
                        var pulsed = Monitor.Wait(_refresh, _updateIntervalSec * 1000);                        
                        if (pulsed)
                        {
                            // got an external request to refresh
                            reorient = true;
                        }
                        else
                        {
                            // take new snapshot of networks
                            var previousNetworks = _networks;
                            // The old reference is kept for comparison, since this call reassigns
                            // the field.
                            SetAvailableNetworks();

                            // Determine if there is any relevance to the app if changes
                            // to network details have taken place.
                            if (!IsEqual(previousNetworks, _networks))
                            {
                                reorient = true;
                            }
                        }
                    }
                    // Logging and the callback happen after the lock is released, so a Refresh on
                    // another thread is not held up by the callback.
                    if (reorient)
                    {
                        LogNetworks(_networks);
                        _onNetworksUpdate();
                    }
                }
                catch (Exception e)
                {
                    _log.Error(e);
                }
            }
        }

        /// <summary>
        /// Fills _networks through the out parameter. A null value, whether returned or left after
        /// a caught exception, is replaced by an empty list.
        /// </summary>
        void SetAvailableNetworks()
        {
            IConnectivityManager manager = new ConnectivityManager();
            // amazingly it can occur that availableNetworks ends up being set to null
            // according to exception log
            try
            {
                manager.GetAvailableNetworks(out _networks);
            }
            catch (Exception e)
            {
                _log.Error("Failed to get available networks");
                _log.Error(e);
            }
            if (_networks == null)
            {
                _networks = new List<CNetwork>();
            }
        }

        /// <summary>
        /// Networks match only when name, media type, connection state, non-broadcast flag, 802.1X
        /// flag and venue id are all equal, so a change in connection state counts as a change.
        /// </summary>
        bool IsEqual(CNetwork n1, CNetwork n2)
        {
            // name determines identity; any other properties present indicate a detail change
            if (n1.NetworkName != n2.NetworkName)
            {
                return false;
            }

            if (n1.MediaType != n2.MediaType)
            {
                return false;
            }

            if (n1.ConnectionState != n2.ConnectionState)
            {
                return false;
            }

            if (n1.IsNonBroadcast != n2.IsNonBroadcast)
            {
                return false;
            }

            if (n1.Is8021x != n2.Is8021x)
            {
                return false;
            }

            if (n1.VenueId != n2.VenueId)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Nested search: both lists must have the same count, and each network in the first must
        /// have a matching network in the second.
        /// </summary>
        bool IsEqual(List<CNetwork> networks1, List<CNetwork> networks2)
        {
            // n^2 comparison
            if (networks1 == null && networks2 == null)
            {
                return true;
            }
            if (networks1 == null || networks2 == null)
            {
                return false;
            }
            if (networks1.Count != networks2.Count)
            {
                return false;
            }
            foreach (var n1 in networks1)
            {
                // Find n1
                var n2 = networks2.Find(n => IsEqual(n, n1));
                if (n2 == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes one line such as "Networks: [A(state), B, ]", where only networks that are not
        /// Disconnected show their state.
        /// </summary>
        void LogNetworks(List<CNetwork> networks)
        {
            // Normally there's something, but maybe you never know...
            if (networks == null)
            {
                Logic.Assert(false, "networks could be empty but cannot be null");
                _log.Error("null networks");
                return;
            }

            var display = new StringBuilder("Networks: [");
            foreach (var n in networks)
            {
                var connState = n.ConnectionState != ConnectionState.Disconnected
                    ? string.Format("({0})", n.ConnectionState)
                    : "";
                display.AppendFormat("{0}{1}, ", n.NetworkName, connState);
            }
            display.Append("]");
            _log.Info(display.ToString());
        }
    }
}
