/*
 * Carries a snapshot of engine network state as a transaction event: the active networks, the
 * available open mobile networks and a timestamp, all set once in the constructor and read-only
 * from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.BasicStructs;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.MobilityService.Events
{
    public class Engine_StateEvent : AbstractTransactionEvent, ITransactionEvent
    {
        public Engine_StateEvent(ActiveNetworks activeNetworks, IEnumerable<OpenMobileNetwork> availableNetworks, DateTime timeStamp)
        {
            ActiveNetworks = activeNetworks;
            // A null sequence becomes an empty list, so AvailableNetworks is never null; ToList
            // also copies the items, so later changes to the caller's sequence do not show up in
            // the event.
            AvailableNetworks = (availableNetworks ?? Enumerable.Empty<OpenMobileNetwork>()).ToList();
            TimeStamp = timeStamp;
        }

        public ActiveNetworks ActiveNetworks { get; private set; }
        public List<OpenMobileNetwork> AvailableNetworks { get; private set; }
        public DateTime TimeStamp { get; private set; }
    }
}
