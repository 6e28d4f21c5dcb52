/*
 * Adds running totals plus current and maximum upload and download data rates to the adapter
 * statistics contract.
 */
namespace sydeTix.EngineDefinitions
{
    public interface INetworkStatistics : IAdapterStatistics
    {
        long TotalBytesSent { get; }
        long TotalBytesReceived { get; }
        int MaxUploadDataRate { get; }
        int MaxDownloadDataRate { get; }
        int UploadDataRate { get; }
        int DownloadDataRate { get; }
    }
}
