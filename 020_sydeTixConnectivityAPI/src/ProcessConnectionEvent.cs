/*
 * Converts an engine state event into a connectivity event holding its active and available
 * networks, timestamp and ID, then passes that event to the mobility engine dispatcher.
 */
using System;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;

namespace sydeTix.ConnectivityAPI
{
    public class ProcessConnectionEvent
    {
        private readonly IAppLog _log = new AppLog();

        /// <summary>
        /// Primary connectivity event dispatcher
        /// </summary>
        public void DoProcessConnectionEvent(Engine_StateEvent evt)
        {
            // The log call and the constructor below both dereference evt, so the event must not
            // be null.
            Logic.Assert(evt != null);

            _log.Verbose("Processing EngineToClientGenericEvent -> {0} Networks : {1}", evt.ShortCaption,
                evt.AvailableNetworks.Count);
            var newEVT = new ConnectivityEventArg(evt.ActiveNetworks, evt.AvailableNetworks, evt.TimeStamp, evt.ID);
            MobilityEngineEventDispatcher.DispatchEvent(newEVT);
        }
    }
}
