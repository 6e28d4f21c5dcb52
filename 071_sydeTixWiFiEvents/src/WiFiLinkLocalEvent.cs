/*
 * An AbstractLinkLocalEvent subtype with no extra members; its constructor sends name, adapter id,
 * adapter name and network name straight to the base.
 */
using System;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;

namespace sydeTix.WiFi.Events
{
    public class WiFiLinkLocalEvent : AbstractLinkLocalEvent
    {
        public WiFiLinkLocalEvent(String name, AdapterId adapterId, String adapterName, String networkName)
            : base(name, adapterId, adapterName, networkName)
        {
        }
    }
}
