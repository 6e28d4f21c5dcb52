using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using sydeTix.EventSDK;

namespace sydeTix.ClientUtilitySDK
{
    /// <summary>
    /// Factory class to encasulate the proxy to the Client Utility service
    /// </summary>
    public class ClientUtilityFactory : BaseProxyFactory<ClientServiceClient, IClientService>
    {
        /// <summary>
        /// Static constructor to set the singleton instance
        /// </summary>
        static ClientUtilityFactory()
        {
            // The static constructor runs once per AppDomain, before Instance is first read.
            Instance = new ClientUtilityFactory();
        }

        /// <summary>
        /// Hidden constructor to prevent object creation
        /// </summary>
        protected ClientUtilityFactory() : base(@"net.pipe://localhost/Mobility_ClientUtilityService/ClientService")
        {
            // Registering here ties the keep-alive check to the single instance the static
            // constructor creates, so the callback is registered once for the process unless a
            // subclass creates more instances.
            EventManager.Instance.RegisterKeepAlive(KeepAlive);
        }

        /// <summary>
        /// Singleton instance of the Client Utility service proxy
        /// </summary>
        public static ClientUtilityFactory Instance { get; private set; }

        /// <summary>
        /// Implementation to instance an object of ClientServiceClient
        /// </summary>
        /// <returns></returns>
        protected override ClientServiceClient CreateProxyObject()
        {
            return new ClientServiceClient();
        }

        /// <summary>
        /// Implementation to instance an object of ClientServiceClient
        /// </summary>
        /// <param name="binding">Binding</param>
        /// <param name="address">Endpoint address</param>
        /// <returns>ClientServiceClient</returns>
        protected override ClientServiceClient CreateProxyObject(Binding binding, EndpointAddress address)
        {
            return new ClientServiceClient(binding, address);
        }

        /// <summary>
        /// Keep alive function for our proxy
        /// </summary>
        /// <returns>true/false</returns>
        [DebuggerNonUserCode]
        public bool KeepAlive()
        {
            // Stays false unless the service answers, so any failure reports the connection as
            // dead.
            bool bReturnValue = false;
            try
            {
                bReturnValue = ServiceProxy.KeepAlive();
            }
            catch (Exception)
            {
                // Any exception from the call resets the proxy instead of propagating, so the next
                // use builds a fresh connection rather than reusing a faulted channel.
                ResetProxy();
            }

            return bReturnValue;
        }
    }
}
