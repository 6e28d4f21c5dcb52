using sydeTix.EventDispatchAndSink;

namespace sydeTix.EngineDefinitions
{
    /// <summary>
    /// Marks the engine events that go out to clients: the event translator task registers for
    /// this type and converts each one to its client-side counterpart.
    /// </summary>
    public interface IBaseEventArg : IMobilityEngineEvent
    {
    }
}
