/*
 * Queries the service's EnumServiceStatus over a local named pipe and turns connection failures
 * into a status value instead of an exception. ServiceStatusServiceFactory gives BaseProxyFactory
 * the pipe address and two timeouts and builds ServiceStatusService proxies. ServiceStatusMgr
 * creates one proxy per query, calls GetServiceStatus and disposes it.
 */
namespace sydeTix.ClientUtilitySDK
{
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    using sydeTix.Constants;
    using sydeTix.EventSDK;

    public class ServiceStatusServiceFactory : BaseProxyFactory<ServiceStatusService, IServiceStatusService>
    {
        /// <summary>
        /// The two TimeSpan arguments, 30 s and 10 s, are handed to BaseProxyFactory, whose use of
        /// them is defined there.
        /// </summary>
        protected ServiceStatusServiceFactory()
            : base("net.pipe://localhost/Mobility_ServiceStatusService/ServiceStatusService",
            TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(10))
        {
        }

        /// <summary>
        /// Returns a new factory on every access, with nothing cached, so each status query builds
        /// its own factory.
        /// </summary>
        public static ServiceStatusServiceFactory Instance
        {
            get
            {
                return new ServiceStatusServiceFactory();
            }
        }

        /// <summary>
        /// These overrides supply the concrete proxy type to the generic BaseProxyFactory; the
        /// second builds it on an explicit binding and address.
        /// </summary>
        protected override ServiceStatusService CreateProxyObject()
        {
            return new ServiceStatusService();
        }

        protected override ServiceStatusService CreateProxyObject(Binding binding, EndpointAddress address)
        {
            return new ServiceStatusService(binding, address);
        }
    }

    public sealed class ServiceStatusMgr : IServiceStatusMgr
    {
        [DebuggerNonUserCode]
        public EnumServiceStatus GetServiceStatus()
        {
            // Stays UnKnown when no endpoint is found or on any error other than a timeout.
            EnumServiceStatus status = EnumServiceStatus.UnKnown;
            string msg;

            try
            {
                // The using statement sits inside the try block, so exceptions thrown while
                // disposing the proxy land in the same catch blocks below.
                using (var clientProxy = ServiceStatusServiceFactory.Instance.CreateServiceProxy())
                {
                    status = clientProxy.GetServiceStatus();
                }
            }
            catch (EndpointNotFoundException excep)
            {
                // Nothing listens on the pipe, so the status stays UnKnown.
                _log.Error("Service is not running: {0}: {1}", excep.GetType().FullName, excep.Message);
            }
            catch (System.TimeoutException excep)
            {
                // A timeout means an endpoint answered the connection but not in time, so the
                // status is reported as Initializing rather than UnKnown.
                status = EnumServiceStatus.Initializing;
                _log.Error("Service is running though: {0}: {1}", excep.GetType().FullName, excep.Message);
            }
            catch (System.Exception excep)
            {
                msg = excep.Message;

                if (excep.InnerException != null)
                {
                    // Example: an outer message "outer" with an inner InvalidOperationException
                    // "x" becomes "outer ---> System.InvalidOperationException: x".
                    msg += string.Format(" ---> {0}: {1}", excep.InnerException.GetType().FullName, excep.InnerException.Message);
                }

                _log.Info("{0}: {1}", excep.GetType().FullName, msg);
            }

            return status;
        }
        /// <summary>
        /// Static, so all ServiceStatusMgr instances share one logger.
        /// </summary>
        private static readonly sydeTix.Logger.IAppLog _log = new sydeTix.Logger.AppLog("", true);
    }

    [DebuggerStepThrough]
    public class ServiceStatusService : ClientBase<IServiceStatusService>, IServiceStatusService
    {
        public ServiceStatusService()
        {
        }

        public ServiceStatusService(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public ServiceStatusService(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServiceStatusService(string endpointConfigurationName, EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServiceStatusService(Binding binding, EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Forwards to the channel that ClientBase opens on first use; timeouts and connection
        /// errors surface to ServiceStatusMgr.
        /// </summary>
        public EnumServiceStatus GetServiceStatus()
        {
            return Channel.GetServiceStatus();
        }
    }
}
