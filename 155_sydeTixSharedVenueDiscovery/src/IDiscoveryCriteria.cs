/*
 * Contract for a rule that judges an adapter and connected network, returning only a status code.
 */
using sydeTix.galroLor;

namespace sydeTix.Shared.VenueDiscovery 
{
    public interface  IDiscoveryCriteria 
    {
        VENUE_DISCOVERY_RETURN_CODES EvaluateRule(INETAdapterAddressProperties adapterProperties, string connectedNetwork, bool localLookupOnly, bool disableTSLogging);
    }
}
