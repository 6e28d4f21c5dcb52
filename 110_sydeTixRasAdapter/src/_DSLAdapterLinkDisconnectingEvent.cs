/*
 * State-machine event telling listeners that the given DSL adapter's link has begun disconnecting.
 */
using sydeTix.EventDispatchAndSink;
using sydeTix.BasicStructs;

namespace sydeTix.RasAdapter
{
    public class _DSLAdapterLinkDisconnectingEvent : _DSLAdapterStateEvent
    {

        public _DSLAdapterLinkDisconnectingEvent(AdapterId deviceId)
            : base(deviceId)
        {
        }
    }
}
