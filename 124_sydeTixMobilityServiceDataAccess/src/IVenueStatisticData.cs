namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// A venue statistical interface.
    /// </summary>
    public interface IVenueStatisticData : INetworkStatisticData
    { 
        /// <summary>
        /// The venue identifier as a string, unlike the integer VenueID on venue history data.
        /// </summary>
        string DiscoveredVenueID { get; set; }
    }
}
