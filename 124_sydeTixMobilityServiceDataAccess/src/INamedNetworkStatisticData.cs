namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// A INamedNetworkStatisticData
    /// </summary>
    public interface INamedNetworkStatisticData : INetworkStatisticData
    {
        /// <summary>
        /// Gets or sets the NetworkName
        /// </summary>
        string NetworkName { get; set; }

        /// <summary>
        /// Gets or sets the Media
        /// </summary>
        sydeTix.Constants.EnumMediaType Media { get; set; }
    }
}
