/*
 * Runs an event-driven finite state machine on a MobilityEngineTask. The states are the values of
 * a caller-supplied enum: the first value is the start state and the last is the final state.
 * Callers add event transitions and per-state timeouts, then call Initialize, which registers
 * Agitate with the event dispatcher for every event type in the transition table and enters the
 * start state. Events from the dispatcher or from PostEvent reach Agitate, which tries the current
 * state's transitions and then the AnyState ones, while Continue fires expired timeouts. Entering
 * the final state exits it, stops the task and unregisters the events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.StateMachine
{
    public delegate void StateDelegate();
    public delegate bool TimeoutDelegate();
    /// <summary>
    /// Returns true to accept the event and take the transition; false lets the next matching
    /// transition in the same list try.
    /// </summary>
    public delegate bool TransitionDelegate<EventType>(EventType evt) where EventType : IMobilityEngineEvent;

    public class FiniteStateMachine : MobilityEngineTask
    {
        /// <summary>
        /// Sentinel for fromState or atState meaning every state. Comparisons against it use ==,
        /// which on Enum is reference equality, so callers must pass this field itself and not a
        /// newly boxed SpecialStateEnum value.
        /// </summary>
        protected static readonly Enum AnyState = SpecialStateEnum.AnyState;
        /// <summary>
        /// Sentinel toState: the transition or timeout counts as taken, but the state does not
        /// change. It is also compared by reference.
        /// </summary>
        protected static readonly Enum NoStateTransition = SpecialStateEnum.NoStateTransition;

        /// <summary>
        /// Being a separate enum type, these values never equal a state of the machine's own enum.
        /// </summary>
        protected enum SpecialStateEnum { AnyState = Int32.MaxValue, NoStateTransition = Int32.MaxValue - 1 };

        //---------------------------------------------------------------------

        public StateDelegate OnEnter;
        /// <summary>
        /// OnEnter and OnExit run once, at Initialize and on reaching the final state. OnEnterState
        /// and OnExitState run around every state change in SetNewState. All four start as an empty
        /// action, so they can be invoked without a null check.
        /// </summary>
        public StateDelegate OnExit;
        public StateDelegate OnEnterState;
        public StateDelegate OnExitState;

        private Type _enumStatesType;
        /// <summary>
        /// Volatile because CurrentState is polled from other threads, for example by WaitForState,
        /// while transitions change it.
        /// </summary>
        private volatile Enum _currentState;
        /// <summary>
        /// Holds one State per enum value, keyed by the boxed value, so lookups use Enum value
        /// equality.
        /// </summary>
        private readonly Dictionary<Enum, State> _states;
        /// <summary>
        /// Must be filled before Initialize, because Initialize reads it to decide which event
        /// types to register.
        /// </summary>
        private readonly TransitionTable _transitionTable = new TransitionTable();
        /// <summary>
        /// Holds the last enum value; entering it shuts the machine down.
        /// </summary>
        private Enum _finalState;
        protected IStateMachineTracking _tracking;
        private bool _isTrackingEnabled = true;

        //---------------------------------------------------------------------

        public FiniteStateMachine(string threadName, Type enumStates) :
            this(threadName, enumStates, "")
        { }

        //---------------------------------------------------------------------

        public FiniteStateMachine(string threadName, Type enumStates, string transitionPrefix)
           : base(threadName)
        {
            // With an empty prefix the tag is "`->", which tracking prints between the old and new
            // state.
            string st = transitionPrefix + "`->";
            SetTracking(st);

            OnEnter = EmptyAction;
            OnExit = EmptyAction;
            OnEnterState = EmptyAction;
            OnExitState = EmptyAction;

            _enumStatesType = enumStates;
            Logger.Logic.Assert(_enumStatesType.IsEnum, "Type {0} must be enumeration", _enumStatesType.Name);

            // Enum.GetValues orders values by underlying number, not by declaration. For example,
            // for { Idle, Busy, Done } the start state is Idle and the final state is Done.
            Array values = Enum.GetValues(_enumStatesType);
            Logger.Logic.Assert(values.Length >= 2, "Enumeration {0} must contain at least two states", _enumStatesType.Name);

            _currentState = (Enum)values.GetValue(0);

            // Every enum value gets a State up front, so _states lookups with any state of this
            // enum always find an entry.
            _states = new Dictionary<Enum, State>(values.Length);
            foreach (Enum state in values)
            {
                _states.Add(state, new State());
            }

            _finalState = (Enum)values.GetValue(values.Length - 1);
        }

        //---------------------------------------------------------------------

        public Dictionary<Enum, State> States { get { return _states; } }

        //---------------------------------------------------------------------

        public Enum CurrentState { get { return _currentState; } }

        //---------------------------------------------------------------------

        protected bool EmptyTransitionRule(IMobilityEngineEvent evt)
        {
            return true;
        }

        //---------------------------------------------------------------------

        private void EmptyAction() { }

        //---------------------------------------------------------------------

        private void GetEventTypes(HashSet<Type> events)
        {
            // Collects the event type of every transition of every state, AnyState included; the
            // HashSet drops duplicates.
            foreach (var stateKvp in _transitionTable)
            {
                foreach (IStateTransition trans in _transitionTable[stateKvp.Key])
                {
                    events.Add(trans.EventType);
                }
            }
        }

        //---------------------------------------------------------------------

        private void SuppressChildTypes(HashSet<Type> events)
        {
            // Iterates a copy because entries are removed from events inside the loop, and
            // removing from a HashSet during its own enumeration would throw.
            List<Type> currList = new List<Type>(events);
            foreach (Type currEntry in currList)
            {
                bool removeIt = false;
                foreach (Type inListEntry in events)
                {
                    // A type is dropped when another entry is a base class or interface of it, so
                    // only the most general types stay. For example, { IScan, ScanEvent : IScan }
                    // leaves only IScan.
                    if (inListEntry != currEntry && inListEntry.IsAssignableFrom(currEntry))
                    {   // if one event is a base class of another event, dispatch the child class
                        removeIt = true;
                        break;
                    }
                }

                if (removeIt == true)
                {
                    events.Remove(currEntry);
                }
            }
        }

        //---------------------------------------------------------------------

        public override void Initialize()
        {
            // Accumulate a unique list of all the event types used by all the states

            HashSet<Type> eventTypes = new HashSet<Type>();
            // Transitions added to the table after this call are never registered with the
            // dispatcher.
            GetEventTypes(eventTypes);
            SuppressChildTypes(eventTypes);

            // Register each event type

            foreach (Type entry in eventTypes)
            {
                // Each registration wraps Agitate in a new delegate. Stop unregisters with another
                // new one, which matches because delegates compare equal by target and method.
                MobilityEngineEventDispatcher.RegisterEvent(entry, new MobilityEngineEventDelegate(Agitate));
            }

            // The order is: log the initial state, run the machine-wide OnEnter, then enter the
            // start state, which arms its timeouts from now and runs its own OnEnter.
            _tracking.WriteInitialState(_currentState);

            OnEnter();
            _states[_currentState].Enter();
        }

        //---------------------------------------------------------------------

        private void SetNewState(Enum newState)
        {
            sydeTix.Logger.Logic.Assert(newState.GetType() == _enumStatesType, "The new state must be of type {0} instead of {1}",
                _enumStatesType.AssemblyQualifiedName, newState.GetType().AssemblyQualifiedName);

            // Once the final state is current, any further request, such as a Cancel arriving
            // after the machine finished, is only logged, and the state never leaves final.
            if (_currentState.Equals(_finalState))
            {
                // By the time they are calling back (because the FSM exited from the state
                // that waits for the notification) adapters and other clients are already
                // waiting more objects on their event queues. As long as the state has not 
                // been officially changed to the new state we do not want allow for any other
                // posted events to cause mess.

                sydeTix.Logger.Logic.Assert(newState.Equals(_finalState), "SetNewState({0})", newState);
                string resp = string.Format("Received {0} while in final state {1}", newState, _finalState);
                _tracking.WriteLine(resp, 2);
                return;
            }
            // For each change: the old state's Exit disarms its timeouts and runs its OnExit, then
            // OnExitState, the switch, OnEnterState, and the new state's Enter, which arms its
            // timeouts from now and runs its OnEnter.
            _states[_currentState].Exit();
            OnExitState();

            _currentState = newState;
            OnEnterState();
            State currState = _states[_currentState];
            currState.Enter();

            // Entering the final state immediately exits it again, runs the machine-wide OnExit,
            // and calls Stop, which unregisters the events.
            if (_currentState.Equals(_finalState))
            {
                _tracking.WriteFinalState(_finalState);
                currState.Exit();

                OnExit();

                Stop();
                _tracking.WriteStopped();
            }
        }

        //---------------------------------------------------------------------

        public override void Stop()
        {
            // Rebuilds the same type set as Initialize so that each registration is undone. This
            // relies on the transition table not changing between the two calls.
            HashSet<Type> eventTypes = new HashSet<Type>();
            GetEventTypes(eventTypes);
            SuppressChildTypes(eventTypes);
            foreach (Type entry in eventTypes)
            {
                MobilityEngineEventDispatcher.UnregisterEvent(entry, new MobilityEngineEventDelegate(Agitate));
            }
            base.Stop();
        }

        //---------------------------------------------------------------------

        public void PostEvent(IMobilityEngineEvent evt)
        {
            // The event is logged now but handled later: Agitate runs through the base task's
            // PostCallback, not on the caller's stack.
            _tracking.WritePostEvent(evt);

            SendOrPostCallback cb = ob =>
            {
                IMobilityEngineEvent evt_ = (IMobilityEngineEvent)ob;
                Agitate(evt_);
            };
            PostCallback(cb, evt);
        }

        //---------------------------------------------------------------------

        public virtual void Cancel()
        {
            // Cancel uses the same PostCallback path as events instead of changing state on the
            // caller's thread, and it forces the final state. On a machine that is already final,
            // SetNewState only logs.
            SendOrPostCallback cb = ob =>
                {
                    SetNewState(_finalState);
                };
            PostCallback(cb, null);
        }

        //---------------------------------------------------------------------

        public virtual void WaitForState(Enum state, int timeout)
        {
            // Returns at once when the task is not alive. Otherwise it polls every 10 ms until the
            // state equals the requested one or the timeout passes; a timeout of 500 gives at most
            // about 50 polls. The caller is not told which case ended the wait, so check
            // CurrentState afterwards.
            if (IsAlive)
            {
                if (state.GetType() != _enumStatesType)
                {
                    throw new ArgumentException(string.Format("From state must be of type {0} instead of {1}",
                        _enumStatesType.AssemblyQualifiedName, state.GetType().AssemblyQualifiedName));
                }
                DateTime endTime = DateTime.UtcNow.AddMilliseconds(timeout);
                while (DateTime.UtcNow < endTime && !CurrentState.Equals(state))
                {
                    Thread.Sleep(10);
                }
            }
        }

        //---------------------------------------------------------------------

        public virtual void WaitForExit(int timeout)
        {
            // Polls IsAlive every 10 ms and returns when the task stops or after timeout
            // milliseconds, whichever comes first, without reporting which.
            DateTime endTime = DateTime.UtcNow.AddMilliseconds(timeout);
            while (DateTime.UtcNow < endTime && IsAlive)
            {
                Thread.Sleep(10);
            }
        }

        //---------------------------------------------------------------------

        public void AddTransition<EventType>(Enum fromState, Enum toState, TransitionDelegate<EventType> del)
            where EventType : IMobilityEngineEvent
        {
            sydeTix.Logger.Logic.Assert(del != null, "null delegate");
            sydeTix.Logger.Logic.Assert(fromState == AnyState || fromState.GetType() == _enumStatesType, "Invalid fromState");
            sydeTix.Logger.Logic.Assert(toState == NoStateTransition || toState.GetType() == _enumStatesType, "Invalid toState");

            // Transitions of a state are tried in the order they were added, and the first whose
            // delegate returns true wins. A NoStateTransition target lets a delegate consume an
            // event without changing state.
            _transitionTable.Add<EventType>(fromState, new StateTransition<EventType>(toState, del));
        }

        //---------------------------------------------------------------------

        public void SetTimeout(TimeSpan timeout, Enum atState, Enum toState,
            TimeoutDelegate timeoutDelegate)
        {
            sydeTix.Logger.Logic.Assert(timeoutDelegate != null, "null delegate");
            sydeTix.Logger.Logic.Assert(atState == AnyState || atState.GetType() == _enumStatesType, "unexpected atState");
            sydeTix.Logger.Logic.Assert(toState == NoStateTransition || toState.GetType() == _enumStatesType, "unexpected toState");

            // AnyState is not a key in _states, so it applies the timeout to every state.
            if (atState == AnyState)
            {
                // With AnyState, every state, the final one included, gets its own StateTimeout
                // using the same delegate, so each state's timer runs separately.
                foreach (State anyState in _states.Values)
                {
                    anyState.SetTimeout(timeout, toState, timeoutDelegate);
                }
                return;
            }

            // Here atState must be a value of the machine's enum, because only those values are
            // keys in _states.
            State state = _states[atState];
            state.SetTimeout(timeout, toState, timeoutDelegate);
        }

        //---------------------------------------------------------------------

        private void Agitate(IMobilityEngineEvent evt)
        {
            // Events are ignored while the task is not alive, for example after the final state
            // has stopped it.
            if (IsAlive)
            {
                // The AnyState list is consulted only when the current state's list handled
                // nothing and the state is unchanged. For example, in Idle with an event that
                // Idle's transitions reject, an AnyState transition may still accept it.
                Enum localStateSaved = CurrentState;
                bool handled = false;
                if (_transitionTable.ContainsKey(CurrentState))
                {
                    handled = ProcessTransitionList(_transitionTable[CurrentState], evt);
                }

                // If the event was not handled by matching the current state, try to handle
                // it using the states that match all.
   
                if (handled == false && localStateSaved == CurrentState
                    && _transitionTable.ContainsKey(AnyState))
                {
                    handled = ProcessTransitionList(_transitionTable[AnyState], evt);
                }

                Thread.Sleep(0);    // I think we should let other threads to do eventful work
            }
        }

        //---------------------------------------------------------------------

        private bool ProcessTransitionList(List<IStateTransition> transitionList, IMobilityEngineEvent evt)
        {
            bool ret = false;
            foreach (IStateTransition currStateTransition in transitionList)
            {
                // Use IsAssignableFrom because evt may derive from the registered
                // type. For example, evt may implement IDslScanRequest which is the
                // type we register in FSM definition.

                Enum oldState = _currentState;
                if (currStateTransition.EventType.IsAssignableFrom(evt.GetType()))
                {
                    string name = currStateTransition.Delegate.Method.Name;

                    // DynamicInvoke calls the typed TransitionDelegate through its untyped
                    // Delegate view, and the returned bool decides whether this transition is
                    // taken. An exception from the delegate surfaces wrapped in
                    // TargetInvocationException.
                    bool isTransitionAllowed = (bool)currStateTransition.Delegate.DynamicInvoke(evt);
                    if (isTransitionAllowed)
                    {
                        // Delegates may act on the event but must not change the state themselves;
                        // the transition's ToState is the only way to move.
                        Logger.Logic.Assert(CurrentState == oldState, "unexpected state change");
                        // This is a reference comparison, so only the NoStateTransition field
                        // itself suppresses the change.
                        if (currStateTransition.ToState != NoStateTransition)
                        {
                            SetNewState(currStateTransition.ToState);
                        }

                        // Logged after SetNewState, so the new state shown is the one actually
                        // reached. With NoStateTransition, or when already final, the old and new
                        // states are equal.
                        _tracking.WriteEventTransition(evt, name, oldState, CurrentState);

                        ret = true;
                        // Stops at the first accepted transition; later transitions in the list
                        // never see the event.
                        break;
                    }
                }
            }
            // Returns false when no entry matched the event's type or every matching delegate
            // returned false.
            return ret;
        }

        //---------------------------------------------------------------------

        public override void Continue()
        {
            // Checks the current state's timeouts. FirstEndTime, the cached earliest deadline,
            // lets most calls return after one comparison.
            State currState = _states[_currentState];
            var timeouts = currState.Timeouts;
            int timeoutsCount = timeouts.Count;
            if (timeoutsCount > 0)
            {
                DateTime currTime;
                if ((currTime = DateTime.UtcNow) >= currState.FirstEndTime)
                {
                    for (int indx = 0; indx < timeoutsCount; indx++)
                    {
                        StateTimeout stateTimeout = timeouts[indx];
                        // Only timeouts whose deadline has passed are considered, in the order
                        // they were added. The cache is invalidated so that the next call
                        // recomputes the earliest deadline.
                        if (currTime >= stateTimeout.EndTime)
                        {
                            currState.InvalidateFirstEndTime();

                            // A true result logs and takes the timeout's transition. The scan ends
                            // here because the old state's timeouts were just disarmed by Exit.
                            if (stateTimeout.TimeoutDelegate())
                            {
                                _tracking.WriteTimeoutTransition(stateTimeout.TimeoutDelegate.Method.Name,
                                    _currentState, stateTimeout.ToState);

                                SetNewState(stateTimeout.ToState);
                                return;
                            }
                            else
                            {
                                // A false result re-arms this timeout from now, so it fires again
                                // one full Timeout later. For example, a 5 s timeout armed at t=0
                                // and rejected at t=5.02 next expires at t=10.02.
                                stateTimeout.Set(currTime);
                                continue;
                            }
                        }
                    }
                }
            }
        }

        //---------------------------------------------------------------------

        private void SetTracking(string transitionTag)
        {
            if (_isTrackingEnabled)
            {
                // The machine name in tracking lines is the text after the last '.' of ToString(),
                // which for a type that does not override it is the full type name. For example,
                // "A.B.ScanFsm" becomes "ScanFsm".
                string s = this.ToString();
                int li = s.LastIndexOf(".");
                s = s.Substring(li + 1);
                _tracking = new StateMachineTracking(s, transitionTag);
            }
            else
            {
                _tracking = new NullStateMachineTracking();
            }
        }
    }
}
