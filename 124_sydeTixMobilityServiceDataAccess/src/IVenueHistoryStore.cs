using System;
using System.Collections.Generic;
using sydeTix.EngineDefinitions;

namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// Interface IVenueHistoryStore
    /// </summary>
    public interface IVenueHistoryStore : IDisposable
    {
        /// <summary>
        /// Adds the history for Non Intelligent networktype.
        /// </summary>
        /// <param name="network">The network.</param>
        /// <param name="resultCode">The result code.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        bool AddConnectionHistory(OpenMobileNetwork network,  int resultCode, int connectionStatusCode, int rtnStatus, int credStatus);

        /// <summary>
        /// Adds the connectivity history using starttime.
        /// </summary>
        /// <param name="network">The network.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="resultCode">The result code.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        bool AddConnectionHistory(OpenMobileNetwork network, string startTime, int resultCode, int connectionStatusCode, int rtnStatus, int credStatus);

        /// <summary>
        /// Gets the sucessful connection count for the venue.
        /// </summary>
        /// <param name="venueID">The venue ID.</param>
        /// <returns>The number of sucessful connections.</returns>
        int GetSucessfulConnectionCount(int venueID);

        /// <summary>
        /// Gets the failed connection count for the venue.
        /// </summary>
        /// <param name="venueID">The venue ID.</param>
        /// <returns>The number of failed connections.</returns>
        int GetFailedConnectionCount(int venueID);

        /// <summary>
        /// Get a list of favourite networks
        /// </summary>
        List<string> GetFavouriteNetworkList();

        
        /// <summary>
        /// Gets the venue data for network using venue ID.
        /// </summary>
        /// <param name="network">The network.</param>
        /// <param name="vData">The v data.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        bool GetVenueDataForNetwork(OpenMobileNetwork network, out IVenueHistoryData vData);

        /// <summary>
        /// Gets the venue ID for network.
        /// </summary>
        /// <param name="network">The network.</param>
        /// <param name="venueID">The venue ID.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        bool GetVenueIDForNetwork(OpenMobileNetwork network, out int venueID);
    }
}
