/*
 * Maps a state, or the AnyState sentinel, to its transitions in insertion order. Add creates the
 * list on first use, so repeated adds for the same state append.
 */
using System;
using System.Collections.Generic;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.StateMachine
{
    public sealed class TransitionTable : Dictionary<Enum, List<IStateTransition>>
    {
        //---------------------------------------------------------------------

        public void Add<EvtType>(Enum state, StateTransition<EvtType> handler)
            where EvtType : IMobilityEngineEvent
        {
            if (!ContainsKey(state))
            {
                Add(state, new List<IStateTransition>());
            }

            this[state].Add(handler);
        }
    }
}
