/*
 * Event pairing a list of available networks with the adapter they were found on, both fixed at
 * construction.
 */
using sydeTix.BasicStructs;
using sydeTix.EventDispatchAndSink;
using sydeTix.NetworkStructs;

namespace sydeTix.Ethernet.Events
{
    public class EthernetNetworksAvailableEvent : AbstractMobilityEngineEvent
    {
        public readonly NetworkList EthernetNetworkList;
        public readonly AdapterId DeviceId;

        /// <summary>
        /// Stores both arguments exactly as passed, so a null list or adapter is kept without any
        /// check.
        /// </summary>
        public EthernetNetworksAvailableEvent(NetworkList networks ,AdapterId device)
        {
            EthernetNetworkList = networks;
            DeviceId = device;
        }
    }
}
