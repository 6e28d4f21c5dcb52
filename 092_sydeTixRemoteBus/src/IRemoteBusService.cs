/*
 * Defines the duplex contract for the bus: a client opens a session with Connect, then manages its
 * message subscriptions and picks sync or one-way delivery, while the service pushes messages and
 * a shutdown notice through the callback contract. Connect is the only initiating operation, so
 * every other call needs a prior Connect on the same session.
 */
using System.ServiceModel;

namespace sydeTix.RemoteBus
{
    [ServiceContract(CallbackContract = typeof(IRemoteBusServiceCallbacks), SessionMode = SessionMode.Required)]
    public interface IRemoteBusService
    {
        // Required to determine callback interface for client.
        [OperationContract(IsInitiating = true)]
        void Connect(int processId, string processName);

        // Supports both Synchronous and Asynchronous callbacks to clients (default is Asynchronous)
        bool IsSynchronousCallback { [OperationContract(IsInitiating = false)] get; [OperationContract(IsInitiating = false)] set; }

        [OperationContract(IsInitiating = false)]
        bool Subscribe(string busMessage);

        /// <summary>
        /// Given its own wire name because the parameterless and string overloads cannot share one
        /// operation name.
        /// </summary>
        [OperationContract(Name="UnsubscribeAll", IsInitiating = false)]
        bool Unsubscribe();
        
        [OperationContract(IsInitiating = false)]
        bool Unsubscribe(string busMessage);

        [OperationContract(IsInitiating = false)]
        string[] GetSubscriptions();
    }

    public interface IRemoteBusServiceCallbacks
    {
        [OperationContract(IsOneWay = true)]
        void OnBusMessageOneWay(string message);

        [OperationContract]
        void OnBusMessageSync(string message);

        [OperationContract(IsOneWay = true, IsTerminating = true)]
        void OnBusServiceShutdown();
    }
}
