/*
 * Two concrete adapter events named for mobile broadband radio state and SIM state, without
 * [Serializable], that only forward name, adapter id and adapter name to AbstractAdapterEvent.
 */
using sydeTix.BasicStructs;

namespace sydeTix.AdapterCommon.Events {
    public class UpdateMBRadioStateEvent: AbstractAdapterEvent {
        public UpdateMBRadioStateEvent(string name, AdapterId adapterId, string adapterName) : base(name, adapterId, adapterName){ }
    }

    public class UpdateSIMStateEvent : AbstractAdapterEvent {
        public UpdateSIMStateEvent(string name, AdapterId adapterId, string adapterName) : base(name, adapterId, adapterName) { }
    }
}
