/*
 * Provides the two IStateMachineTracking implementations a FiniteStateMachine chooses between.
 * NullStateMachineTracking ignores every call. StateMachineTracking turns each call into one text
 * line and passes it through WriteLine to an AppLog, along with a stack index that defaults to 2;
 * the other Write methods use that default. Lines carry the transition tag built by the machine,
 * so with an empty prefix a change reads like "Idle `-> Busy".
 */
namespace sydeTix.StateMachine
{
    using System;
    using EventDispatchAndSink;
    using sydeTix.Logger;

    public class NullStateMachineTracking : IStateMachineTracking
    {
        public void WriteLine(string line, int stackIx = 2) { }

        public void WritePostEvent(IMobilityEngineEvent evt) { }

        public void WriteInitialState(Enum initialState) { }

        public void WriteEventTransition(IMobilityEngineEvent evt, string delegName, Enum oldState, Enum newState) { }

        public void WriteEventNoTransition(IMobilityEngineEvent evt, string delegName, Enum state) { }

        public void WriteTimeoutTransition(string delegName, Enum oldState, Enum newState) { }

        public void WriteFinalState(Enum finalState) { }

        public void WriteStopped() { }
    }

    public class StateMachineTracking : IStateMachineTracking
    {
        /// <summary>
        /// IdLen pads the machine name and DelegLen pads the timeout caption to fixed widths so
        /// that log columns line up.
        /// </summary>
        private const int IdLen = 28;
        private const int DelegLen = 32;
        private const int StateLen = 20;
        private const int EvtLen = 32;

        private readonly string _stateMachineName;
        private readonly string _idStr;
        private readonly IAppLog _log;
        private readonly string _transitionTag;

        public StateMachineTracking(string stateMachineName, string transitionTag)
        {
            _log = new AppLog("", false);
            _stateMachineName = stateMachineName;
            // The name is padded to 28 characters; for example, "ScanFsm" gets 21 trailing spaces.
            _idStr = string.Format("{0}", stateMachineName).PadRight(IdLen);
            _transitionTag = transitionTag;
        }

        public void WriteLine(string line, int stackIx = 2)
        {
            _log.InfoStackIx(stackIx, line);
        }

        public void WritePostEvent(IMobilityEngineEvent evt)
        {
            string post = string.Format("`=>PostLocalEvent: {0}", evt.ShortCaption);
            WriteLine(post);
        }

        public void WriteInitialState(Enum initialState)
        {
            // With an empty prefix this prints, for example, "<InitialState>  `-> Idle".
            string initStateLine = string.Format("{0}  {1} {2}", "<InitialState>", _transitionTag, initialState);
            WriteLine(initStateLine);
        }

        public void WriteEventTransition(IMobilityEngineEvent evt, string delegName, Enum oldState, Enum newState)
        {
            bool bObserving = true;
            string s = evt.GetType().FullName;
            // Transitions caused by the listed scan request and completion event types, matched by
            // full type name, are not logged; all other events are. Renaming one of those types
            // turns its logging back on.
            switch (s)
            {
                case "sydeTix.RasAdapter._DSLAdapterScanRequestEvent":
                case "sydeTix.RasAdapter._DSLAdapterScanCompletedEvent":
                case "sydeTix.Ethernet._EnetAdapterScanRequestEvent":
                case "sydeTix.Ethernet._EnetAdapterScanCompletedEvent":
                case "sydeTix.Ethernet._MBAdapterScanRequestEvent":
                case "sydeTix.MB._MBAdapterScanCompletedEvent":
                case "sydeTix.WiFi._WifiAdapterScanRequestEvent":
                case "sydeTix.WiFi._WifiAdapterScanCompletedEvent":
                    bObserving = false;
                    break;
            }

            if (bObserving)
            {
                string evtStr = FormatEvent(evt);
                // The layout is event caption, delegate name, old state, tag, new state; for
                // example, "<caption> OnScan Idle `-> Busy".
                string transLine = string.Format("{0} {1} {2} {3} {4}", evtStr, delegName,
                    oldState, _transitionTag, newState);
                WriteLine(transLine);
            }        
        }

        public void WriteEventNoTransition(IMobilityEngineEvent evt, string delegName, Enum state)
        {
            // Uses the same layout as a transition line, with "<NoTransition>" in place of the new
            // state.
            string evtStr = FormatEvent(evt);
            string noTransLine = string.Format("{0} {1} {2} {3} {4}", evtStr, delegName,
                state, _transitionTag, "<NoTransition>");
            WriteLine(noTransLine);
        }

        public void WriteTimeoutTransition(string name, Enum oldState, Enum newState)
        {
            // Pads the caption to DelegLen. For example, "***Timeout(OnTick)" is 18 characters and
            // gets 14 spaces, so state columns line up; longer captions are not cut.
            string timeoutStr = string.Format("***Timeout({0})", name).PadRight(DelegLen);
            string transLine = string.Format("{0} {1} {2} {3}", timeoutStr,
                oldState, _transitionTag, newState);
            WriteLine(transLine);
        }

        public void WriteFinalState(Enum finalState)
        {
            string finalLine = string.Format("{0}  {1} {2}", "Transitioning to <FinalState>:", _transitionTag, finalState);
            WriteLine(finalLine);
        }

        public void WriteStopped()
        {
            string stoppedLine = string.Format("{0}  {1} {2}", "<FinalState>", _transitionTag, "<Stopped>");
            WriteLine(stoppedLine);
        }

        private string FormatEvent(IMobilityEngineEvent evt)
        {
            return evt.ShortCaption;
        }
    }
}
