using System;
using System.Net.NetworkInformation;
using sydeTix.BasicStructs;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Link changes of a network adapter. NETAdapterLinkChanged is a change whose direction is
    /// not known.
    /// </summary>
    public enum EnumNETAdapterLinkChangeType
    {
        NETAdapterLinkChanged,
        LinkConnected,
        LinkDisconnected
    }

    public delegate void NETAdapterLinkChangeDelegate(EnumNETAdapterLinkChangeType changeType);

    /// <summary>
    /// Watches one adapter's link: whenever the system reports an address or availability change
    /// the adapter's link is read again, and the callback hears of it when it went up or down.
    /// The link found at construction is the starting point and is not reported.
    /// </summary>
    public class NETAdapterLinkNotifier : IDisposable
    {
        private static readonly IAppLog _log = new AppLog("LinkNotifier: ", true);

        private readonly object _lock = new object();
        private readonly NETAdapterLinkChangeDelegate _callback;
        private readonly AdapterId _adapterId;
        private bool _linkedUp;
        private bool _disposed;

        public NETAdapterLinkNotifier(NETAdapterLinkChangeDelegate callback, AdapterId adapterId)
        {
            _callback = callback;
            _adapterId = adapterId;
            _linkedUp = IsLinkedUp();

            NetworkChange.NetworkAddressChanged += OnNetworkChange;
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChange;
            _log.Info("Watching link of {0}, linked up: {1}", _adapterId, _linkedUp);
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
            }
            NetworkChange.NetworkAddressChanged -= OnNetworkChange;
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChange;
        }

        private void OnNetworkAvailabilityChange(object sender, NetworkAvailabilityEventArgs e)
        {
            CheckLink();
        }

        private void OnNetworkChange(object sender, EventArgs e)
        {
            CheckLink();
        }

        private void CheckLink()
        {
            EnumNETAdapterLinkChangeType change;
            lock (_lock)
            {
                bool linkedUp = IsLinkedUp();
                if (_disposed || linkedUp == _linkedUp)
                {
                    return;
                }
                _linkedUp = linkedUp;
                change = linkedUp ? EnumNETAdapterLinkChangeType.LinkConnected : EnumNETAdapterLinkChangeType.LinkDisconnected;
            }
            _log.Info("Link of {0}: {1}", _adapterId, change);
            try
            {
                _callback(change);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Link change handler failed for {0}", _adapterId);
            }
        }

        private bool IsLinkedUp()
        {
            NetworkInterface ni = new FindNetworkInterface(_adapterId).NI;
            return (null != ni) && (OperationalStatus.Up == ni.OperationalStatus);
        }
    }
}
