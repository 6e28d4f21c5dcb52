/*
 * Empty abstract base, itself an AbstractMobilityEngineEvent, from which the other event classes
 * here derive.
 */
using sydeTix.EventDispatchAndSink;

namespace sydeTix.GISEvents
{
    public abstract class GisAbstractNotificationEvent : AbstractMobilityEngineEvent
    {
    }
}
