/*
 * Contract for matching one venue against an adapter, returning a status code plus the venue's
 * message, ID and type.
 */
using sydeTix.galroLor;

namespace sydeTix.Shared.VenueDiscovery
{
    public interface  IVenue 
    {
        VENUE_DISCOVERY_RETURN_CODES EvaluateVenue(string adapterType, INETAdapterAddressProperties adapterProperties, string connectedNetwork, bool localLookupOnly, bool disableTSLogging, out string venueDisplayMsg, out string venueID, out string venueType);
    }
}
