/*
 * Five abstract, serializable link events derived from AbstractLinkEvent, named for the
 * disconnected, sensed, connected, acquiring-IP and link-local states. None adds a member. Each
 * constructor passes name, adapter id, adapter name and network name unchanged to the base, so
 * being abstract, they must be subclassed before use.
 */
using System;
using sydeTix.BasicStructs;

namespace sydeTix.AdapterCommon.Events {
    /// <summary>
    /// SerializableAttribute is not inherited, so a concrete subclass of any of these needs its own
    /// [Serializable] to be serialized.
    /// </summary>
    [Serializable]
    public abstract class AbstractLinkDisconnectedEvent : AbstractLinkEvent {
        public AbstractLinkDisconnectedEvent(String name, AdapterId adapterId, String adapterName, String networkName) : base(name, adapterId, adapterName, networkName) { }
    }
	
    [Serializable]
    public abstract class AbstractLinkSensedEvent : AbstractLinkEvent {
        public AbstractLinkSensedEvent(String name, AdapterId adapterId, String adapterName, String networkName) : base(name, adapterId, adapterName, networkName) { }
    }
	
    [Serializable]
    public abstract class AbstractLinkConnectedEvent : AbstractLinkEvent {
        public AbstractLinkConnectedEvent(String name, AdapterId adapterId, String adapterName, String networkName) : base(name, adapterId, adapterName, networkName) { }
    }
	
    [Serializable]
    public abstract class AbstractAcquiringIPEvent : AbstractLinkEvent {
        public AbstractAcquiringIPEvent(String name, AdapterId adapterId, String adapterName, String networkName) : base(name, adapterId, adapterName, networkName) { }
    }

    [Serializable]
    public abstract class AbstractLinkLocalEvent : AbstractLinkEvent {
        public AbstractLinkLocalEvent(String name, AdapterId adapterId, String adapterName, String networkName) : base(name, adapterId, adapterName, networkName) { }
    }
}
