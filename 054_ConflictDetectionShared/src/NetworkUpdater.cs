/*
 * Watches the network list on a background thread and calls a notifier when the list changes or
 * when a refresh is requested. Refresh can be called from any thread: it reloads the list at once
 * under the shared lock, sets a request flag and pulses the waiting thread. The thread waits up to
 * one second per pass. After a request it always notifies; otherwise it reloads the list itself
 * and notifies only if the new list differs element by element from the old one. The notifier runs
 * outside the lock, and any exception during a pass is logged before the loop carries on.
 */
using System;
using System.Linq;
using System.Threading;
using System.Text;
using sydeTix.Logger;
using sydeTix.Constants;

namespace ConflictDetection.Shared
{
	public class NetworkUpdater 
	{
                /// <summary>
                /// This is a different type from the namespace-level delegate with the same name;
                /// AppFramework passes a method group, which converts to either.
                /// </summary>
                public delegate void OnNetworksUpdateDelegate();

                private readonly IAppLog _log;
                private readonly IOpSys _opsys;
		private readonly OnNetworksUpdateDelegate _onNetworksUpdate;
                /// <summary>
                /// Returns the array last assigned by a reload; each reload replaces the whole
                /// array rather than editing it.
                /// </summary>
                public NetworkInfo[] Networks { get { return _networks; } }

                /// <summary>
                /// Lock and wait/pulse object shared by Refresh and the thread; the request flag
                /// and reloads of _networks are handled under it.
                /// </summary>
                private object _refresh = new object();
                private bool _refreshRequested;
                private NetworkInfo[] _networks = new NetworkInfo[] { };

                public NetworkUpdater(IAppLog log, OnNetworksUpdateDelegate onNetworksUpdate, IOpSys opsys)
		{
                        _log = log;
                        _onNetworksUpdate = onNetworksUpdate;
                        _opsys = opsys;
                        var thread = ManagedThread.CreateThread("NetworkUpdater", UpdaterThread);
                        // Marked as a background thread so the endless loop does not keep the
                        // process alive once the other threads finish.
                        thread.IsBackground = true;
                        _log.Info("Starting NetworkUpdater");
                        thread.Start();
                }

                public void Refresh()
                {
                        lock (_refresh)
                        {
                                _log.Info("Refresh");
                                // The reload happens here on the caller's thread, so Networks is
                                // already current when Refresh returns; the thread only has to
                                // notify.
                                SetAvailableNetworks();
                                _refreshRequested = true;
                                // If the thread is not waiting at this moment, the flag alone
                                // makes it skip the wait on its next pass, so no request is lost.
                                Monitor.Pulse(_refresh);
                        }
                }

		private void UpdaterThread()
		{
                        for (; ; )
                        {
                                try
                                {
                                        bool refresh = false;

                                        lock (_refresh)
                                        {
                                                // Block until Refresh is called, or we timeout
                                                if (!_refreshRequested)
                                                        Monitor.Wait(_refresh, 1000);  // timeout in 1 second
                                                // Reading and clearing the flag under the lock means
                                                // that several Refresh calls made before the thread
                                                // wakes collapse into one notification.
                                                bool refreshCalled = _refreshRequested;
                                                _refreshRequested = false;

                                                if (refreshCalled)
                                                {   // Refresh was called
                                                        refresh = true; // Refreshed means always notify. It could change back to the same thing
                                                }
                                                else
                                                {   // This is a normal time to look at the network, see if it has changed
                                                        // Poll path: a network whose status went from
                                                        // Disconnected to Connected makes the comparison
                                                        // false and triggers a notification, while an
                                                        // identical list produces none.
                                                        NetworkInfo[] oldNetworks = _networks;
                                                        SetAvailableNetworks();
                                                        if (!IsEqual(oldNetworks, _networks))
                                                        {   // Networks have changed
                                                                refresh = true;
                                                        }
                                                }
                                        }

                                        if (refresh)
                                        {
                                                // Runs outside the lock so that Refresh callers are
                                                // not blocked while the log is written and the
                                                // notifier runs.
                                                LogNetworks(_networks);
                                                _onNetworksUpdate();
                                        }
                                }
                                catch (Exception e)
                                {
                                        // Catching here keeps the thread alive; a failed pass is
                                        // simply tried again on the next one.
                                        _log.Error(e);
                                }
                        }
		}

                private void SetAvailableNetworks()
                {
                        _networks = _opsys.GetNetworks();
                }

                private bool IsEqual(NetworkInfo[] networks1, NetworkInfo[] networks2)
                {
                        // SequenceEqual uses NetworkInfo.Equals, so both the order and every field
                        // must match.
                        return networks1.SequenceEqual(networks2);
                }

                private void LogNetworks(NetworkInfo[] networks)
                {
                        if (networks == null)
                        {
                                _log.Error("null networks");
                                return;
                        }

                        StringBuilder sb = new StringBuilder("Networks: [");
                        foreach (NetworkInfo network in networks)
                        {
                                // A status equal to the enum's zero value is left out, and any
                                // other status is added in parentheses, e.g. Office(<status>).
                                // Every entry is followed by ", ", including the last one before
                                // the closing bracket.
                                string status = (network.Status == 0) ? "" : string.Format("({0})", network.Status);
                                sb.AppendFormat("{0}{1}, ", network.Name, status);
                        }
                        sb.Append("]");
                        _log.Info(sb.ToString());
                }
	}
}
