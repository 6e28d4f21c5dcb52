/*
 * Subclasses AbstractNamedNetworkDiscoveryEvent and, unlike its sibling event types here, takes no
 * network name: only name, adapter id and adapter name reach the base.
 */
using System;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;
namespace sydeTix.WiFi.Events
{
    public class WiFiNetworkDiscoveryEvent : AbstractNamedNetworkDiscoveryEvent
    {
        public WiFiNetworkDiscoveryEvent(String name, AdapterId adapterId, String adapterName)
            : base(name, adapterId, adapterName)
        {
        }
    }
}
