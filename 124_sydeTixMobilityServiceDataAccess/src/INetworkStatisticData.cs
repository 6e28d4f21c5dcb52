using System;

namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// A network statistical data interface.
    /// </summary>
    public interface INetworkStatisticData
    {
        /// <summary>
        /// Sets the number of bytes received.
        /// </summary>
        /// <value>The bytes received.</value>
        long BytesReceived
        {
            // Write-only, so callers can push a per-sample reading without being able to read it
            // back through this interface; the running figure is read from TotalBytesReceived.
            set;
        }

        /// <summary>
        /// Sets the number of bytes sent.
        /// </summary>
        /// <value>The bytes sent.</value>
        long BytesSent
        {
            // Write-only like BytesReceived; the readable running figure for sent traffic is
            // TotalBytesSent.
            set;
        }

        /// <summary>
        /// Sets the data rate.
        /// </summary>
        /// <value>The data rate.</value>
        int DownloadDataRate
        {
            // Write-only; only the peak, MaxDownloadDataRate, can be read back here.
            set;
        }

        /// <summary>
        /// Sets the upload data rate.
        /// </summary>
        int UploadDataRate
        {
            set;
        }

        /// <summary>
        /// Sets the speed.
        /// </summary>
        long Speed
        {
            set;
        }

        /// <summary>
        /// The readable peak paired with the write-only UploadDataRate.
        /// </summary>
        int MaxUploadDataRate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the maximum download data rate.
        /// </summary>
        int MaxDownloadDataRate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the total bytes sent.
        /// </summary>
        long TotalBytesSent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the bytes recieved.
        /// </summary>
        long TotalBytesReceived
        {
            // Counts from TotalsSince, which may differ from MonitoringStarted.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the totals since.
        /// </summary>
        DateTime TotalsSince
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the monitoring started.
        /// </summary>
        DateTime MonitoringStarted
        {
            get;
            set;
        }
    }
}
