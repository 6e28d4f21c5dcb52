/*
 * Tracks traffic statistics for one network adapter. It turns the adapter's raw cumulative byte
 * counters into accumulated byte totals, per-second data rates and peak rates. Refresh pulls a
 * statistics snapshot and assigns the counters through the BytesSent and BytesReceived setters,
 * where all the arithmetic happens, then calls the derived PublishEvent. The constructor itself
 * calls Refresh, so the first snapshot and event come before any derived constructor body runs.
 * Derived monitors supply persistence through Read and Store.
 */
using System;
using sydeTix.Constants;
using sydeTix.AdapterCommon;
using sydeTix;
using sydeTix.EngineDefinitions;
using sydeTix.BasicStructs;
using sydeTix.AdapterCommon.Events;
using sydeTix.WiFi;
using sydeTix.MobilityService.Events;
using sydeTix.EventDispatchAndSink;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.MobilityServiceDataAccess;

namespace sydeTix.NetworkMonitor
{
    public abstract class AbstractNetworkMonitor: INetworkMonitor
    {
        protected DateTime monitoringStarted = DateTime.Now;
        /// <summary>
        /// Starts equal to the construction time; Read in the derived monitors overwrites it from a
        /// saved record when one exists.
        /// </summary>
        protected DateTime totalsSince = DateTime.Now;

        private DateTime lastSentUpdateTime;
        private long bytesSent;
        private long sessionBytesRcvd;
        /// <summary>
        /// Raw counter value from the previous assignment; each new value is compared with it to
        /// get the bytes moved since then.
        /// </summary>
        private long sessionBytesSent;
        private bool startOfSessionTx = true;

        private DateTime lastReceivedUpdateTime;
        private long bytesReceived;
	    private bool startOfSessionRx = true;
        private int uploadDataRate;
        private int downloadDataRate;

        public AbstractNetworkMonitor(GenericAdapter adapter)
        {
            Adapter = adapter;
            // Refresh runs PublishEvent here, before a derived constructor has set its own fields,
            // so any name the derived class publishes is still unset during this first event.
            Refresh();
        }

        public GenericAdapter Adapter {
            get ;
            protected set ;
        }

        public virtual IAdapterStatistics GetStatistics() {
            return Adapter.GetStatistics();
        }
        public virtual void Refresh() {
            IAdapterStatistics stats = GetStatistics();
            ParentID = stats.ParentID;
            BytesReceived = stats.BytesReceived;
            BytesSent = stats.BytesSent;
            Speed = stats.Speed;
            PublishEvent();
        }
        #region ImplementsINetworkStatistics
        public long BytesSent
        {
            get { return bytesSent; }
            // The value is the adapter's raw cumulative counter, not a delta; the getter returns
            // the accumulated bytesSent, so reading back does not give the value assigned.
            set
            {
                DateTime now = DateTime.Now;
                if (value > 0)
                {
                    if ((now - lastSentUpdateTime).Milliseconds > 0)
                    {
                        // Bytes per second from the counter increase over the elapsed time: a
                        // previous counter of 10000, a new one of 16000 and 1500 ms elapsed give
                        // 6000 * 1000 / 1500 = 4000.
                        UploadDataRate = (int)((1000.0 * (value - sessionBytesSent)) / Convert.ToDouble((now - lastSentUpdateTime).TotalMilliseconds));
                        lastSentUpdateTime = now;
                    }
                    // Increment BytesSent and TotalBytesSent by the no. of bytes sent after the last update
                    if(!startOfSessionTx)
                    {
                        long delta = (value - sessionBytesSent);
                        // A counter that went down gives a negative delta, which is not added, but
                        // the baseline still moves to the new value below.
                        if(delta > 0)
                        {
                            bytesSent += delta;
                            TotalBytesSent += delta;
                            TotalCurrentSessionBytesSent += delta;
                        }
                    }
                    else
                    {
                        // The first positive sample only sets the baseline, so traffic the adapter
                        // counted before monitoring began never reaches the totals.
                        startOfSessionTx = false;
                    }
                }
                else
                {
                    // A zero counter only resets the timing, and the baseline becomes 0. Once the
                    // first positive sample has been seen, a later counter of 5000 adds the whole
                    // 5000 as a delta.
                    lastSentUpdateTime = now;
                }
                sessionBytesSent = value;
            }
        }

        public long BytesReceived
        {
            get { return bytesReceived; }
            // Same steps as BytesSent, applied to the received counter, DownloadDataRate and the
            // received totals.
            set
            {
                DateTime now = DateTime.Now;
                if (value > 0)
                {
                    if ((now - lastReceivedUpdateTime).Milliseconds > 0)
                    {
                        DownloadDataRate = (int)((1000.0 * (value - sessionBytesRcvd)) / Convert.ToDouble((now - lastReceivedUpdateTime).TotalMilliseconds));
                        lastReceivedUpdateTime = now;
                    }
                    // Increment BytesReceived and TotalBytesReceived by the no. of bytes received after the last update
                    if (!startOfSessionRx)
                    {
                        long delta = (value - sessionBytesRcvd);
                        if (delta > 0)
                        {
                            bytesReceived += delta;
                            TotalBytesReceived += delta;
                            TotalCurrentSessionBytesRcvd += delta;
                        }
                    }
                    else
                    {
                        startOfSessionRx = false;
                    }
                }
                else
                {
                    lastReceivedUpdateTime = now;
                }
                sessionBytesRcvd = value;
            }
        }

        public int UploadDataRate
        {
            get { return uploadDataRate; }
            protected set
            {
                // The peak rises only while the previous rate is positive. Rates of 0 then 5000
                // leave MaxUploadDataRate unchanged; a following 6000 raises it to 6000.
                if (uploadDataRate > 0 && MaxUploadDataRate < value)
                {
                    MaxUploadDataRate = value;
                }
                uploadDataRate = value;
            }
        }
        public int MaxUploadDataRate {get; protected set;}

        public int DownloadDataRate 
        {
            get { return downloadDataRate; }
            set
            { 
                if (downloadDataRate > 0 && MaxDownloadDataRate < value)
                {
                    MaxDownloadDataRate = value;
                }
                downloadDataRate = value;
            }
        }

        public int MaxDownloadDataRate {get; protected set;}
        public long Speed {get; protected set;}
        public long TotalBytesReceived {get; set;}
        public long TotalBytesSent {get; set;}
        public long TotalCurrentSessionBytesSent { get; set; }
        public long TotalCurrentSessionBytesRcvd { get; set; }
        #endregion
        public AdapterId ParentID { get; protected set; }
        protected abstract void PublishEvent();
        /// <summary>
        /// Clears the lifetime totals and the accumulated bytes. Session totals, rates, peaks and
        /// counter baselines stay as they are, so the next refresh keeps counting deltas from the
        /// last counter.
        /// </summary>
        public virtual void ResetTotals()
        {
            TotalBytesReceived = 0;
            TotalBytesSent = 0;
            bytesReceived = 0;
            bytesSent = 0;
        }
 
        public abstract void Read();
        public abstract void Store();

        /// <summary>
        /// Matches an adapter object through Adapter.Equals and an adapter id against ParentID;
        /// anything else falls back to the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is GenericAdapter)
            {
                return Adapter.Equals(obj as GenericAdapter);
            }
            else if (obj is AdapterId)
            {
                return ParentID == (AdapterId)obj;
            }
            else
            {
                return base.Equals(obj);
            }
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
