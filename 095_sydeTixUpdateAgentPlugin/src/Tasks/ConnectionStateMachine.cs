/*
 * Runs a connection state machine that pauses the shared ClientTransactionProcessor when the
 * connection drops and resumes it when the connection is back. Initialize seeds the machine from
 * the internetConnStatus variable, and Stop halts the processor before stopping the machine.
 */
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.EPcmdHelper;
using sydeTix.StateMachine;
using sydeTix.UpdateAgent.Plugin.Events;

namespace sydeTix.UpdateAgent.Plugin.Tasks
{

    public class ConnectionStateMachine : FiniteStateMachine
    {
        public enum ConnectionStates
        {
            Connected,
            Disconnected,
            Final
        }

        public ConnectionStateMachine()
            : base("UpdateAgent-StateMachine", typeof(ConnectionStates))
        {
            // Both transitions start from any state, so either event is taken whatever state the
            // machine is in.
            AddTransition<ConnectionEstablishedEvent>(AnyState, ConnectionStates.Connected, OnConnected);
            AddTransition<ConnectionDroppedEvent>(AnyState, ConnectionStates.Disconnected, OnDisconnected);
        }

        public override void Initialize()
        {
            // Only a connected status posts an event here; a disconnected one posts nothing before
            // the machine initializes.
            if (IsConnected())
            {
                base.PostEvent(new ConnectionEstablishedEvent());
            }


            base.Initialize();
        }

        public bool OnConnected(ConnectionEstablishedEvent evt)
        {
            ClientTransactionProcessor.Instance.Resume();
            return true;
        }


        public bool OnDisconnected(ConnectionDroppedEvent evt)
        {
            ClientTransactionProcessor.Instance.Pause();
            return true;
        }

        public override void Stop()
        {
            ClientTransactionProcessor.Instance.Stop();
            base.Stop();
        }

        private static bool IsConnected()
        {
            // The match ignores case; any other value read counts as not connected.
            if (string.Compare(EPCmdProxy.Instance.ReadVariable("internetConnStatus"), "Connected", true) == 0)
            {
                return true;
            }
            return false;
        }
    }
}
