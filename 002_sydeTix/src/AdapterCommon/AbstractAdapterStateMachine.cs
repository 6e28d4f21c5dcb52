namespace sydeTix.AdapterCommon
{
    using System;
    using sydeTix.EventDispatchAndSink;
    using sydeTix.Logger;
    using sydeTix.StateMachine;
    using sydeTix.BasicStructs;

    /// <summary>
    /// A <see cref="System.Threading.Thread"/> derived class. Implements an event driven
    /// finite state machine that is used by the connection adapters (VPN, Wifi, etc.)
    /// The thread waits on the <see cref="IEventQueue"/> object given in the 
    /// constructor and will run whenever the DispatchQueue is signaled, if the
    /// event found is an instance of <see cref="StateMachine.FSMEvent"/>, it
    /// is dispatched to the current state via the <see cref="HandleStateEvent"/>
    /// method. 
    /// </summary>
    /// <remarks>
    /// Adapter specific state machines are derived from this class and will
    /// automatically start up once the thread is started with a call to the 
    /// <see cref="StartThread"/> method.  
    /// 
    /// In the derived state machine constructor remember to call the constructor for the
    /// base AbstractAdapterStateMachine class with appropriate parameters.
    /// 
    /// The derived state machine class will typically populate the state machine event
    /// handlers with adapter specific events with corresponding event handler methods.
    /// 
    /// Since the event handler methods don't return values, asynchronous adapters
    /// should perform a call of each event handler in response to a corresponding
    /// RaiseEvent() on the adapter object.   e.g.  FSMEvent.VPNStatusEvent raised
    /// by the adapter as a result of a call to NetEngVPNAdapter.RequestStatus().
    /// </remarks>
    public abstract class AbstractAdapterStateMachine : FiniteStateMachine
    {
        /// Log object for all adapters
        protected IAppLog _log;

        /// GUID for this adapter
        private AdapterId _adapterID;

        /// Physical device info
        private GenericDeviceInfo _deviceInfo;

        /// <summary>
        /// Constructor for base adapter class.  The constructor parameters are used to construct the
        /// master state table
        /// </summary>
        /// <param name="threadName">String appended to thread name sent to log</param>
        /// <param name="enumStates"></param>
        public AbstractAdapterStateMachine(string threadName, Type enumStates)
            : base(threadName, enumStates, "@")
        {
        }

        /// <summary>
        /// Adapter must call this first to prepare for event dispatching
        /// </summary>
        /// <param name="adapter"></param>
        public abstract void Initialize(GenericAdapter adapter);

        /// GUID for the adapter that owns this state machine
        public AdapterId AdapterID
        {
            get { return _adapterID; }
            protected set { _adapterID = value; }
        }

        /// Container for physical device info
        public GenericDeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
            protected set { _deviceInfo = value; }
        }

        /// Test for adapter event addressed to this adapter

        protected bool IsMyEvent(AdapterId adapterGuid)
        {
            // Compares against the owning adapter's id, so events for other adapters are ignored
            // by this machine.
            return (adapterGuid == AdapterID);
        }

        /// <summary>
        /// Stops the state machine thread, waiting at most one second for it to exit before
        /// reporting failure.
        /// </summary>
        public override void Cancel()
        {
            string stateMachinName = this.GetType().ToString();

            // The runtime type name is logged so each derived adapter state machine can be told
            // apart.
            _log.Info("Cancel {0}: Start",stateMachinName);

            // The base cancel is requested first; the wait below only checks whether the thread
            // honoured it.
            base.Cancel();
            
            // A bounded wait keeps shutdown from hanging on a thread stuck in an event handler.
            this.WaitForExit(1000);

            // A thread still running after the wait is only logged; nothing here forces it to
            // stop.
            if (IsAlive)
            {
                _log.Error("Cannot terminate {0}",stateMachinName);
            }
            _log.Info("Cancel {0}: Finish", stateMachinName);

        }
    }
}
