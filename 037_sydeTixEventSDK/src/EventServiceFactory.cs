/*
 * Specializes the proxy factory for the event service's duplex contract: each proxy from the
 * binding overload uses a fixed local named-pipe address and an InstanceContext wrapping the
 * supplied callback object, so OnEvent calls from the service reach it. The wrapper methods send
 * this process's id and turn any failure into a logged reset through HandleCommunicationException
 * instead of an exception. The two interfaces below define the request and callback contracts.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using sydeTix.ClientDefinitions;
using sydeTix.Logger;

namespace sydeTix.EventSDK
{
    public class EventServiceFactory : BaseProxyFactory<MobilityEventServiceClient, IMobilityEventService>
    {
        private static readonly IAppLog _log = new AppLog();
        private static readonly int _currentProcessId;
        private readonly IMobilityEventServiceCallback _callbackInstance;
        static EventServiceFactory()
        {
            using (var p = Process.GetCurrentProcess())
            {
                _currentProcessId = p.Id;
            }
        }
        public EventServiceFactory(IMobilityEventServiceCallback cb) :
            base("net.pipe://localhost/Mobility_EventService/EventService")
        {
            _callbackInstance = cb;
        }

        protected override MobilityEventServiceClient CreateProxyObject(Binding binding, EndpointAddress address)
        {
            // Writes to the factory's shared binding, so the 10-second send timeout replaces the
            // value the base constructor computed, for this and every later proxy.
            binding.SendTimeout = new TimeSpan(0, 0, 10);
            return new MobilityEventServiceClient(new InstanceContext(_callbackInstance), binding, address);
        }

        /// <summary>
        /// Takes endpoint settings from application configuration instead of the shared binding;
        /// the base class paths use the other overload.
        /// </summary>
        protected override MobilityEventServiceClient CreateProxyObject()
        {
            return new MobilityEventServiceClient(new InstanceContext(_callbackInstance));
        }

        /// <summary>
        /// Returns false instead of throwing; by then the failure has been logged and the proxy
        /// rebuilt.
        /// </summary>
        internal bool SubscribeSpecificEvents(string eventTypes)
        {
            try
            {
                ServiceProxy.SubscribeSpecificEvents(_currentProcessId, eventTypes);
            }
            catch (Exception ex)
            {
                HandleCommunicationException(ex);
                return false;
            }
            return true;
        }

        internal bool Unsubscribe()
        {
            try
            {
                ServiceProxy.Unsubscribe(_currentProcessId);
            }
            catch (Exception ex)
            {
                HandleCommunicationException(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A failed call returns 0, which callers cannot tell apart from a service reply of 0.
        /// </summary>
        public int GetRefreshMode() 
        {
            try
            {
                return ServiceProxy.GetRefreshMode();
            }
            catch (Exception ex)
            {
                HandleCommunicationException(ex);
                return 0;
            }
        }
    }

    /// <summary>
    /// Action strings identify operations on the wire and must match the service exactly; several
    /// name a contract other than this interface, so keep them as written.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://sydeTix.WCFEventService", ConfigurationName="IMobilityEventService", CallbackContract=typeof(IMobilityEventServiceCallback))]
    public interface IMobilityEventService
    {
        /// <summary>
        /// One-way operations return once the message is sent and get no reply or service fault;
        /// KeepAlive and GetRefreshMode wait for a reply.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://sydeTix.WCFEventService/IEventConciergeService/Subscribe")]
        void Subscribe(int processId);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://sydeTix.WCFEventService/IMobilityEventService/SubscribeSpecificEvents")]
        void SubscribeSpecificEvents(int processId, string eventTypes);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://sydeTix.WCFEventService/IEventConciergeService/Unsubscribe")]
        void Unsubscribe(int processId);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=false, Action="http://sydeTix.WCFEventService/IEventConciergeService/KeepAlive", ReplyAction="http://sydeTix.WCFEventService/IEventConciergeService/KeepAliveResponse")]
        bool KeepAlive(int processId);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=false, Action="http://sydeTix.WCFEventService/IEventConciergeService/GetRefreshMode", ReplyAction="http://sydeTix.WCFEventService/IEventConciergeService/GetRefreshModeResponse")]
        int GetRefreshMode();
    }

    /// <summary>
    /// Implemented by EventManager; the service calls OnEvent one-way with the target process id.
    /// </summary>
    public interface IMobilityEventServiceCallback
    {
        [System.ServiceModel.OperationContractAttribute(IsOneWay = true, Action = "http://sydeTix.WCFEventService/IMobilityEventService/OnEvent")]
        void OnEvent(int processId, CBaseEventArgs eventParam);
    }
}
