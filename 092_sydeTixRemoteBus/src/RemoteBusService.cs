/*
 * Hosts one service instance per client session, with all sessions sharing one static subscription
 * manager and one static session cache. Connect checks the caller and records the session, keeping
 * the returned id on the instance; every later operation looks up its details by that id, and
 * Dispose drops the session's subscriptions and then its cache entry. The static PublishMessage
 * pushes a message to each subscribed session over its callback channel, and BusServiceShutdown
 * notifies and closes every cached session. InvokeEPCmd is the path by which the subscription
 * manager runs external registration commands.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;

namespace sydeTix.RemoteBus
{
    /// <summary>
    /// PerSession ties each instance, and so sessionContextId, to one client channel; Reentrant
    /// keeps an instance single-threaded but releases it during outgoing calls such as callbacks.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public sealed class RemoteBusService : IRemoteBusService, IDisposable
    {
        /// <summary>
        /// Static so that every session instance sees the same subscriptions and sessions; the
        /// static publish, shutdown and listing helpers reach sessions only through these.
        /// </summary>
        private static readonly SubscriptionManager subscriptionManager;
        private static readonly SessionContextCache sessionContextCache;
        private static IAppLog log;

        /// <summary>
        /// Id issued by the cache in Connect; it stays 0 until Connect has run, and every instance
        /// member uses it to find this session's details.
        /// </summary>
        private int sessionContextId;

        /// <summary>
        /// Kept in the session's cached details rather than on the instance, because static
        /// PublishMessage reads it from there to choose sync or one-way delivery.
        /// </summary>
        public bool IsSynchronousCallback
        {
            get
            {
                var scd = sessionContextCache.GetSessionContextDetail(sessionContextId);
                return scd.IsSynchronousCallback;
            }
            set
            {
                var scd = sessionContextCache.GetSessionContextDetail(sessionContextId);
                scd.IsSynchronousCallback = value;
            }
        }

        #region Constructor
        // Static Constructor
        static RemoteBusService()
        {
            // Runs once before the first instance, so the shared cache, manager and log exist
            // before any session connects.
            subscriptionManager = new SubscriptionManager();
            sessionContextCache = new SessionContextCache();
            AppLog.Initialize(@"BusPlugins.log");
            log = new AppLog(@"RemoteBus: ");
        }

        public RemoteBusService()
        {
            log.Info("RemoteBusService Constructor called.");
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Removes every subscription first, which may unregister messages left with no subscriber,
        /// and only then drops the session from the cache.
        /// </summary>
        public void Dispose()
        {
            var scd = sessionContextCache.GetSessionContextDetail(sessionContextId);
            subscriptionManager.Unsubscribe(scd.SessionContext);
            sessionContextCache.Remove(scd.SessionId);
            log.Info("RemoteBusService Dispose called for SessionId: {0} (ProcessId: {1} ProcessName: {2}", scd.SessionId, scd.ProcessId, scd.ProcessName);
            log.Flush();
        }
        #endregion

        #region Connect
        public void Connect(int processId, string processName)
        {
            // Accepts only callers running as the same Windows account as this service process;
            // any other user gets a fault.
            if (ServiceSecurityContext.Current.WindowsIdentity.User != WindowsIdentity.GetCurrent().User)
            {
                throw new FaultException("Unauthorized WindowsIdentity.", new FaultCode("UnauthorizedWindowsIdentity"));
            }

            // Counts sessions already cached for this process id, so a tenth session is accepted
            // and an eleventh is refused while ten remain.
            if (sessionContextCache.ProcessIdSessionCount(processId) >= 10)
            {
                throw new FaultException("Process exceeded maximum connection count.", new FaultCode("MaxProcessConnectionCountReached"));
            }

            // The cache returns the existing id if this OperationContext was already added, so a
            // repeated Connect on the same context reuses it.
            sessionContextId = sessionContextCache.Add(OperationContext.Current, processId, processName);
            log.Info("Connect: SessionId: {0} ProcessId: {1} ProcessName: {2} ConcurrencyCount: {3}", sessionContextId, processId, processName, sessionContextCache.ProcessIdSessionCount(processId));
        }
        #endregion

        #region Subscribe
        public bool Subscribe(string busMessage)
        {
            var scd = sessionContextCache.GetSessionContextDetail(sessionContextId);
            // The counts taken before and after are only logged; the result comes from the manager
            // unchanged.
            var oldCount = subscriptionManager.GetSubscriptionCount(scd.SessionContext);
            var result = subscriptionManager.Subscribe(scd.SessionContext, busMessage);
            var newCount = subscriptionManager.GetSubscriptionCount(scd.SessionContext);
            log.Info("Subscribe: SessionId: {0} Message: {1} Result: {2} OldCount: {3} NewCount: {4}", scd.SessionId, busMessage, result, oldCount, newCount);
            return result;
        }
        #endregion

        #region GetSubscriptions
        public string[] GetSubscriptions()
        {
            var scd = sessionContextCache.GetSessionContextDetail(sessionContextId);
            return subscriptionManager.GetSubscriptions(scd.SessionContext);
        }
        #endregion

        #region Unsubscribe
        public bool Unsubscribe()
        {
            var scd = sessionContextCache.GetSessionContextDetail(sessionContextId);
            var oldCount = subscriptionManager.GetSubscriptionCount(scd.SessionContext);
            var result = subscriptionManager.Unsubscribe(scd.SessionContext);
            var newCount = subscriptionManager.GetSubscriptionCount(scd.SessionContext);
            log.Info("Unsubscribe: SessionId: {0} OldCount: {1} NewCount: {2} Result: {3}", scd.SessionId, oldCount, newCount, result);
            return result;
        }

        public bool Unsubscribe(string busMessage)
        {
            var scd = sessionContextCache.GetSessionContextDetail(sessionContextId);
            var oldCount = subscriptionManager.GetSubscriptionCount(scd.SessionContext);
            var result = subscriptionManager.Unsubscribe(scd.SessionContext, busMessage);
            var newCount = subscriptionManager.GetSubscriptionCount(scd.SessionContext);
            log.Info("Unsubscribe: SessionId: {0} BusMessage: {1} OldCount: {2} NewCount: {3} Result: {4}", scd.SessionId, busMessage, oldCount, newCount, result);
            return result;
        }
        #endregion


        #region Helper Methods

        /// <summary>
        /// Runs a command through the shared proxy and returns its text output; any result code
        /// other than zero is raised as EPCmdException, which the subscription manager catches to
        /// report failure as false.
        /// </summary>
        internal static string InvokeEPCmd(string command)
        {
            string cmdResult = String.Empty;
            int result = EPCmdProxy.Instance.ExecuteEPCmd(command, out cmdResult);

            const int cEP_OK = 0;

            switch (result)
            {
                case cEP_OK:
                    return cmdResult;
                default:
                    throw new EPCmdException(String.Format("Unknown EPCmd result code: {0}", result));
            }
        }

        /// <summary>
        /// Walks a snapshot of cached contexts; an open channel receives the terminating shutdown
        /// callback and is then closed, and any other channel is aborted.
        /// </summary>
        public static void BusServiceShutdown()
        {
            foreach (var context in sessionContextCache.SessionContexts)
            {
                var callbackChannel = context.GetCallbackChannel<IRemoteBusServiceCallbacks>();
                var channel = (ICommunicationObject)callbackChannel;
                try
                {
                    if (channel.State == CommunicationState.Opened)
                    {
                        callbackChannel.OnBusServiceShutdown();
                        channel.Close();
                    }
                    else
                    {
                        channel.Abort();
                    }
                }
                catch (CommunicationException)
                {
                    channel.Abort();
                }
                catch (TimeoutException)
                {
                    channel.Abort();
                }
                catch (Exception)
                {
                    // Unexpected errors still abort this channel but then propagate, ending the
                    // loop for the remaining sessions.
                    channel.Abort();
                    throw;
                }
            }
        }

        /// <summary>
        /// Subscribers come back as a copied array, so subscriptions changing during delivery do
        /// not disturb the loop.
        /// </summary>
        public static void PublishMessage(string busMessage)
        {
            foreach (var context in subscriptionManager.GetSubscribers(busMessage))
            {
                var callbackChannel = context.GetCallbackChannel<IRemoteBusServiceCallbacks>();
                var channel = (ICommunicationObject)callbackChannel;
                try
                {
                    SessionContextDetail scd;
                    // A context that is subscribed but no longer in the cache, or whose channel is
                    // not open, is skipped without any callback.
                    if (channel.State == CommunicationState.Opened && sessionContextCache.TryGetSessionContextDetail(context, out scd))
                    {
                        // Sync waits for the client to reply, one-way does not; either way the
                        // session's callback count rises and its last-activity time is refreshed.
                        if (scd.IsSynchronousCallback)
                        {
                            callbackChannel.OnBusMessageSync(busMessage);
                        }
                        else
                        {
                            callbackChannel.OnBusMessageOneWay(busMessage);
                        }
                        scd.IncrementCallbackCount();
                    }
                }
                catch (CommunicationException)
                {
                    // Communication and timeout failures abort only this channel, and delivery
                    // continues with the next subscriber.
                    channel.Abort();
                }
                catch (TimeoutException)
                {
                    channel.Abort();
                }
                catch (Exception)
                {
                    channel.Abort();
                    throw;
                }
            }
        }

        public static int GetSessionCount()
        {
            return sessionContextCache.Count;
        }

        /// <summary>
        /// Produces one padded text line per cached session; Idle is the time since the last
        /// delivered callback, or since connection if none was delivered.
        /// </summary>
        public static string GetSessionList()
        {
            var sb = new StringBuilder();
            foreach (var sessionContext in sessionContextCache.SessionContextDetails)
            {
                sb.AppendFormat("SessionId: {0,-6}  ProcessId: {1,-12}  IsSynchronousCallback: {2,-5}  CallBackCount: {3,-4}  Subscriptions: {4,-2}  Connected: {5:G}  Idle: {6:dd\\.hh\\:mm\\:ss\\.fff}  ProcessName: {7,-20}", sessionContext.SessionId, sessionContext.ProcessId, sessionContext.IsSynchronousCallback, sessionContext.CallbackCount, subscriptionManager.GetSubscriptionCount(sessionContext.SessionContext), sessionContext.Connected, DateTime.Now - sessionContext.LastActivity, sessionContext.ProcessName);
                sb.AppendLine();
            }
            return sb.ToString();
        }
        #endregion
    }
}
