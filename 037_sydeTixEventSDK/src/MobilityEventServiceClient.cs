/*
 * Duplex WCF client for the event service: the constructors pass a callback InstanceContext and
 * endpoint details straight to DuplexClientBase, and each contract method forwards to the channel.
 * It adds no logic of its own, so failures surface as the channel's exceptions.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace sydeTix.EventSDK
{
    [System.Diagnostics.DebuggerStepThrough()]
    public class MobilityEventServiceClient : DuplexClientBase<IMobilityEventService>, IMobilityEventService
    {
        public MobilityEventServiceClient(InstanceContext callbackInstance) :
                base(callbackInstance)
        {
        }

        public MobilityEventServiceClient(InstanceContext callbackInstance, string endpointConfigurationName) :
                base(callbackInstance, endpointConfigurationName)
        {
        }
        
        public MobilityEventServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) :
                base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }
        
        public MobilityEventServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }
        
        /// <summary>
        /// The overload EventServiceFactory uses, with its shared named-pipe binding and fixed
        /// address.
        /// </summary>
        public MobilityEventServiceClient(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(callbackInstance, binding, remoteAddress)
        {
        }

        public void Subscribe(int processId)
        {
            // Calling through Channel opens the client on first use if it is still in the Created
            // state.
            base.Channel.Subscribe(processId);
        }

        public void SubscribeSpecificEvents(int processId, string eventTypes)
        {
            base.Channel.SubscribeSpecificEvents(processId, eventTypes);
        }

        public void Unsubscribe(int processId)
        {
            base.Channel.Unsubscribe(processId);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public bool KeepAlive(int processId)
        {
            return base.Channel.KeepAlive(processId);
        }

        public int GetRefreshMode()
        {
            return base.Channel.GetRefreshMode();
        }
    }
}
