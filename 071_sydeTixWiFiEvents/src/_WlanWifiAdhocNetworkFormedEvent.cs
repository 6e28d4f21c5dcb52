/*
 * Another AbstractLinkEvent subtype with no members of its own; its constructor passes name,
 * adapter id, adapter name and network name to the base unchanged.
 */
using System;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;

namespace sydeTix.WiFi.Events
{
    public class _WlanWifiAdhocNetworkFormedEvent : AbstractLinkEvent
    {
        public _WlanWifiAdhocNetworkFormedEvent(String name, AdapterId adapterId, String adapterName, String networkName)
            : base(name, adapterId, adapterName, networkName)
        {
        }
    }
}
