/*
 * Two-level abstract, serializable hierarchy for network discovery events:
 * AbstractNamedNetworkDiscoveryEvent extends AbstractNetworkDiscoveryEvent, which extends
 * AbstractAdapterEvent, and both constructors pass name, adapter id and adapter name straight
 * through.
 */
using System;
using sydeTix.BasicStructs;

namespace sydeTix.AdapterCommon.Events {
	
    [Serializable]
    public abstract class AbstractNetworkDiscoveryEvent : AbstractAdapterEvent {
        public AbstractNetworkDiscoveryEvent(String name, AdapterId adapterId, String adapterName) : base(name, adapterId, adapterName) { }
    }
    [Serializable]
    public abstract class AbstractNamedNetworkDiscoveryEvent : AbstractNetworkDiscoveryEvent {
        public AbstractNamedNetworkDiscoveryEvent(String name, AdapterId adapterId, String adapterName) : base(name, adapterId, adapterName) { }
    }
}
