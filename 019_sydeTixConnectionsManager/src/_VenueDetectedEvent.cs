/*
 * Event carrying a VenueInfo result, which the venue detection task posts when its run ends.
 */
using sydeTix.EventDispatchAndSink;
using sydeTix.AdapterCommon;

namespace sydeTix.ConnectionsManager
{
    public class _VenueDetectedEvent : AbstractMobilityEngineEvent
    {
        public readonly VenueInfo VenueInfo;
        public _VenueDetectedEvent(VenueInfo info)
        {
            VenueInfo = info;
        }
    }  
}
