namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// A IVenueHistoryData
    /// </summary>
    public interface IVenueHistoryData
    {
        /// <summary>
        /// Gets or sets the AuthMethodCode
        /// </summary>
        string AuthMethodCode { get; set; }

        /// <summary>
        /// Gets or sets the DiscoveredVenueID
        /// </summary>
        string DiscoveredVenueID { get; set; }

        /// <summary>
        /// Gets or sets the DiscoveredVenueMSG
        /// </summary>
        string DiscoveredVenueMSG { get; set; }

        /// <summary>
        /// Gets or sets the Favorite
        /// </summary>
        bool Favorite { get; set; }

        /// <summary>
        /// Gets or sets the MediaType
        /// </summary>
        sydeTix.Constants.EnumMediaType MediaType { get; set; }

        /// <summary>
        /// Gets or sets the NetworkID
        /// </summary>
        int NetworkID { get; set; }

        /// <summary>
        /// Gets or sets the VenueID
        /// </summary>
        int VenueID { get; set; }

        /// <summary>
        /// Gets or sets the WalledGarden
        /// </summary>
        bool WalledGarden { get; set; }
    }
}
