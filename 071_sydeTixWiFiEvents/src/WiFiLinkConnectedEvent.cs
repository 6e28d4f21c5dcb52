/*
 * An AbstractLinkConnectedEvent subtype adding nothing; its constructor hands the event name,
 * adapter id, adapter name and network name to the base.
 */
using System;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;

namespace sydeTix.WiFi.Events
{
    public class WiFiLinkConnectedEvent : AbstractLinkConnectedEvent
    {
        public WiFiLinkConnectedEvent(String name, AdapterId adapterId, String adapterName, String networkName)
            : base(name, adapterId, adapterName, networkName)
        {
        }
    }
}
