namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// The statistics store (NetworkStatisticsStore); its callers use the class itself.
    /// </summary>
    public interface INetworkStatisticsStore
    {
    }
}
