using System;
using sydeTix.BasicStructs;
using sydeTix.Constants;

namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// Saves statistic snapshots per adapter, named network and venue, and reads back the latest
    /// one saved for each.
    /// </summary>
    public interface INetworkStatisticsStore : IDisposable
    {
        IAdapterStatisticData GetAdapterStatistics(AdapterId adapterGUID);

        void SaveAdapterStatistics(IAdapterStatisticData adapterStatistics);

        INamedNetworkStatisticData GetNamedNetworkStatistics(string networkName, EnumMediaType media);

        void SaveNamedNetworkStatistics(INamedNetworkStatisticData networkStatistics);

        IVenueStatisticData GetVenueStatistics(string discoveredVenueID);

        void SaveVenueStatistics(IVenueStatisticData venueStatistics);
    }
}
