/*
 * Event arguments holding the list of event types currently registered.
 */
using System;
using System.Collections.Generic;

namespace sydeTix.EventDispatchAndSink
{
    public class EventTypesRegisteredChangedArgs : EventArgs
    {
        public IList<Type> EventTypesRegistered { get; set; }
    }
}
