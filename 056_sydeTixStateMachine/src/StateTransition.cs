using System;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.StateMachine
{
    /// <summary>
    /// Non-generic view so transitions for different event types share one list.
    /// </summary>
    public interface IStateTransition
    {
        Type EventType { get; set; }
        Enum ToState { get; set; }

        Delegate Delegate { get; }
    }

    //---------------------------------------------------------------------

    // OBSERVE:     All event objects used by the class must have the same base, which
    //              may not necessarily be the class IMobilityEngineEvent.
    //              For example, all the events may derive from interface
    //              IDSLAdapterScanRequest which in fact derives from IMobilityEngineEvent.

    public class StateTransition<EvtType> : IStateTransition
        where EvtType : IMobilityEngineEvent
    {
        //-------------------------------------------------------------------

        public StateTransition(Enum toState, TransitionDelegate<EvtType> del)
        {
            // The generic argument, not the runtime event type, is stored; matching accepts any
            // event assignable to it.
            EventType = typeof(EvtType);
            TransitionDelegate = del;
            ToState = toState;
        }

        //-------------------------------------------------------------------

        public Type EventType { get; set; }
        public TransitionDelegate<EvtType> TransitionDelegate { get; set; }

        /// <summary>
        /// Exposed untyped for DynamicInvoke and for its method name in logs.
        /// </summary>
        public Delegate Delegate { get { return TransitionDelegate; } }
        public Enum ToState { get; set; }
    }
}
