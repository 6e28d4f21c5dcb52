namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// Interface IDSLVenueHistoryData
    /// </summary>
    public interface IDSLVenueHistoryData : IVenueHistoryData
    {
        /// <summary>
        /// Gets or sets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        string ServiceName
        {
            // Name of the DSL service used for this connection.
            get;
            set;
        }
    }
}
