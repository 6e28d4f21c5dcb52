using System;

namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// Interface IWiFiVenueHistoryData
    /// </summary>
    public interface IWiFiVenueHistoryData : IVenueHistoryData
    {
        /// <summary>
        /// Gets or sets the access point MAC.
        /// </summary>
        /// <value>The access point MAC.</value>
        string AccessPointMAC
        {
            // With Ssid, tells apart access points that share one network name.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [broadcast].
        /// </summary>
        /// <value><c>true</c> if [broadcast]; otherwise, <c>false</c>.</value>
        bool Broadcast
        {
            // Kept per history entry alongside the SSID.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the security.
        /// </summary>
        /// <value>The security.</value>
        Int64 Security
        {
            // Held as Int64 rather than an enum.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SSID.
        /// </summary>
        /// <value>The SSID.</value>
        string Ssid
        {
            get;
            set;
        }
    }
}
