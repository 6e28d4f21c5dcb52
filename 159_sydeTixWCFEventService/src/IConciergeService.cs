/*
 * Declares the duplex WCF contracts: clients subscribe through IMobilityEventService, and the
 * service calls each subscriber back through IMobilityServiceEvent.
 */
using sydeTix.ClientDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.TranslationBase;
using System.ServiceModel;

namespace sydeTix.WCFEventService {
    [ServiceContract(Namespace = "http://sydeTix.WCFEventService", CallbackContract = typeof(IMobilityServiceEvent))]
    public interface IMobilityEventService : IEventConciergeService {
        [OperationContract(IsOneWay = true)]
        void SubscribeSpecificEvents(int processId, string eventTypes);
    }

    [ServiceContract(Namespace = "http://sydeTix.WCFEventService")]
    public interface IMobilityServiceEvent {
        /// <summary>
        /// Marked one-way, so the service does not wait for a subscriber to handle the event.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnEvent(int processId, CBaseEventArgs eventParam);
    }
}
