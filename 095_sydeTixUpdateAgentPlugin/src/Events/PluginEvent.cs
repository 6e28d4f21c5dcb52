/*
 * Declares an event hierarchy: an abstract plugin base over the mobility engine event, and
 * connection established and dropped events beneath an abstract connection-engine base.
 */
using sydeTix.EventDispatchAndSink;

namespace sydeTix.UpdateAgent.Plugin.Events
{
    #region BASE CLASS

    public abstract class PluginEvent : AbstractMobilityEngineEvent
    { }

    #endregion

    #region CONN ENGINE EVENTS

    public abstract class ConnectionEngineEvent : PluginEvent
    {
        protected ConnectionEngineEvent()
        { }
    }

    public class ConnectionEstablishedEvent : ConnectionEngineEvent
    { }

    public class ConnectionDroppedEvent : ConnectionEngineEvent
    { }

    #endregion
}
