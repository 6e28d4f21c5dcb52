/*
 * Answers questions about a list of CNetwork entries: whether any entry passes a set of optional
 * filters, and whether any is connected to an office venue. IsConnectionStateEq maps the
 * configured connection state onto each network's own state for the filter.
 */
using System.Collections.Generic;
using System.Linq;
using sydeTix.ClientDefinitions;
using ModuleConfig;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.Logger;
using ConnectionState = ModuleConfig.ConnectionState;

namespace sydeTix.NetworkSupport
{
    public class NetworkSupport
    {
        private readonly IAppLog _log;

        public NetworkSupport(IAppLog log)
        {
            _log = log;
        }

        public bool IsConnectionStateEq(CNetwork network, ConnectionState state)
        {
            var res = false;
            switch (state)
            {
                case ConnectionState.Disconnected: res = network.ConnectionState == BasicStructs.ConnectionState.Disconnected; break; 
                // Warm matches any state other than Disconnected, so a Connected network is also
                // Warm.
                case ConnectionState.Warm:         res = network.ConnectionState != BasicStructs.ConnectionState.Disconnected; break; 
                case ConnectionState.Connected:    res = network.ConnectionState == BasicStructs.ConnectionState.Connected; break;
                // An unhandled value trips the assertion and otherwise yields false.
                default: Logic.Assert(false, "Unhandled ConnectionsState: {0}", state); break;
            }
            return res;
        }

        public bool IsNetworkPresent(IEnumerable<CNetwork> networks, 
                                     string networkName, 
                                     EnumMediaType? media, 
                                     ConnectionState? connectionState, 
                                     bool? is8021x, 
                                     bool? isNonBroadcast)
        {
            // Each null or unset filter is skipped; with every filter unset, the result is simply
            // whether the list has any entry.
            if (networks == null) return false;

            // Filters are chained lazily, and Any stops at the first network that passes all of
            // them. For example, name "Corp" with state Warm is true if any network named "Corp"
            // is not Disconnected.
            if (!string.IsNullOrEmpty(networkName)) networks = networks.Where(net => net.NetworkName == networkName);
            if (media.HasValue) networks = networks.Where(net => net.MediaType == media.GetValueOrDefault() && media.HasValue);
            if (connectionState.HasValue) networks = networks.Where(net => IsConnectionStateEq(net, connectionState.Value));
            if (is8021x.HasValue) networks = networks.Where(net => net.Is8021x == is8021x.Value);
            if (isNonBroadcast.HasValue) networks = networks.Where(net => net.IsNonBroadcast == isNonBroadcast.Value);
            return networks.Any();
        }

        public bool IsConnectedToCorporateNetwork(IEnumerable<CNetwork> networks, string cndName)
        {
            foreach (var net in networks)
            {
                // The venue type must equal "Office" exactly, and an empty or null cndName accepts
                // any venue id.
                if (net.ConnectionState == BasicStructs.ConnectionState.Connected &&
                    net.VenueType == "Office" &&
                    (string.IsNullOrEmpty(cndName) || (net.VenueId == cndName)))
                    return true;
            }
            return false;
        }
    }
}
