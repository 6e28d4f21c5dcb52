/*
 * Builds the named-pipe client proxy for the local device service and exposes one shared factory
 * instance. Construction registers a keep-alive check with the event manager, and both proxy
 * overloads pass through one helper that sets the operation timeout.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using sydeTix.ClientDefinitions;
using sydeTix.Logger;
using sydeTix.EventSDK;

namespace sydeTix.DeviceSDK
{
    internal class DeviceServiceFactory : BaseProxyFactory<DeviceServiceClient, IDeviceService>
    {
        /// <summary>
        /// The static constructor creates the shared instance once, so the keep-alive registration
        /// in the instance constructor also happens once.
        /// </summary>
        static DeviceServiceFactory()
        {
            Instance = new DeviceServiceFactory();
        }

        protected DeviceServiceFactory()
            : base("net.pipe://localhost/Mobility_DeviceService/DeviceService")
        {
            EventManager.Instance.RegisterKeepAlive(KeepAlive);
        }

        public static DeviceServiceFactory Instance { get; private set; }


        protected override DeviceServiceClient CreateProxyObject()
        {
            return SetOperationTimeout(new DeviceServiceClient());
        }

        protected override DeviceServiceClient CreateProxyObject(Binding binding, EndpointAddress address)
        {
            return SetOperationTimeout(new DeviceServiceClient(binding, address));
        }

        private static DeviceServiceClient SetOperationTimeout(DeviceServiceClient serviceProxy)
        {
            // 3.1 minutes is 186 seconds per service call.
            serviceProxy.InnerChannel.OperationTimeout = TimeSpan.FromMinutes(3.1);
            return serviceProxy;
        }
        #region Keep Alive Overrides
        [System.Diagnostics.DebuggerNonUserCode]
        public bool KeepAlive()
        {
            bool isSuccessful = false;

            try
            {
                isSuccessful = ServiceProxy.KeepAlive();
            }
            catch (Exception)
            {
                // Any exception resets the proxy and reports false instead of throwing to the
                // keep-alive caller.
                ResetProxy();
            }
            return isSuccessful;
        } 
        #endregion
    }
}
