using System.ServiceModel;
using sydeTix.EventSDK;

namespace sydeTix.DialSDK
{
    /// <summary>
    /// Provides a singleton factory for creating channels used to communicate with the IDialService 
    /// service. It is strongly recommended that a proxy not be created/consumed directly; rather, 
    /// <see cref="DialServiceFactory.Instance"/> be used
    /// instead. The Proxy can still be accessed if necessary; however, proper
    /// care must be taken to prevent the Service from entering the <see cref="System.ServiceModel.CommunicationState.Faulted"/> 
    /// state.
    /// <para/>
    /// Once the Proxy enters the faulted state, its <see cref="ICommunicationObject.Abort"/> method must be called. To cope
    /// with this difficulty, this singleton also exposes ReInitializeProxy
    /// and HandleCommunicationException methods. ReInitializeProxy provides
    /// a simple mechanism for recreating the Proxy instance if necessary. 
    /// HandleCommunicationException should be called from within catch's for exceptions encountered
    /// while using the Proxy.
    /// <para/>
    /// The factory registers its <see cref="KeepAlive"/> method with the event manager.
    /// </summary>
    public class DialServiceFactory : BaseProxyFactory<DialServiceClient, IDialService>
    {
        static DialServiceFactory()
        {
            Instance = new DialServiceFactory();
        }

        /// <summary>
        /// The service is reached over a named pipe on the local machine only.
        /// </summary>
        protected DialServiceFactory() : base("net.pipe://localhost/Mobility_DialService/DialService")
        {
            // Registered once, since the static constructor creates the single instance.
            EventManager.Instance.RegisterKeepAlive(KeepAlive);
        }

        public static DialServiceFactory Instance { get; private set; }

        protected override DialServiceClient CreateProxyObject()
        {
            return new DialServiceClient();
        }

        protected override DialServiceClient CreateProxyObject(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress address)
        {
            return new DialServiceClient(binding, address);
        }

        #region IDialService implementation
        [System.Diagnostics.DebuggerNonUserCode]
        public bool KeepAlive()
        {
            bool keepAlive = false;
            try
            {
                // Any failure, including a faulted channel, yields false and recreates the proxy
                // so the next call starts on a fresh channel.
                keepAlive = ServiceProxy.KeepAlive();
            }
            catch (System.Exception)
            {
                // The exception is not rethrown; callers see only a false result.
                ResetProxy();
            }
            return keepAlive;
        }
        #endregion
    }
}
