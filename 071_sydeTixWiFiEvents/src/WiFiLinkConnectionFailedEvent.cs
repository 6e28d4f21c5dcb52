/*
 * A further AbstractLinkEvent subtype with no state of its own; its constructor relays name,
 * adapter id, adapter name and network name to the base.
 */
using System;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;

namespace sydeTix.WiFi.Events
{
    public class WiFiLinkConnectionFailedEvent : AbstractLinkEvent
    {
        public WiFiLinkConnectionFailedEvent(String name, AdapterId adapterId, String adapterName, String networkName)
            : base(name, adapterId, adapterName, networkName)
        {
        }
    }
}
