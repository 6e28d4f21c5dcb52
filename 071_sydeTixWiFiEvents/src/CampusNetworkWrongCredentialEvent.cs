/*
 * A distinct AbstractLinkEvent subtype with no members of its own, so its four constructor
 * arguments go unchanged to the base constructor.
 */
using System;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;

namespace sydeTix.WiFi.Events
{
    public class CampusNetworkWrongCredentialEvent : AbstractLinkEvent
    {
        public CampusNetworkWrongCredentialEvent(String name, AdapterId adapterId, String adapterName, String networkName)
            : base(name, adapterId, adapterName, networkName)
        {
        }
    }
}
