/*
 * Derives from AbstractLinkSensedEvent with no added members; the constructor passes its four
 * arguments, including network name, unchanged to the base.
 */
using System;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;

namespace sydeTix.WiFi.Events
{
    public class WiFiLinkConnectingEvent : AbstractLinkSensedEvent
    {
        public WiFiLinkConnectingEvent(String name, AdapterId adapterId, String adapterName, String networkName)
            : base(name, adapterId, adapterName, networkName)
        {
        }
    }
}
