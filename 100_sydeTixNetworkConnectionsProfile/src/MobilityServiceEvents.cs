/*
 * Declares two internal mobility-engine events that carry connection-quality results in settable
 * properties. ConnectionQualityEvent adds adapter, network, role, monitor type, cost order and
 * score to the measurements that TestConnectionQualityEvent carries.
 */
using System;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.NetworkConnectionsProfiler
{
    /// <summary>
    /// All members are plain auto-properties, so any a sender leaves unset keep their defaults:
    /// null for the nullable measurements, 0 for NetScore and CostPreferenceOrder.
    /// </summary>
    internal class ConnectionQualityEvent : AbstractMobilityEngineEvent
    {
        public DateTime TimeStamp { get; set; }
        public EnumConnectionQualityTestStatus TestStatus { get; set; }
        public long? DownloadDataRate { get; set; }
        public long? UploadDataRate { get; set; }
        public long? Latency { get; set; }
        public double? PacketLoss { get; set; }
        public double NetScore { get; set; }
        public MONITORROLE CurrentRole { get; set; }
        public AdapterId AdapterID { get; set; }
        public EnumMonitorType MonitorType { get; set; }
        public EnumConnectionQuality Quality { get; set; }
        public int CostPreferenceOrder { get; set; }
        public UniqueNetworkId NetworkID { get; set; }
        public bool Email { get; set; }
        public bool WebBrowsing { get; set; }
        public bool Voice { get; set; }
        public bool Video { get; set; }
        public string UploadServerURL { get; set; }
        public string DownloadServerURL { get; set; }
    }

    /// <summary>
    /// Carries the same measurement, quality and usage fields as ConnQualityTestResult, but every
    /// property here is publicly settable, so it can be filled with an object initializer.
    /// </summary>
    internal class TestConnectionQualityEvent : AbstractMobilityEngineEvent
    {
        public DateTime TimeStamp { get; set; }
        public EnumConnectionQualityTestStatus TestStatus { get; set; }
        public long? DownloadDataRate { get; set; }
        public long? UploadDataRate { get; set; }
        public long? Latency { get; set; }
        public double? PacketLoss { get; set; }
        public EnumConnectionQuality Quality { get; set; }
        public bool Email { get; set; }
        public bool WebBrowsing { get; set; }
        public bool Voice { get; set; }
        public bool Video { get; set; }
        public string UploadServerURL { get; set; }
        public string DownloadServerURL { get; set; }
    }
}
