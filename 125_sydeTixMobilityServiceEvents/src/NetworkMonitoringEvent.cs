/*
 * Defines monitoring events that share one set of byte counters, data rates and speed fields. Each
 * subclass adds what the figures refer to: an adapter, a session on an adapter, a named network on
 * an adapter, or a venue. Every property has a public setter, so producers fill the values in
 * after construction.
 */
using sydeTix.BasicStructs;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.MobilityService.Events
{
    /// <summary>
    /// Cannot be created directly; only a subclass that names the measured target can be
    /// instantiated.
    /// </summary>
    public abstract class NetworkMonitoringEvent : AbstractMobilityEngineEvent
    {
        public long TotalBytesSent { get; set; }
        public long TotalBytesReceived { get; set; }
        public int MaxUploadDataRate { get; set; }
        public int MaxDownloadDataRate { get; set; }
        public long BytesReceived { get; set; }
        public long BytesSent { get; set; }
        public int DownloadDataRate { get; set; }
        public int UploadDataRate { get; set; }
        public long Speed { get; set; }
    }

    public class AdapterMonitoringEvent : NetworkMonitoringEvent
    {
        public AdapterId AdapterGUID { get; set; }

    }

    public class SessionUsageDataEvent : NetworkMonitoringEvent
    {
        public AdapterId AdapterGUID { get; set; }
    }

    /// <summary>
    /// Carries both a network name and the adapter identifier.
    /// </summary>
    public class NamedNetworkMonitoringEvent : NetworkMonitoringEvent
    {
        public string NetworkName { get; set; }
        public AdapterId AdapterGUID { get; set; }
    }

    public class VenueMonitoringEvent : NetworkMonitoringEvent
    {
        public string VenueID { get; set; }
        public string VenueDescription { get; set; }
    }
}
