/*
 * Subclasses AbstractAcquiringIPEvent without extra fields; the constructor forwards name, adapter
 * id, adapter name and network name directly to the base.
 */
using System;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;

namespace sydeTix.WiFi.Events
{
    public class WiFiAcquireIPEvent : AbstractAcquiringIPEvent
    {
        public WiFiAcquireIPEvent(String name, AdapterId adapterId, String adapterName, String networkName)
            : base(name, adapterId, adapterName, networkName)
        {
        }
    }
}
