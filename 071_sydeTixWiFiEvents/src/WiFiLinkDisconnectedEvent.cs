/*
 * Subclasses AbstractLinkDisconnectedEvent without additions; the constructor forwards the event
 * name, adapter id, adapter name and network name unchanged to the base.
 */
using System;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;

namespace sydeTix.WiFi.Events
{
    public class WiFiLinkDisconnectedEvent : AbstractLinkDisconnectedEvent
    {
        public WiFiLinkDisconnectedEvent(String name, AdapterId adapterId, String adapterName, String networkName)
            : base(name, adapterId, adapterName, networkName)
        {
        }
    }
}
