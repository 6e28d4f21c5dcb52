/*
 * Ethernet-specific type for the link-sensed event; all behaviour is inherited.
 */
namespace sydeTix.Ethernet.Events {
	public class EthernetLinkSensedEvent : sydeTix.AdapterCommon.Events.AbstractLinkSensedEvent {
		/// <summary>
		/// Forwards all four arguments to the base.
		/// </summary>
		public EthernetLinkSensedEvent(string name, sydeTix.BasicStructs.AdapterId adapterId, string adapterName, string networkName) : base (name, adapterId, adapterName, networkName)	{}
	}
}
