/*
 * Supplies the single proxy factory that NetworkProvider reaches through Instance, building WCF
 * clients for the network service on a local named-pipe endpoint.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using sydeTix.EventSDK;

namespace sydeTix.NetworkSDK
{
    public class NetworkProviderFactory : BaseProxyFactory<NetworkServiceClient, INetworkService>
    {

        static NetworkProviderFactory()
        {
            Instance = new NetworkProviderFactory();
        }

        protected NetworkProviderFactory() : base("net.pipe://localhost/Mobility_NetworkService/NetworkService")
        {
            // Hooks KeepAlive into the event manager as soon as the singleton is built.
            EventManager.Instance.RegisterKeepAlive(KeepAlive);
        }

        public static NetworkProviderFactory Instance { get; private set; }

        protected override NetworkServiceClient CreateProxyObject()
        {
            return new NetworkServiceClient();
        }

        protected override NetworkServiceClient CreateProxyObject(Binding binding, EndpointAddress address)
        {
            return new NetworkServiceClient(binding, address);
        }

        /// <summary>
        /// Any exception from the service leads to ResetProxy and false; the attribute stops the
        /// debugger's Just My Code from breaking here.
        /// </summary>
        [DebuggerNonUserCode]
        public Boolean KeepAlive()
        {
            bool retVal = false;
            try
            {
                retVal = base.ServiceProxy.KeepAlive();
            }
            catch (Exception)
            {
                ResetProxy();
            }
            return retVal;
        }
    }
}
