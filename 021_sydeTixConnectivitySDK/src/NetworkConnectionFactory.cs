/*
 * Supplies the proxy for the connectivity service. A single factory, created in the static
 * constructor, is exposed through Instance. Its base is given a named-pipe address on the local
 * machine. Its KeepAlive is registered with EventManager as a callback.
 */
using System;

using sydeTix.EventSDK;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace sydeTix.ConnectivitySDK
{
    internal class NetworkConnectionFactory : BaseProxyFactory<ConnectivityServiceClient, IConnectivityService>
    {
        static NetworkConnectionFactory()
        {
            Instance = new NetworkConnectionFactory();
        }

        /// <summary>
        /// Registering in the constructor means the callback is handed to EventManager as soon as
        /// the static constructor runs.
        /// </summary>
        protected NetworkConnectionFactory() : base("net.pipe://localhost/Mobility_ConnectivityService/ConnectivityService")
        {
            EventManager.Instance.RegisterKeepAlive(this.KeepAlive);
        }

        public static NetworkConnectionFactory Instance { get; private set; }

        protected override ConnectivityServiceClient CreateProxyObject()
        {
            return (new ConnectivityServiceClient());
        }

        protected override ConnectivityServiceClient CreateProxyObject(Binding binding, EndpointAddress address)
        {
            return (new ConnectivityServiceClient(binding, address));
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public bool KeepAlive()
        {
            // Stays false both when the service answers false and when the call throws; only the
            // exception path resets the proxy.
            bool result = false;
            try
            {
                result = ServiceProxy.KeepAlive();
            }
            catch (Exception)
            {
                // The exception is discarded after the reset, so callers see only the false
                // result.
                ResetProxy();
            }
            return result;
        }
    }
}
