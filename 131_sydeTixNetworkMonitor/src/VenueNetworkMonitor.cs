/*
 * Tracks traffic statistics for one venue's adapter, saving and loading them through
 * NetworkStatisticsStore by venue ID and announcing them as events. Read restores cumulative
 * totals, peak rates and totalsSince. Store writes those values plus the current rates, speed and
 * byte counts. PublishEvent sends the same figures to the engine dispatcher.
 */
using System;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.EngineDefinitions;
using sydeTix.MobilityService.Events;
using sydeTix.AdapterCommon;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.NetworkMonitor
{
    public class VenueNetworkMonitor : AbstractNetworkMonitor
    {
        /// <summary>
        /// Key for both store lookups and saves, and stamped on every published event; assigned
        /// only in the constructor.
        /// </summary>
        private string venueId;
        /// <summary>
        /// Used only in published events; it is never read from or written to the store.
        /// </summary>
        private string venueDescription;

        public string VenueID
        {
            get { return this.venueId; }
        }

        public string VenueDescription
        {
            get { return this.venueDescription; }
        }

        public VenueNetworkMonitor(GenericAdapter adapter, String venueId, String venueDescription)
            : base(adapter)
        {
            this.venueId = venueId;
            this.venueDescription = venueDescription;
        }

        public override void Read()
        {
            using (NetworkStatisticsStore networkStatsStore = new NetworkStatisticsStore())
            {
                // When the lookup yields null, the check below leaves the monitor's existing
                // totals and peaks untouched.
                IVenueStatisticData statisticData = networkStatsStore.GetVenueStatistics(this.venueId);

                if (null != statisticData)
                {
                    this.TotalBytesReceived = statisticData.TotalBytesReceived;
                    this.TotalBytesSent = statisticData.TotalBytesSent;
                    this.MaxDownloadDataRate = statisticData.MaxDownloadDataRate;
                    this.MaxUploadDataRate = statisticData.MaxUploadDataRate;
                    // Only cumulative and peak values are restored; rates, Speed, BytesReceived
                    // and BytesSent keep whatever the base class holds.
                    this.totalsSince = statisticData.TotalsSince;
                }
            }

        }

        public override void Store()
        {
            using (NetworkStatisticsStore networkStatsStore = new NetworkStatisticsStore())
            {
                // A fresh record is built on each call, filled entirely from the monitor's current
                // values rather than from anything Read fetched.
                IVenueStatisticData statisticData = new VenueStatisticData();

                statisticData.DiscoveredVenueID = venueId;
                statisticData.TotalBytesReceived = this.TotalBytesReceived;
                statisticData.TotalBytesSent = this.TotalBytesSent;
                statisticData.MaxDownloadDataRate = this.MaxDownloadDataRate;
                statisticData.MaxUploadDataRate = this.MaxUploadDataRate;
                statisticData.MonitoringStarted = this.monitoringStarted;
                statisticData.TotalsSince = this.totalsSince;
                statisticData.UploadDataRate = this.UploadDataRate;
                statisticData.DownloadDataRate = this.DownloadDataRate;
                statisticData.Speed = this.Speed;
                statisticData.BytesReceived = this.BytesReceived;
                statisticData.BytesSent = this.BytesSent;

                networkStatsStore.SaveVenueStatistics(statisticData);
            }

        }

        protected override void PublishEvent()
        {
            //
            // Create a new venue monitoring event
            //
            VenueMonitoringEvent vde = new VenueMonitoringEvent();

            // The event carries the figures Store saves, minus MonitoringStarted and TotalsSince,
            // plus the venue description.
            vde.Name = "StatisticsChanged";
            vde.VenueID = this.venueId;
            vde.VenueDescription = this.venueDescription;
            vde.MaxDownloadDataRate = this.MaxDownloadDataRate;
            vde.MaxUploadDataRate = this.MaxUploadDataRate;
            vde.Speed = this.Speed;
            vde.TotalBytesReceived = this.TotalBytesReceived;
            vde.TotalBytesSent = this.TotalBytesSent;
            vde.UploadDataRate = this.UploadDataRate;
            vde.BytesReceived = this.BytesReceived;
            vde.BytesSent = this.BytesSent;
            vde.DownloadDataRate = this.DownloadDataRate;

            MobilityEngineEventDispatcher.DispatchEvent(vde);
        }
    }
}
