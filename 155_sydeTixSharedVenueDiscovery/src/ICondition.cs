/*
 * Contract for a single condition test on an adapter and connected network, giving a status code
 * and an out score.
 */
using sydeTix.galroLor;

namespace sydeTix.Shared.VenueDiscovery 
{
    public interface  ICondition 
    {
        VENUE_DISCOVERY_RETURN_CODES EvaluateCondition(INETAdapterAddressProperties adapterProperties, string connectedNetwork, bool localLookupOnly,bool disableTSLogging, out int score);
    }
}
