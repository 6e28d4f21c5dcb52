/*
 * Abstract serializable adapter status event whose constructor just hands name, adapter id and
 * adapter name to its base.
 */
using System;
using sydeTix.BasicStructs;

namespace sydeTix.AdapterCommon.Events {
    [Serializable]
    public abstract class AbstractAdapterStatusEvent : AbstractAdapterEvent {
        public AbstractAdapterStatusEvent(String name, AdapterId adapterId, String adapterName) : base(name, adapterId, adapterName) { }
    }
}
