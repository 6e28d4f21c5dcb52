/*
 * Holds one state's entry and exit hooks and its timeouts. FiniteStateMachine calls Enter when the
 * state becomes current, which arms every timeout from the current UTC time, and calls Exit when
 * it leaves, which disarms them. Continue reads Timeouts and FirstEndTime to decide when to fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sydeTix.StateMachine
{
    public class State
    {
        /// <summary>
        /// Cached earliest EndTime; null means it is recomputed on the next FirstEndTime read.
        /// </summary>
        private DateTime? _firstEndTime;

        public State()
        {
            Timeouts = new List<StateTimeout>();
            OnEnter = EmptyAction;
            OnExit = EmptyAction;
        }

        internal List<StateTimeout> Timeouts { get; private set; }
        internal DateTime FirstEndTime
        {
            get
            {
                if (!_firstEndTime.HasValue)
                {
                    // With no timeouts, or with only disarmed ones, this is DateTime.MaxValue, so
                    // a now >= FirstEndTime test never passes.
                    _firstEndTime = (Timeouts.Count > 0) ? Timeouts.Min(o => o.EndTime) :
                        DateTime.MaxValue;
                }
                return _firstEndTime.Value;
            }
        }

        public StateDelegate OnEnter;
        public StateDelegate OnExit;

        //---------------------------------------------------------------------

        public void SetTimeout(TimeSpan timeout, Enum toState,
            TimeoutDelegate timeoutDelegate)
        {
            sydeTix.Logger.Logic.Assert(timeoutDelegate != null, "null delegate");
            // A timeout added here starts disarmed and is armed only on the next Enter.
            StateTimeout stateTimeout = new StateTimeout(timeout, toState, timeoutDelegate);
            Timeouts.Add(stateTimeout);
        }

        //---------------------------------------------------------------------

        internal void Enter()
        {
            // Timeouts are armed before OnEnter runs.
            ResetStateTimeouts();
            OnEnter();
        }

        //---------------------------------------------------------------------

        internal void Exit()
        {
            ClearStateTimeouts();
            OnExit();
        }

        //---------------------------------------------------------------------

        internal void InvalidateFirstEndTime()
        {
            _firstEndTime = null;
        }

        //---------------------------------------------------------------------

        private void ResetStateTimeouts()
        {
            DateTime now = DateTime.UtcNow;
            foreach (StateTimeout stateTimeout in Timeouts)
            {
                stateTimeout.Set(now);
            }
        }

        //---------------------------------------------------------------------

        private void ClearStateTimeouts()
        {
            foreach (StateTimeout stateTimeout in Timeouts)
            {
                stateTimeout.Clear();
            }
        }

        private void EmptyAction() {}
    }
}
