namespace sydeTix.AdapterCommon
{
    using sydeTix.BasicStructs;
    using sydeTix.EventDispatchAndSink;
    using sydeTix.EngineDefinitions;

    /// Abstract class tying any adapter event to an adapter state machine event

    public abstract class AbstractAdapterStateEvent : AbstractMobilityEngineEvent
    {
    }
}
