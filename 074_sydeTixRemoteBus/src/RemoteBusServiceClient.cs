using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace sydeTix.RemoteBus {
	[ServiceContract(
		ConfigurationName="sydeTix.RemoteBus.IRemoteBusService", 
		SessionMode=SessionMode.Required, 
		CallbackContract=typeof(IRemoteBusServiceCallback))]
	[GeneratedCode("System.ServiceModel", "3.0.0.0")]
	interface IRemoteBusService {
		[OperationContract(Action="http://tempuri.org/IRemoteBusService/Connect", ReplyAction="http://tempuri.org/IRemoteBusService/ConnectResponse")]
		void Connect(int processId, string processName);

		[OperationContract(IsInitiating=false, Action="http://tempuri.org/IRemoteBusService/get_IsSynchronousCallback", ReplyAction="http://tempuri.org/IRemoteBusService/get_IsSynchronousCallbackResponse")]
		bool get_IsSynchronousCallback();

		[OperationContract(IsInitiating=false, Action="http://tempuri.org/IRemoteBusService/set_IsSynchronousCallback", ReplyAction="http://tempuri.org/IRemoteBusService/set_IsSynchronousCallbackResponse")]
		void set_IsSynchronousCallback(bool value);

		[OperationContract(IsInitiating=false, Action="http://tempuri.org/IRemoteBusService/Subscribe", ReplyAction="http://tempuri.org/IRemoteBusService/SubscribeResponse")]
		bool Subscribe(string busMessage);

    [OperationContract(IsInitiating = false, Action = "http://tempuri.org/IRemoteBusService/UnsubscribeAll", ReplyAction = "http://tempuri.org/IRemoteBusService/UnsubscribeAllResponse")]
    bool UnsubscribeAll();

    [OperationContract(IsInitiating = false, Action = "http://tempuri.org/IRemoteBusService/Unsubscribe", ReplyAction = "http://tempuri.org/IRemoteBusService/UnsubscribeResponse")]
		bool Unsubscribe(string busMessage);

    [OperationContract(IsInitiating = false, Action = "http://tempuri.org/IRemoteBusService/GetSubscriptions", ReplyAction = "http://tempuri.org/IRemoteBusService/GetSubscriptionsResponse")]
    string[] GetSubscriptions();
	}

	[GeneratedCode("System.ServiceModel", "3.0.0.0")]
	interface IRemoteBusServiceCallback {
		[OperationContract(IsOneWay=true, Action="http://tempuri.org/IRemoteBusService/OnBusMessageOneWay")]
		void OnBusMessageOneWay(string message);

		[OperationContract(Action="http://tempuri.org/IRemoteBusService/OnBusMessageSync", ReplyAction="http://tempuri.org/IRemoteBusService/OnBusMessageSyncResponse")]
		void OnBusMessageSync(string message);

		[OperationContract(IsOneWay=true, IsTerminating=true, Action="http://tempuri.org/IRemoteBusService/OnBusServiceShutdown")]
		void OnBusServiceShutdown();
	}

	[GeneratedCode("System.ServiceModel", "3.0.0.0")]
	[DebuggerStepThrough()]
	[CallbackBehavior(ConcurrencyMode=ConcurrencyMode.Reentrant, UseSynchronizationContext=false)]
  class RemoteBusServiceClient : DuplexClientBase<IRemoteBusService>, IRemoteBusService {

    public RemoteBusServiceClient(InstanceContext callbackInstance) : 
      base(callbackInstance) {
    }

    public RemoteBusServiceClient(InstanceContext callbackInstance, string endpointConfigurationName) : 
      base(callbackInstance, endpointConfigurationName) {
    }

    public RemoteBusServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
      base(callbackInstance, endpointConfigurationName, remoteAddress) {
    }
    
    public RemoteBusServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress) : 
      base(callbackInstance, endpointConfigurationName, remoteAddress) {
    }
    
    public RemoteBusServiceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress) : 
      base(callbackInstance, binding, remoteAddress) {
    }

    public void Connect(int processId, string processName) {
      base.Channel.Connect(processId, processName);
    }

    public bool get_IsSynchronousCallback() {
      return base.Channel.get_IsSynchronousCallback();
    }

    public void set_IsSynchronousCallback(bool value) {
      base.Channel.set_IsSynchronousCallback(value);
    }

    public bool Subscribe(string busMessage) {
      return base.Channel.Subscribe(busMessage);
    }

    public bool UnsubscribeAll() {
      return base.Channel.UnsubscribeAll();
    }

    public bool Unsubscribe(string busMessage) {
      return base.Channel.Unsubscribe(busMessage);
    }

    public string[] GetSubscriptions() {
      return base.Channel.GetSubscriptions();
    }
  }
}
