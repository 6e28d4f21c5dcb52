/*
 * Represents one state timeout: a duration, a target state and a delegate that decides whether to
 * fire. Set arms it from a start time, and Clear disarms it by storing DateTime.MaxValue.
 */
using System;

namespace sydeTix.StateMachine
{
    internal class StateTimeout
    {
        internal readonly Enum ToState;
        internal readonly TimeoutDelegate TimeoutDelegate;
        internal readonly TimeSpan Timeout;

        private DateTime _startTime = DateTime.MaxValue;

        internal StateTimeout(TimeSpan timeout, Enum toState,
            TimeoutDelegate timeoutDelegate)
        {
            Timeout = timeout;
            ToState = toState;
            TimeoutDelegate = timeoutDelegate;
        }

        internal DateTime EndTime
        {
            // A disarmed timeout reports MaxValue, because adding Timeout to MaxValue would
            // overflow DateTime and throw.
            get { return (_startTime != DateTime.MaxValue) ? _startTime + Timeout : 
                DateTime.MaxValue; }
        }

        internal void Set(DateTime startTime)
        {
            _startTime = startTime;
        }

        internal void Clear()
        {
            _startTime = DateTime.MaxValue;
        }
    }
}
