/*
 * Ethernet-specific type for the acquiring-IP event, declaring nothing beyond its base.
 */
namespace sydeTix.Ethernet.Events {
	public class EthernetAcquiringIPEvent : sydeTix.AdapterCommon.Events.AbstractAcquiringIPEvent {
		/// <summary>
		/// Forwards every argument unchanged.
		/// </summary>
		public EthernetAcquiringIPEvent(string name, sydeTix.BasicStructs.AdapterId adapterId, string adapterName, string networkName) : base (name, adapterId, adapterName, networkName)	{}
	}
}
