using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace sydeTix.RemoteBus {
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

    public bool IsSynchronousCallback {
      get { return base.Channel.IsSynchronousCallback; }
      set { base.Channel.IsSynchronousCallback = value; }
    }

    public bool Subscribe(string busMessage) {
      return base.Channel.Subscribe(busMessage);
    }

    public bool Unsubscribe() {
      return base.Channel.Unsubscribe();
    }

    public bool Unsubscribe(string busMessage) {
      return base.Channel.Unsubscribe(busMessage);
    }

    public string[] GetSubscriptions() {
      return base.Channel.GetSubscriptions();
    }
  }
}
