/*
 * Provides two concrete monitors on the abstract statistics base. One follows an adapter and keys
 * its saved totals by the adapter id; the other follows a named network on an adapter and keys
 * them by network name plus media type. Each Read opens a statistics store, copies any saved
 * totals into the monitor and disposes the store, and each Store writes a full snapshot back.
 * PublishEvent runs at the end of every base Refresh and dispatches a StatisticsChanged event of
 * the monitor's own type; the adapter monitor then also dispatches a session usage event.
 */
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.MobilityService.Events;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.NetworkMonitor
{
    public class AdapterNetworkMonitor : AbstractNetworkMonitor
    {
        public string FriendlyName { get; private set; }
        /// <summary>
        /// Alias for ParentID, which the base Refresh copies from every statistics snapshot.
        /// </summary>
        public AdapterId AdapterID { get { return ParentID; } }

        public AdapterNetworkMonitor(GenericAdapter adapter, string friendlyName)
            : base(adapter) 
        {
            FriendlyName = friendlyName;
        }

        #region Implements NetworkMonitor
        public override void Read()
        {
            using (NetworkStatisticsStore store = new NetworkStatisticsStore())
            {
                // The lookup uses ParentID, so it depends on the base constructor's Refresh having
                // already filled it.
                IAdapterStatisticData data = store.GetAdapterStatistics(ParentID);
                // With no saved record, the totals stay at zero and totalsSince keeps the
                // construction time. Peak rates are not restored here, unlike in the named
                // monitor's Read.
                if(data != null)
                {
                    TotalBytesReceived = data.TotalBytesReceived;
                    TotalBytesSent = data.TotalBytesSent;
                    totalsSince = data.TotalsSince;
                }
            }
        }
        public override void Store()
        {
            using (NetworkStatisticsStore store = new NetworkStatisticsStore())
            {
                // A new record is built on each call and filled with the whole snapshot, including
                // current rates that Read never loads back.
                IAdapterStatisticData data = new AdapterStatisticData();
                data.AdapterGUID = ParentID;
                data.FriendlyName = FriendlyName;
                data.TotalBytesReceived = TotalBytesReceived;
                data.TotalBytesSent = TotalBytesSent;
                data.MaxDownloadDataRate = MaxDownloadDataRate;
                data.MaxUploadDataRate = MaxUploadDataRate;
                data.MonitoringStarted = monitoringStarted;
                data.TotalsSince = totalsSince;
                data.UploadDataRate = UploadDataRate;
                data.DownloadDataRate = DownloadDataRate;
                data.Speed = Speed;
                // These are the accumulated deltas from the base setters, not the adapter's raw
                // counters.
                data.BytesReceived = BytesReceived;
                data.BytesSent = BytesSent;
                store.SaveAdapterStatistics(data);
            }
        }
        #endregion

        /// <summary>
        /// Called at the end of every base Refresh, so both events go out on each refresh whether
        /// or not any value changed.
        /// </summary>
        protected override void PublishEvent()
        {
            AdapterMonitoringEvent evt = new AdapterMonitoringEvent();
            evt.Name = "StatisticsChanged";
            evt.MaxDownloadDataRate = MaxDownloadDataRate;
            evt.MaxUploadDataRate = MaxUploadDataRate;
            evt.Speed = Speed;
            evt.TotalBytesReceived = TotalBytesReceived;
            evt.TotalBytesSent = TotalBytesSent;
            evt.UploadDataRate = UploadDataRate;
            evt.AdapterGUID = ParentID;
            evt.BytesReceived = BytesReceived;
            evt.BytesSent = BytesSent;
            evt.DownloadDataRate = DownloadDataRate;
            MobilityEngineEventDispatcher.DispatchEvent(evt);
            PublishSessionUsageEvent();
        }
        
        private void PublishSessionUsageEvent()
        {
            SessionUsageDataEvent evt = new SessionUsageDataEvent();
            evt.Name = "StatisticsChanged";
            evt.MaxDownloadDataRate = MaxDownloadDataRate;
            evt.MaxUploadDataRate = MaxUploadDataRate;
            evt.Speed = Speed;
            evt.TotalBytesReceived = TotalBytesReceived;
            evt.TotalBytesSent = TotalBytesSent;
            evt.UploadDataRate = UploadDataRate;
            evt.AdapterGUID = ParentID;
            // The session usage event reuses the byte fields for the current-session totals, which
            // ResetTotals does not clear.
            evt.BytesReceived = TotalCurrentSessionBytesRcvd;
            evt.BytesSent = TotalCurrentSessionBytesSent;
            evt.DownloadDataRate = DownloadDataRate;
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }
    }

    public class NamedNetworkMonitor : AbstractNetworkMonitor
    {
        public string NetworkName { get; private set; }
        
        public NamedNetworkMonitor(GenericAdapter adapter, string networkName)
            : base(adapter)
        {
            // The base constructor has already run Refresh and published once, so that first event
            // carried a null NetworkName.
            NetworkName = networkName;
        }

        public override void Read()
        {
            using (var store = new NetworkStatisticsStore())
            {
                // Keyed by name and the adapter's media type, so one network name on two media
                // types gives two separate records.
                var data = store.GetNamedNetworkStatistics(NetworkName, Adapter.DeviceInfo.Media);
                if (data != null)
                {
                    TotalBytesReceived = data.TotalBytesReceived;
                    TotalBytesSent = data.TotalBytesSent;
                    // Saved peaks are restored here, so the peak rule in the base rate setters
                    // continues from the stored maxima.
                    MaxDownloadDataRate = data.MaxDownloadDataRate;
                    MaxUploadDataRate = data.MaxUploadDataRate;
                    totalsSince = data.TotalsSince;
                }
            }
        }

        public override void Store()
        {
            using (var store = new NetworkStatisticsStore())
            {
                // The saved record holds the name and the media type that Read looks it up by.
                INamedNetworkStatisticData data = new NamedNetworkStatisticData();
                data.NetworkName = NetworkName;
                data.Media = Adapter.DeviceInfo.Media;
                data.TotalBytesReceived = TotalBytesReceived;
                data.TotalBytesSent = TotalBytesSent;
                data.MaxDownloadDataRate = MaxDownloadDataRate;
                data.MaxUploadDataRate = MaxUploadDataRate;
                data.MonitoringStarted = monitoringStarted;
                data.TotalsSince = totalsSince;
                data.UploadDataRate = UploadDataRate;
                data.DownloadDataRate = DownloadDataRate;
                data.Speed = Speed;
                data.BytesReceived = BytesReceived;
                data.BytesSent = BytesSent;
                store.SaveNamedNetworkStatistics(data);
            }
        }

        /// <summary>
        /// Carries NetworkName instead of an adapter id, and no session usage event follows for
        /// named networks.
        /// </summary>
        protected override void PublishEvent()
        {
            NamedNetworkMonitoringEvent evt = new NamedNetworkMonitoringEvent();
            evt.Name = "StatisticsChanged";
            evt.MaxDownloadDataRate = MaxDownloadDataRate;
            evt.MaxUploadDataRate = MaxUploadDataRate;
            evt.Speed = Speed;
            evt.TotalBytesReceived = TotalBytesReceived;
            evt.TotalBytesSent = TotalBytesSent;
            evt.UploadDataRate = UploadDataRate;
            evt.NetworkName = NetworkName;
            evt.BytesReceived = BytesReceived;
            evt.BytesSent = BytesSent;
            evt.DownloadDataRate = DownloadDataRate;
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }
    }
}
