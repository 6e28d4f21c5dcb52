/*
 * Hosts RemoteBusService over a local named-pipe endpoint for as long as a plugin instance lives,
 * and offers static entry points that forward to the service's static members. The static
 * constructor sets up a shared log before any other member runs. The instance constructor opens
 * the host, and Dispose shuts the bus service down and then closes the host. The host is held in a
 * static field, so constructing a second instance overwrites the reference to the first host.
 */
using System;
using System.Text;
using System.ServiceModel;
using sydeTix.Logger;

namespace sydeTix.RemoteBus
{
    public sealed class RemoteBusPlugin : IDisposable
    {
        private static readonly object _syncRoot = new object();
        private static ServiceHost serviceHost;
        private static IAppLog log;

        static RemoteBusPlugin()
        {
            // Runs once per type before first use, so the static entry points can log even when no
            // instance has been constructed.
            AppLog.Initialize("BusPlugins.log", (LogWriterParamOverrides)null);
            log = new AppLog("RemoteBus: ", true);
        }

        public RemoteBusPlugin()
        {
            log.Info("RemoteBusPlugin Constructor called.");

            serviceHost = new ServiceHost(typeof(RemoteBusService));

            // A throttling behavior already present from configuration is reused, and one is added
            // otherwise, so the limit of 20 sessions applies either way.
            var throttleBehavior = serviceHost.Description.Behaviors.Find<System.ServiceModel.Description.ServiceThrottlingBehavior>();
            if (throttleBehavior == null)
            {
                throttleBehavior = new System.ServiceModel.Description.ServiceThrottlingBehavior();
                serviceHost.Description.Behaviors.Add(throttleBehavior);
            }
            throttleBehavior.MaxConcurrentSessions = 20;

            // A ReceiveTimeout of TimeSpan.MaxValue keeps idle sessions open without limit, while
            // sends time out after three minutes and open and close after five seconds.
            NetNamedPipeBinding binding = new NetNamedPipeBinding
            {
                ReceiveTimeout  = TimeSpan.MaxValue, 
                SendTimeout  = new TimeSpan(0, 0, 3, 0),
                OpenTimeout  = new TimeSpan(0, 0, 0, 5),
                CloseTimeout = new TimeSpan(0, 0, 0, 5)
            };
            serviceHost.AddServiceEndpoint(typeof(IRemoteBusService), binding, "net.pipe://localhost/sydeTix.RemoteBusService");

            // If opening fails, the error is logged, the host is aborted, and the exception is
            // rethrown, so the constructor never returns an instance with a failed host.
            try
            {
                serviceHost.Open();
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                log.Error("ServiceHost.Open(): {0}", ce.Message);
                serviceHost.Abort();
                throw;
            }
            catch (TimeoutException te)
            {
                log.Error("ServiceHost.Open(): {0}", te.Message);
                serviceHost.Abort();
                throw;
            }
            catch (Exception ex)
            {
                log.Error("ServiceHost.Open(): {0}", ex.Message);
                serviceHost.Abort();
                throw;
            }
        }

        /// <summary>
        /// Writes nothing to outputStr and always returns 0.
        /// </summary>
        public static int GetInfo(string parameter, ref StringBuilder outputStr)
        {
            log.Info( "GetInfo called.");
            return 0;
        }

        public static int PublishMessage(string parameter, ref StringBuilder outputStr)
        {
            log.Info("PublishMessage \"{0}\" called.", parameter);
            RemoteBusService.PublishMessage(parameter);
            return 0;
        }

        public static int GetSessionList(string parameter, ref StringBuilder outputStr)
        {
            log.Info("GetSessionList called.");
            // Appends instead of replacing, so any text already in outputStr stays in front of the
            // session list.
            outputStr.Append(RemoteBusService.GetSessionList());
            return 0;
        }

        public void Dispose()
        {
            log.Info("RemoteBusPlugin Dispose() called.");

            // The bus service is shut down before the host is closed.
            RemoteBusService.BusServiceShutdown();

            try
            {
                // Waits up to five seconds to close. Communication and timeout failures fall back
                // to Abort and are swallowed, while any other exception aborts and rethrows, which
                // skips log.Finish.
                serviceHost.Close(new TimeSpan(0,0,0,5));
            }
            catch (System.ServiceModel.CommunicationException)
            {
                serviceHost.Abort();
            }
            catch (TimeoutException)
            {
                log.Info("ServiceHost.Close() timed out.");
                serviceHost.Abort();
            }
            catch (Exception)
            {
                serviceHost.Abort();
                throw;
            }

            log.Finish();
        }
    }
}
