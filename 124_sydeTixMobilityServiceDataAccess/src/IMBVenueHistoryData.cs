namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// Interface IMBVenueHistoryData
    /// </summary>
    public interface IMBVenueHistoryData : IVenueHistoryData
    {
        /// <summary>
        /// Gets or sets the network number key.
        /// </summary>
        /// <value>The network number key.</value>
        string NetworkNumber
        {
            // Held as a string, so any leading zeros are kept.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the network.
        /// </summary>
        /// <value>The name of the network.</value>
        string NetworkName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the APN.
        /// </summary>
        /// <value>The APN.</value>
        string APN
        {
            // Access point name used on this mobile broadband connection.
            get;
            set;
        }
    }
}
