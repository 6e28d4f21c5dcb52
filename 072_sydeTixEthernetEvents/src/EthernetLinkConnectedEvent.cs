/*
 * Ethernet-specific type for the link-connected event; it adds no state or behaviour.
 */
namespace sydeTix.Ethernet.Events {
	public class EthernetLinkConnectedEvent : sydeTix.AdapterCommon.Events.AbstractLinkConnectedEvent {
		/// <summary>
		/// Arguments reach the base unchanged, in the same order.
		/// </summary>
		public EthernetLinkConnectedEvent(string name, sydeTix.BasicStructs.AdapterId adapterId, string adapterName, string networkName) : base (name, adapterId, adapterName, networkName)	{}
	}
}
