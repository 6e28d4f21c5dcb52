/*
 * Defines the sink a FiniteStateMachine logs its life cycle to: initial state, posted events,
 * event and timeout transitions, final state and stop. Implementations either discard these calls
 * or write them as text.
 */
using System;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.StateMachine
{
public interface IStateMachineTracking
    {
        void WriteLine(string line, int stackIx = 2);

        void WritePostEvent(IMobilityEngineEvent evt);

        void WriteInitialState(Enum initialState);

        void WriteEventTransition(IMobilityEngineEvent evt, string delegName, Enum oldState, Enum newState);

        void WriteEventNoTransition(IMobilityEngineEvent evt, string delegName, Enum state);

        void WriteTimeoutTransition(string delegName, Enum oldState, Enum newState);

        void WriteFinalState(Enum finalState);

        void WriteStopped();
    }
}
