/*
 * Ethernet-specific type for the link-disconnected event, with nothing added to its base.
 */
namespace sydeTix.Ethernet.Events {
	public class EthernetLinkDisconnectedEvent : sydeTix.AdapterCommon.Events.AbstractLinkDisconnectedEvent {
		/// <summary>
		/// Only forwards its four arguments to the base.
		/// </summary>
		public EthernetLinkDisconnectedEvent(string name, sydeTix.BasicStructs.AdapterId adapterId, string adapterName, string networkName) : base (name, adapterId, adapterName, networkName)	{}
	}
}
