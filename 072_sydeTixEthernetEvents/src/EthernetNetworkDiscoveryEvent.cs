/*
 * Ethernet-specific type for the network-discovery event, adding no members.
 */
namespace sydeTix.Ethernet.Events {
	public class EthernetNetworkDiscoveryEvent : sydeTix.AdapterCommon.Events.AbstractNetworkDiscoveryEvent {
		/// <summary>
		/// Unlike the other Ethernet events here, it takes no network name and forwards three
		/// arguments.
		/// </summary>
		public EthernetNetworkDiscoveryEvent(string name, sydeTix.BasicStructs.AdapterId adapterId, string adapterName) : base (name, adapterId, adapterName)	{}
	}
}
