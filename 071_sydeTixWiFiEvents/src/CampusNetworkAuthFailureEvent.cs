/*
 * Adds no state or behaviour to AbstractLinkEvent; its only constructor passes name, adapter id,
 * adapter name and network name straight to the base.
 */
using System;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;

namespace sydeTix.WiFi.Events
{
    public class CampusNetworkAuthFailureEvent : AbstractLinkEvent
    {
        public CampusNetworkAuthFailureEvent(String name, AdapterId adapterId, String adapterName, String networkName)
            : base(name, adapterId, adapterName, networkName)
        {
        }
    }
}
