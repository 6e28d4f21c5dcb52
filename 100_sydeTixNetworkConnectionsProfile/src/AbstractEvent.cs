/*
 * Defines the event types the connection profiler raises through the mobility-engine event system.
 * It has an abstract base for profiler events and a result event that carries one
 * connection-quality test's measurements, quality rating and per-use flags.
 */
using System;
using sydeTix.BasicStructs;
using sydeTix.Constants;

namespace sydeTix.NetworkConnectionsProfiler
{
    #region ConnectionProfiler Event code - SOH

    /// <summary>
    /// Common base for profiler events; neither constructor stores anything, so derived types hold
    /// all their own data.
    /// </summary>
    public abstract class ConnectionProfilerEvent : EventDispatchAndSink.AbstractMobilityEngineEvent
    {
        protected ConnectionProfilerEvent()
            : base()
        {
        }

        protected ConnectionProfilerEvent(int id)
            : base()
        {
        }
    }
    #endregion

    #region ConnectionProfiler Events

    public class ConnQualityTestResult : ConnectionProfilerEvent
    {
        /// <summary>
        /// Copies each argument into a property; the rates, latency and packet loss are nullable,
        /// so a measurement that was not taken can be passed as null.
        /// </summary>
        public ConnQualityTestResult(int id, DateTime timeStamp, EnumConnectionQualityTestStatus testStatus, long? downloadRate, long? uploadRate, long? latency, double? packetLoss, EnumConnectionQuality cq, bool email, bool webBrowsing, bool voice, bool video, String uploadUrl, String downloadUrl)
            : base(id)
        {
            this.TimeStamp = timeStamp;
            this.TestStatus = testStatus;
            this.DownloadDataRate = downloadRate;
            UploadDataRate = uploadRate;
            this.Latency = latency;
            this.PacketLoss = packetLoss;
            this.ConnectionQuality = cq;
            this.Email = email;
            this.WebBrowsing = webBrowsing;
            this.Voice = voice;
            this.Video = video;
            UploadServerURL = uploadUrl;
            DownloadServerURL = downloadUrl;
        }
        
        public DateTime TimeStamp { get; private set; }
        public EnumConnectionQualityTestStatus TestStatus { get; private set; }
        /// <summary>
        /// These four measurements have public setters, so unlike the other properties they can be
        /// changed after construction.
        /// </summary>
        public long? DownloadDataRate { get; set; }
        public long? UploadDataRate { get; set; }
        public long? Latency { get; set; }
        public double? PacketLoss { get; set; }
        public EnumConnectionQuality ConnectionQuality { get; private set; }
        public bool Email { get; private set; }
        public bool WebBrowsing { get; private set; }
        public bool Voice { get; private set; }
        public bool Video { get; private set; }
        public string UploadServerURL { get; private set; }
        public string DownloadServerURL { get; private set; }
    }
    #endregion

}
