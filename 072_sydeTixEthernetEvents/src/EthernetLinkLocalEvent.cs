/*
 * Ethernet-specific type for the link-local event, adding no state.
 */
namespace sydeTix.Ethernet.Events {
	public class EthernetLinkLocalEvent : sydeTix.AdapterCommon.Events.AbstractLinkLocalEvent {
		/// <summary>
		/// Passes all arguments straight to the base.
		/// </summary>
		public EthernetLinkLocalEvent(string name, sydeTix.BasicStructs.AdapterId adapterId, string adapterName, string networkName) : base (name, adapterId, adapterName, networkName)	{}
	}
}
