/*
 * An abstract event argument holding byte counters, link speed and upload and download data rates,
 * tagged with the parent AdapterId. AdapterNetworkStatisticsArg is the concrete form and adds
 * DeviceInfo. All members are plain auto-properties.
 */
using System;
using sydeTix.EventDispatchAndSink;
using sydeTix.BasicStructs;

namespace sydeTix.EngineDefinitions
{
    [Serializable]
    public abstract class NetworkStatisticsArg : AbstractTransactionEvent, INetworkStatistics, IBaseEventArg
    {
        /// <summary>
        /// Protected, so instances exist only through subclasses such as
        /// AdapterNetworkStatisticsArg.
        /// </summary>
        protected NetworkStatisticsArg()
        {

        }

        #region INetworkStatistics Members

        public AdapterId ParentID { get; set; }

        #endregion

        #region IAdapterStatistics Members

        public long BytesSent { get; set; }

        public long BytesReceived { get; set; }

        public long Speed { get; set; }

        public long TotalBytesSent { get; set; }

        public long TotalBytesReceived { get; set; }

        public int MaxUploadDataRate { get; set; }

        public int MaxDownloadDataRate { get; set; }

        public int UploadDataRate { get; set; }

        public int DownloadDataRate { get; set; }

        #endregion
    }

    [Serializable]
    public class AdapterNetworkStatisticsArg : NetworkStatisticsArg
    {
        public DeviceInfo DeviceInfo { get; set; }
    }
}
