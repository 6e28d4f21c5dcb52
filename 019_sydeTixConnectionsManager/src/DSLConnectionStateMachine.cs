namespace sydeTix.ConnectionsManager
{
    using System;
    using sydeTix.AdapterCommon;
    using sydeTix.AdapterCommon.Events;
    using sydeTix.BasicStructs;
    using sydeTix.DSL.Events;
    using sydeTix.EngineDefinitions;
    using sydeTix.EventDispatchAndSink;
    using sydeTix.Logger;
    using sydeTix.RasAdapter;
    using sydeTix.StateMachine;

    #region Requirements
    //
    // r/DSL/SM/SMv5/LinkConnecting.DSL.01
    //   The DSL connection sequence shall be driven by the DSL state machine.
    //
    // r/DSL/SM/SMv5/LinkConnecting.DSL.02
    //   The Linking Connecting DSL state shall be where the connection is initiated.
    //
    // r/DSL/SM/SMv5/LinkConnecting.DSL.03
    //   While in DSL LinkConnecting state the AM shall make a call to the DSLAdapter.Connect() as an asynchronous call to establish a DSL connection.
    //
    // r/DSL/SM/SMv5/LinkConnecting.DSL.04
    //   If the “Connect()” is made and returned “true” the AM shall wait for a DSL adapter async event:  “DSLLinkConnectedEvent”
    //
    // Got the DSLLinkConnectedEvent then move to "LinkConnected" state
    // >>>r/DSL/SM/SMv5/LinkConnecting.DSL.07.
    // Waiting for DSLConnectedEvent.
    // >>>r/DSL/SM/SMv5/Connected.DSL.02
    // >>>r/DSL/SM/SMv5/Connected.DSL.01
    //   If there are no connection failures while in the DSL LinkConnected state, the Adapter will transition itself to the DSL Connected state.          
    //
    #endregion Requirements

    public class DSLConnectionStateMachine : AbstractAuthenticatedStateMachine, IDSLConnectionStatemachine
    {
        #region constructors

        /// <summary>
        /// Registers state entry handlers and the event-driven transitions; an event arriving in a
        /// state with no matching transition is not acted on by these rules.
        /// </summary>
        public DSLConnectionStateMachine(DSLAdapter adapter, IConnectionStateReporting connectionManager)
            : base("DSLConnSM", adapter, connectionManager)
        {
            // States/Rules

            States[ConnectionStates.LinkConnecting].OnEnter += this.OnEnterLinkConnecting;
            States[ConnectionStates.WaitingForCredentials].OnEnter += this.OnEnterWaitingForCredentials;
            States[ConnectionStates.Connected].OnEnter += this.OnEnterConnected;
            States[ConnectionStates.Disconnecting].OnEnter += this.OnEnterDisconnecting;
            States[ConnectionStates.Disconnected].OnEnter += this.OnEnterDisconnected;

            // requirement r/DSL/SM/SMv5/Disconnected.DSL.01
            AddTransition<_ConnectRequestEvent>(ConnectionStates.Disconnected, ConnectionStates.LinkConnecting, OnConnectRequest);

            // requirement r/DSL/SM/SMv5/Disconnecting.DSL.03
            AddTransition<_DisconnectRequestEvent>(AnyState, ConnectionStates.Disconnecting, OnDisconnectRequest);

            // Got the DSLLinkConnectedEvent then move to "LinkConnected" state
            // requirement r/DSL/SM/SMv5/LinkConnecting.DSL.07 When DSL Adapter sends DSLLinkConnectedEvent
            // requirement r/DSL/SM/SMv5/DSLAdapterEvent.01 DSLLinkConnectedEvent -> LinkConnected.
            AddTransition<DSLLinkConnectedEvent>(ConnectionStates.Disconnected, ConnectionStates.LinkConnected, OnLinkConnected);
            // A connected event is accepted from LinkConnected and also directly from
            // LinkConnecting, so the machine reaches Connected even when no link-connected event
            // came first.
            AddTransition<DSLConnectedEvent>(ConnectionStates.LinkConnected, ConnectionStates.Connected, OnLinkConnected);
            AddTransition<DSLConnectedEvent>(ConnectionStates.LinkConnecting, ConnectionStates.Connected, OnLinkConnected);
            //Importan credentials (username/password) are wrong.
            AddTransition<CredentialErrorEvent>(ConnectionStates.LinkConnecting, NoStateTransition, OnCredentialsError);
            // The credential error itself stays in LinkConnecting and re-posts this event; only
            // the posted event moves the machine to WaitingForCredentials, so the move happens in
            // its own dispatch.
            AddTransition<_WrongCredentialsEvent>(ConnectionStates.LinkConnecting, ConnectionStates.WaitingForCredentials, OnWrongCredentials);
            // Fresh credentials re-enter LinkConnecting, whose entry handler reads
            // MatchingNetworks[0] again, so the networks stored by OnReConnectRequest are the ones
            // used for the retry.
            AddTransition<_UserCredentialsProvidedEvent>(ConnectionStates.WaitingForCredentials, ConnectionStates.LinkConnecting, OnReConnectRequest);

            // An adapter connection error is treated as a permanent link failure and handled the
            // same way as _LinkFailedEvent.
            AddTransition<DSLConnectionErrorEvent>(ConnectionStates.LinkConnecting, ConnectionStates.Disconnected, OnLinkConnectionError);

            AddTransition<_LinkFailedEvent>(ConnectionStates.LinkConnecting, ConnectionStates.Disconnected, OnLinkFailed);

            // requirement r/DSL/SM/SMv5/DSLAdapterEvent.03.
            AddTransition<DSLDisconnectedEvent>(AnyState, ConnectionStates.Disconnected, OnLinkDisconnected);

            // Logoff from any state goes straight to Exit with no rule work.
            AddTransition<AbstractAuthenticatedStateMachine._LogoffAndExitRequestEvent>(AnyState, ConnectionStates.Exit, EmptyTransitionRule);
        }
        #endregion constructors

        #region Client interface
        public override void LogoffAndExit()
        {
            PostEvent(new AbstractAuthenticatedStateMachine._LogoffAndExitRequestEvent());
        }
        #endregion

        #region Internal utilities

        private bool OnCredentialsError(CredentialErrorEvent evt)
        {
            PostEvent(new _WrongCredentialsEvent());
            return true;
        }

        protected bool OnLinkConnectionError(DSLConnectionErrorEvent evt)
        {
            return OnLinkFailed(new _LinkFailedEvent(LinkFailureCategory.Permanent));
        }

        protected virtual bool OnReConnectRequest(_UserCredentialsProvidedEvent evt)
        {
            this.MatchingNetworks = evt.MatchingNetworks;
            return true;
        }

        /// <summary>
        /// Returning false rejects the event when it carries no network name, and NetworkName keeps
        /// its previous value.
        /// </summary>
        protected override bool OnLinkConnected(AbstractLinkConnectedEvent evt)
        {
            if (string.IsNullOrEmpty(evt.NetworkName))
                return false;
            this.NetworkName = evt.NetworkName;

            return true;
        }

        /// <summary>
        /// The first entry into Disconnected happens during start-up and only clears the start-up
        /// flag; every later entry reports NotConnected to the connection manager.
        /// </summary>
        protected override void OnEnterDisconnected()
        {
            // Don't do this at start-up, since we don't want to propagate it
            // until after start-up.. MobilityEngine is provisioned and
            // tells the UI what state we are in first.
            if (!_stateMachineStartingUp)
            {
                NotifyConnectionManagerState(ConnectionState.Disconnected, true);
                return;
            }

            _stateMachineStartingUp = false;
        }

        /// <summary>
        /// Builds the RAS parameters from the first matching network and starts the connect;
        /// MatchingNetworks must hold at least one entry here, otherwise the indexer throws and is
        /// caught below.
        /// </summary>
        protected override void OnEnterLinkConnecting()
        {
            base.OnEnterLinkConnecting();

            DSLAdapter adapter = _adapter as DSLAdapter;
            Logic.Assert(adapter != null);

            try
            {
                // Prepare parameters for the adapter.
                IRasConnectParam rasConnectParam = new RasConnectParam();

                OpenMobileNetwork omn = MatchingNetworks[0].OpenMobileNetwork;
                // With no open mobile network or no credentials, the matching parameter fields are
                // left unset and Connect is still called.
                if (omn != null)
                {
                    rasConnectParam.ServiceName = omn.NetworkName;
                }

                AuthenticationInfo credentials = MatchingNetworks[0].AuthenticationInfo;
                if (credentials != null)
                {
                    rasConnectParam.UserId = credentials.FormattedUsername;
                    rasConnectParam.Password = credentials.Password;
                    rasConnectParam.ConnectionString = credentials.AuthFormat;
                }

                _log.Info("-> Calling DSL Connect()");
                // A false or thrown result is only logged; the state does not change here, so
                // leaving LinkConnecting depends on a later adapter event or a disconnect request.
                if (adapter.Connect(rasConnectParam))
                {
                    _log.Info("<- DSL connect() SUCCESS.");
                }
                else
                {
                    _log.Info("<- DSL connect() FAILED.");
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex);
            }
        }

        /// <summary>
        /// Any exception from Disconnect is logged and swallowed; the move to Disconnected comes
        /// from the adapter's disconnected event.
        /// </summary>
        protected override void OnEnterDisconnecting()
        {
            DSLAdapter adapter = _adapter as DSLAdapter;
            try
            {
                _log.Info("-> Calling Disconnect()");
                adapter.Disconnect();
                _log.Info("<- Returned from Disconnect()");
            }
            catch (Exception ex)
            {
                _log.Info(ex);
            }
        }

        protected override void SettleOnStartUp()
        {
        }

        protected override string UnknownNetworkName
        {
            get
            {
                // Used as the network name when none is known.
                return ("DSL");
            }
        }
        #endregion Internal utilities
    }
}
