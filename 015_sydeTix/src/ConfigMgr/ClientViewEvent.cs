/*
 * Event carrying a map from integer keys to client views; its Name is the runtime type name, set
 * at construction.
 */
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.ConfigMgr
{
    public class ClientViewEvent : AbstractMobilityEngineEvent
    {
        public ClientViewEvent(Dictionary<int, EnumClientView> clientViews)
        {
            Name = GetType().Name;
            ClientViews = clientViews;
        }

        public Dictionary<int, EnumClientView> ClientViews { get; private set; }
    }
}
