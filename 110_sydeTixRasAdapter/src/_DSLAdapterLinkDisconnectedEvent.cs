/*
 * State-machine event telling listeners that the given DSL adapter's link is now disconnected.
 */
using sydeTix.EventDispatchAndSink;
using sydeTix.BasicStructs;

namespace sydeTix.RasAdapter
{
    public class _DSLAdapterLinkDisconnectedEvent : _DSLAdapterStateEvent
    {

        public _DSLAdapterLinkDisconnectedEvent(AdapterId deviceId)
            : base(deviceId)
        {
        }
    }
}
