namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// Interface IEthernetVenueHistoryData
    /// </summary>
    public interface IEthernetVenueHistoryData : IVenueHistoryData
    {
        /// <summary>
        /// Gets or sets the NetworkName
        /// </summary>
        string NetworkName { get; set; }

        /// <summary>
        /// Gets or sets the DomainName
        /// </summary>
        string DomainName { get; set; }
    }
}
