/*
 * Gives callers one in-process entry point to a remote connectivity service: most public methods
 * forward their arguments to NetworkConnectionFactory.Instance.ServiceProxy and turn the outcome
 * into a plain return value. Each forwarding method follows the same pattern. A first exception
 * triggers ReInitializeProxy; if the proxy is rebuilt, the call is tried exactly once more. A
 * second exception goes to HandleCommunicationException, and the method then falls back to a fixed
 * default such as false, null or an empty string. When the event source reports refresh mode 1,
 * SubscribeConnectionUpdates also starts a background loop on the shared static instance that
 * fetches reportable networks every seven seconds and dispatches them, until Dispose or
 * Uninitialize stops it.
 */
namespace sydeTix.ConnectivitySDK
{
    using sydeTix.ClientDefinitions;
    using sydeTix.Constants;
    using sydeTix.EventDispatchAndSink;
    using sydeTix.Logger;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using sydeTix.BasicStructs;

    public sealed class ConnectivityManager : IConnectivityManager
    {
        /// <summary>
        /// Read once in the static constructor and sent unchanged with every
        /// SetClientInitializedState call. Being static, it is the same for every object of this
        /// class in the process.
        /// </summary>
        private static readonly int _processId;
        /// <summary>
        /// Wakes the polling loop early and paces it otherwise: the loop waits on it for up to 7000
        /// ms, and Start and Dispose set it. Because it is created signaled and Start signals it
        /// again, the loop's first wait returns at once. Dispose closes it, and Start replaces a
        /// closed one with a new event.
        /// </summary>
        private AutoResetEvent _signal = new AutoResetEvent(true);
        /// <summary>
        /// A single static logger shared by every object of this class. It records the refresh
        /// mode, the start of polling and each proxy rebuild result.
        /// </summary>
        private static readonly AppLog _log = new AppLog(String.Empty, true);
        /// <summary>
        /// Makes fetch-and-dispatch runs that lock on the same object run one at a time. Without
        /// it, the polling thread and a subscribing caller could dispatch two snapshots in an
        /// interleaved order.
        /// </summary>
        private object _pollLock = new object();
        /// <summary>
        /// -1 means the refresh mode has not been read yet. It is filled lazily by the first
        /// subscription and then reused process-wide; only the value 1 turns polling on.
        /// Uninitialize does not reset it.
        /// </summary>
        private static int _refreshMode = -1;
        /// <summary>
        /// Holds the running polling thread, or null when no loop should run. Start installs it
        /// with an atomic compare-exchange and Dispose clears it with an atomic exchange. The loop
        /// in Continue exits as soon as this field stops referring to the loop's own thread.
        /// </summary>
        private Thread _networkPollingThread = null;
        /// <summary>
        /// The shared object that owns the polling loop. SubscribeConnectionUpdates,
        /// GetNetworksAndDispatch and Uninitialize go through it no matter which object they were
        /// called on, so there is at most one loop per process.
        /// </summary>
        private static ConnectivityManager _instance = null;

        /// <summary>
        /// Runs once, before first use of the type. Static field initializers, including the one
        /// that sets _instance to null, run before this body, so the assignment below is the one
        /// that remains.
        /// </summary>
        static ConnectivityManager()
        {
            // The Process object is disposed right after its Id is copied, so no process handle
            // outlives this constructor.
            using (var cp = Process.GetCurrentProcess())
            {
                _processId = cp.Id;
            }

            // Built after _processId is set, so any instance can use the process id from the
            // start.
            _instance = new ConnectivityManager();
        }

        /// <summary>
        /// Used to connect to a specific network
        /// </summary>
        /// <param name="network">Network to be connected</param>
        /// <param name="userInfo">Credentials to be used for connection</param>
        /// <param name="cookie">The cookie obtained from Login Call</param>
        /// <returns></returns>
        public bool Connect(CNetwork network, CUserInfo userInfo, CCookieInfo cookie, AuthenticationMethod authMethod)
        {
            // Template for most methods below. The first proxy call runs as is. Any exception
            // leads to one proxy rebuild and, if the rebuild succeeds, one retry. A rebuild that
            // fails returns false without passing the first exception anywhere. A retry that
            // throws is handed to HandleCommunicationException and also yields false.
            try
            {
                // Any value the proxy call returns is not read, so true here only means that one
                // of the two attempts returned without throwing, not that a connection was made.
                NetworkConnectionFactory.Instance.ServiceProxy.Connect(network, userInfo, cookie, authMethod);
            }
            catch (Exception ex)
            {
                // ReInitializeProxy returns false both when the factory refuses to rebuild and
                // when rebuilding throws, because it catches and logs that exception itself.
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.Connect(network, userInfo, cookie, authMethod);
                    }
                    catch (Exception exception)
                    {
                        // Only the exception from the retry reaches the factory's handler.
                        // Whatever the handler does, control then returns false here.
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }
            // Reached when either the first call or the retry completed without throwing.
            return true;
        }

        /// <summary>
        /// This API sets the flag if users chooses not to connect to the chosen network
        /// </summary>
        /// <param name="network"></param>
        /// <returns></returns>
        public bool PauseAutoConnect(CNetwork network)
        {
            // Same call, rebuild and retry scheme as Connect. The result says only whether the
            // pause request got through to the service, not whether the flag was set.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.PauseAutoConnect(network);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.PauseAutoConnect(network);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }
            return true;
        }

        /// <summary>
        /// The counterpart to PauseAutoConnect, but it takes no network argument. It returns true
        /// whenever one of the two attempts returns without throwing.
        /// </summary>
        public bool ResumeAutoConnect()
        {
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.ResumeAutoConnect();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.ResumeAutoConnect();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }
            return true;
        }
        /// <summary>
        /// Used to Connect to the network that has been marked as "preferred".If the connectivity engine is not in the "Logged-In"
        /// state,it marks that a AutoConnect event must occur when it next gets logged in.Otherwise,it starts the autoconnect
        /// process immediately
        /// </summary>
        /// <returns></returns>
        public bool AutoConnect()
        {
            // Whether the service acts immediately or defers the request is decided on the service
            // side. This wrapper reports only whether the request was delivered without an
            // exception.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.AutoConnect();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.AutoConnect();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }

            return true;
        }

        /// <summary>
        /// Forces an Auto-connect that is subject to the CND status
        /// </summary>
        /// <returns></returns>
        public bool ForceAutoConnect()
        {
            // Behaves like AutoConnect on this side: one rebuild and retry, and false on either
            // failure path. Whatever the service returns about the forced connection is not
            // examined.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.ForceAutoConnect();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.ForceAutoConnect();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }

            return true;
        }



        /// <summary>
        /// This API is used to disconnect from any network - whether LAN,PAN,WAN or WLAN
        /// </summary>
        /// <param name="network">The Network to which the user is currently connected</param>
        /// <param name="cookie">The cookie obtained from Login Call</param>
        /// <returns></returns>
        public bool Disconnect(CNetwork network, CCookieInfo cookie)
        {
            // The network and cookie are forwarded untouched. True means the proxy accepted the
            // call, not that the link was actually torn down.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.Disconnect(network, cookie);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.Disconnect(network, cookie);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }

            return true;
        }

        /// <summary>
        /// This API cancels the connection attempt that the Connectivity Manager is currently involved with.
        /// Either the user tried to Connect to a network or initiated an AutoConnect
        /// </summary>
        /// <param name="network">The network to which the user is currently trying to connect</param>
        /// <param name="cookie">the cookie obtained from Login Call</param>
        /// <returns></returns>
        public bool Cancel(CNetwork network, CCookieInfo cookie)
        {
            // Uses the same pattern as Disconnect. A false result means the request could not be
            // delivered; it does not say whether an attempt was in progress.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.Cancel(network, cookie);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.Cancel(network, cookie);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }

            return true;
        }

        /// <summary>
        /// <param name="network">The network to which the user is currently trying to connect</param>
        /// This API cancels the auth method new request query that the Connectivity Manager is currently giving to UI
        /// </summary>
        /// <param name="cookie">the cookie obtained from Login Call</param>
        /// <returns></returns>
        public bool CancelNewAuthenticationMethodRequest(CNetwork network, CCookieInfo cookie)
        {
            // Forwards the cancel request for a pending authentication-method query. It returns
            // false only when neither attempt got through.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.CancelNewAuthenticationMethodRequest(network, cookie);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.CancelNewAuthenticationMethodRequest(network, cookie);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }

            return true;
        }

        /// <summary>
        /// This API is used to determine whether to disconnect a network on its capabilities depending also upon the CND status after IsCNDEnabled
        /// Event has been raised
        /// </summary>
        /// <returns></returns>
        public bool AutoDisconnect()
        {
            // Takes no arguments, so the decision to disconnect rests entirely with the service.
            // The bool reflects only whether the call was delivered.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.AutoDisconnect();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.AutoDisconnect();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }

            return true;
        }
        /// <summary>
        /// Does not hand the engine state back. The bool tells only whether the request call
        /// completed without throwing.
        /// </summary>
        public bool RequestEngineState()
        {
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.RequestEngineState();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.RequestEngineState();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }

            return true;
        }
        /// <summary>
        /// This API is used to obtain a list of available networks (networks currently in network service cache)
        /// </summary>
        /// <param name="networks">Filled list containing the networks available in network service cache</param>
        /// <returns></returns>
        public bool GetAvailableNetworks(out List<CNetwork> networks)
        {
            // Unlike the bool methods above, the proxy's own result is returned here, so a clean
            // call can still yield false.
            bool retCode = false;
            // An out parameter has to be definitely assigned before it can be passed by ref below.
            // This line also sets the fallback: when neither attempt completes, networks stays
            // null unless a proxy call assigned it before throwing.
            networks = null;

            try
            {
                // The list comes back through the ref argument, which aliases the caller's out
                // variable, so no copy step follows.
                retCode = NetworkConnectionFactory.Instance.ServiceProxy.GetAvailableNetworks(ref networks);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retCode = NetworkConnectionFactory.Instance.ServiceProxy.GetAvailableNetworks(ref networks);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }

            return retCode;
        }

        /// <summary>
        /// Gets the current reportable networks through out parameter
        /// </summary>
        /// <param name="conEvt"></param>
        public void GetReportableNetworks(out CConnectivityEventArg conEvt)
        {
            // Sets the fallback for both failure paths. GetNetworksAndDispatch relies on a null
            // result to skip dispatching when the service could not be reached.
            conEvt = null;

            try
            {
                // The caller's out variable is passed straight through as out, so a successful
                // call fills it directly.
                NetworkConnectionFactory.Instance.ServiceProxy.GetReportableNetworks(out conEvt);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.GetReportableNetworks(out conEvt);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
        }

        /// <summary>
        /// This API is to be called to set username and password before invoking Connect API.This API doesn't start connection proces
        /// </summary>
        /// <param name="network"></param>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public bool SetCredential(CNetwork network, CUserInfo userInfo)
        {
            // Starts false and becomes true only right after a proxy call returns, so a rebuild
            // failure or a second exception leaves it false.
            var retVal = false;
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.SetCredential(network, userInfo);
                retVal = true;
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.SetCredential(network, userInfo);
                        retVal = true;
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// This API is used to set the Pre Shared Key for WPA2PSK type network
        /// </summary>
        /// <param name="key">The PSK passphrase has to be passed as string parameter</param>
        /// <param name="index">Currently only 0 Index is supported</param>
        /// <returns></returns>
        public bool SetPresharedkey(string key, int index)
        {
            // The key and index are forwarded unchanged. No check of the index or the passphrase
            // length happens on this side.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.SetPresharedkey(key, index);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.SetPresharedkey(key, index);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }

            return true;
        }
        /// <summary>
        /// This API is to be called to
        /// 1. Let Mobility Manager know whether to initiate Connectivity request or not in Personal Watching programmatically.
        /// In Corporate Watching Mode (Proactive CND Mode), it will be
        /// ignored.
        /// </summary>
        /// <param name="userConsent"></param>
        /// <returns></returns>
        public bool SetUserConsent(bool userConsent)
        {
            // Uses the same one-retry scheme. True means the consent value reached the service,
            // even if the service then ignores it in the mode described above.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.SetUserConsent(userConsent);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.SetUserConsent(userConsent);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }
            return true;
        }
        /// <summary>
        /// Subscribes for connection updates
        /// </summary>
        /// <param name="handler"></param>
        public void SubscribeConnectionUpdates(Action<CConnectivityEventArg> handler)
        {
            // The handler is registered before the immediate dispatch below, so it can receive the
            // first snapshot.
            MobilityEngineEventDispatcher.RegisterEvent(handler);
            // The refresh mode is queried only while it is still -1. Every later subscription
            // reuses the cached value. If the query itself returns -1, the next subscription asks
            // again.
            if (_refreshMode == -1)
            {
                // Goes to a separate event SDK singleton rather than the connectivity proxy, so
                // this read is not covered by the rebuild and retry logic.
                _refreshMode = EventSDK.EventManager.Instance.GetRefreshMode();
                _log.Info("RefreshMode = {0}", _refreshMode);
            }
            // In polling mode, every subscription fetches and dispatches at once, then calls Start
            // on the shared instance. Start's null check and compare-exchange keep repeated
            // subscriptions from creating a second loop.
            if (_refreshMode == 1)
            {
                GetNetworksAndDispatch();
                _log.Info("RefreshPollingMode is set. Starting network polling thread");
                _instance.Start();
            }
        }

        /// <summary>
        /// Unsubscribes for connection updates
        /// </summary>
        /// <param name="handler"></param>
        public void UnsubscribeConnectionUpdates(Action<CConnectivityEventArg> handler)
        {
            // Removes only the handler. The polling thread keeps running until Dispose or
            // Uninitialize stops it.
            MobilityEngineEventDispatcher.UnregisterEvent(handler);
        }
        /// <summary>
        /// Subscribes for connection update event
        /// </summary>
        /// <param name="handler"></param>
        public void SubscribeConnectionQualityEvent(Action<CConnectionQualityEventArg> handler)
        {
            // Quality events are registered without reading the refresh mode and without starting
            // polling.
            MobilityEngineEventDispatcher.RegisterEvent(handler);
        }

        /// <summary>
        /// Unsubscribes for connection update event
        /// </summary>
        /// <param name="handler"></param>
        public void UnsubscribeConnectionQualityEvent(Action<CConnectionQualityEventArg> handler)
        {
            // Only the dispatcher registration is affected; no proxy call is made.
            MobilityEngineEventDispatcher.UnregisterEvent(handler);
        }

        /// <summary>
        /// This API is used to retrieve whether WiFi personal networks are allowed by the administrator
        /// </summary>
        /// <returns></returns>
        public bool AllowPersonalWiFiNetworks()
        {
            // The fallback false is returned when neither attempt completes, so callers cannot
            // tell "not allowed" apart from "service unreachable".
            bool value = false;
            try
            {
                value = NetworkConnectionFactory.Instance.ServiceProxy.AllowPersonalWiFiNetworks();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        value = NetworkConnectionFactory.Instance.ServiceProxy.AllowPersonalWiFiNetworks();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// This API is used to retrieve whether WiFi adhoc networks are allowed by the administrator
        /// </summary>
        /// <returns></returns>
        public bool AllowAdhocWiFiNetworks()
        {
            // Same shape as AllowPersonalWiFiNetworks: the proxy's answer is returned, or false
            // after two failed attempts.
            bool value = false;
            try
            {
                value = NetworkConnectionFactory.Instance.ServiceProxy.AllowAdhocWiFiNetworks();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        value = NetworkConnectionFactory.Instance.ServiceProxy.AllowAdhocWiFiNetworks();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// This API is used to retrieve the desired campus permission level
        /// </summary>
        /// <returns></returns>
        public EnumCampusNetworksPermissionLevel GetCampusNetworksPermissionLevel()
        {
            // None is the value returned when neither call completes.
            EnumCampusNetworksPermissionLevel value = EnumCampusNetworksPermissionLevel.None;
            try
            {
                // The retry below is reached only if the proxy rebuild succeeds; a rebuild failure
                // keeps the None fallback.
                value = NetworkConnectionFactory.Instance.ServiceProxy.GetCampusNetworksPermissionLevel();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        value = NetworkConnectionFactory.Instance.ServiceProxy.GetCampusNetworksPermissionLevel();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// This API is used to retrieve whether network recommendations are allowed by the administrator
        /// </summary>
        /// <returns></returns>
        public bool AllowNetworkRecommendation()
        {
            // Returns the proxy's answer, or false when neither attempt completes.
            bool value = false;
            try
            {
                value = NetworkConnectionFactory.Instance.ServiceProxy.AllowNetworkRecommendation();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        value = NetworkConnectionFactory.Instance.ServiceProxy.AllowNetworkRecommendation();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Gets the Account Data corresponding to Admin Accounts
        /// </summary>
        /// <param name="cookie"></param>
        /// <returns></returns>
        public List<CAccountData> GetAdminAccounts(CCookieInfo cookie)
        {
            // On failure the result is null, not an empty list, so callers must check for null
            // before iterating.
            List<CAccountData> data = null;
            try
            {
                data = NetworkConnectionFactory.Instance.ServiceProxy.GetAdminAccounts(cookie);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        data = NetworkConnectionFactory.Instance.ServiceProxy.GetAdminAccounts(cookie);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// Gets the Account Data corresponding to a particular Account Name
        /// </summary>
        /// <param name="acctName"></param>
        /// <param name="cookie"></param>
        /// <returns></returns>
        public CAccountData GetAccount(string acctName, CCookieInfo cookie)
        {
            // Null means either that no account came back or that the service could not be
            // reached; the two cases are not told apart here.
            CAccountData acctData = null;
            try
            {
                acctData = NetworkConnectionFactory.Instance.ServiceProxy.GetAccount(acctName, cookie);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        acctData = NetworkConnectionFactory.Instance.ServiceProxy.GetAccount(acctName, cookie);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return acctData;
        }
        /// <summary>
        /// Saves the Account corresponding to a Account Info object
        /// </summary>
        /// <param name="acctInfo"></param>
        /// <param name="cookie"></param>
        /// <returns></returns>
        public bool SaveAccount(CAccountData acctInfo, CCookieInfo cookie)
        {
            // Returns straight from inside the try blocks. The final false covers a failed
            // rebuild, a failed retry, and also a false answer from the service.
            try
            {
                return NetworkConnectionFactory.Instance.ServiceProxy.SaveAccount(acctInfo, cookie);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkConnectionFactory.Instance.ServiceProxy.SaveAccount(acctInfo, cookie);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Gets the Directory Name from Corp Directory Plugin for a particular OrganizationID
        /// </summary>
        /// <param name="directoryID"></param>
        /// <param name="cookie"></param>
        /// <returns></returns>
        public string GetDirectoryAccount(string directoryID, CCookieInfo cookie)
        {
            // The empty-string fallback looks the same as an empty name returned by the service.
            string directoryName = string.Empty;
            try
            {
                directoryName = NetworkConnectionFactory.Instance.ServiceProxy.GetDirectoryAccount(directoryID, cookie);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        directoryName = NetworkConnectionFactory.Instance.ServiceProxy.GetDirectoryAccount(directoryID, cookie);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return directoryName;
        }
        /// <summary>
        /// Returns the account that should be used to evaluate capabilities, enforcements, logging policy, and
        /// associated data.
        /// If we are not in a dialup/wireless connection, the default account or the master account will be returned
        /// based upon what is set.
        /// 
        /// If we are in an account context connection, the account associated with the connection will be returned,
        /// associated with the cookie passed in.
        /// 
        /// If we are in the login context, the current user account will be returned.
        /// Account name will be an empty string if we couldn't find the active account.
        /// </summary>
        /// <param name="checkForACA">Specify for the API to check for ACA Info from the Corp Directory Plugin</param>
        /// <param name="cookie">Cookies using which to get Account Info, if GetActiveAccount is called. Can pass empty string</param>
        /// <returns>Account Name of the Master Account</returns>
        public string GetMasterAccountName(bool checkForACA, CCookieInfo cookie)
        {
            // Both arguments are forwarded unchanged. An empty string comes back either from the
            // service or as the fallback when both attempts fail.
            string masterAcnt = string.Empty;
            try
            {
                masterAcnt = NetworkConnectionFactory.Instance.ServiceProxy.GetMasterAccountName(checkForACA, cookie);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        masterAcnt = NetworkConnectionFactory.Instance.ServiceProxy.GetMasterAccountName(checkForACA, cookie);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return masterAcnt;
        }
        /// <summary>
        /// Gets the credentials in formatted encrypted manner
        /// </summary>
        /// <param name="authInfo"></param>
        /// <param name="popInfo"></param>
        /// <returns></returns>
        public bool GetFormattedCredentials(ref CAuthenticationInfo authInfo, CPopInfo popInfo)
        {
            // authInfo is passed by ref to the proxy, so a successful call can replace the
            // caller's object. After two failures it keeps its incoming value unless a proxy call
            // assigned it before throwing.
            bool retVal = false;
            try
            {
                retVal = NetworkConnectionFactory.Instance.ServiceProxy.GetFormattedCredentials(ref authInfo, popInfo);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkConnectionFactory.Instance.ServiceProxy.GetFormattedCredentials(ref authInfo, popInfo);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Gets the Encypted User Name and Password for a corresponding Acc Name
        /// </summary>
        /// <param name="AccName"></param>
        /// <param name="popInfo"></param>
        /// <returns></returns>
        public CAuthenticationInfo GetEncryptedUserNamePassword(string AccName, CPopInfo popInfo)
        {
            // Null is the fallback when neither attempt completes.
            CAuthenticationInfo authInfo = null;
            try
            {
                authInfo = NetworkConnectionFactory.Instance.ServiceProxy.GetEncryptedUserNamePassword(AccName, popInfo);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        authInfo = NetworkConnectionFactory.Instance.ServiceProxy.GetEncryptedUserNamePassword(AccName, popInfo);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return authInfo;
        }
        /// <summary>
        /// This API increments the Dialup counter + Wireless password counter in the iSEEL database. The usage is to be called once a dialer connect has been initiated
        /// </summary>
        public void IncrementDialerCounter()
        {
            // No result reaches the caller. A failure is visible only through
            // HandleCommunicationException, and only if the rebuild succeeded and the retry then
            // threw.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.IncrementDialerCounter();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.IncrementDialerCounter();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
        }
        /// <summary>
        /// Gets the current User Specified Id
        /// </summary>
        /// <param name="bPOPiSeelEnabled"></param>
        /// <returns></returns>
        public string GetUSID(bool bPOPiSeelEnabled)
        {
            // The flag is forwarded as given. The empty string doubles as the failure value.
            string usid = string.Empty;
            try
            {
                usid = NetworkConnectionFactory.Instance.ServiceProxy.GetUSID(bPOPiSeelEnabled);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        usid = NetworkConnectionFactory.Instance.ServiceProxy.GetUSID(bPOPiSeelEnabled);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return usid;
        }
        /// <summary>
        /// Gets the profile id
        /// </summary>
        /// <returns></returns>
        public string GetProfileId()
        {
            // Returns the service's profile id, or an empty string when neither attempt completes.
            string profileId = string.Empty;
            try
            {
                profileId = NetworkConnectionFactory.Instance.ServiceProxy.GetProfileId();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        profileId = NetworkConnectionFactory.Instance.ServiceProxy.GetProfileId();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return profileId;
        }
        /// <summary>
        /// Checks whether Dial is supported or not
        /// </summary>
        /// <returns></returns>
        public bool IsDialSupported()
        {
            // False stands for both "not supported" and "service unreachable".
            bool isSupported = false;
            try
            {
                isSupported = NetworkConnectionFactory.Instance.ServiceProxy.IsDialSupported();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        isSupported = NetworkConnectionFactory.Instance.ServiceProxy.IsDialSupported();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return isSupported;
        }
        /// <summary>
        /// Checks whether DSL is supported or not
        /// </summary>
        /// <returns></returns>
        public bool IsDSLSupported()
        {
            // Same shape as IsDialSupported, with false as the shared failure value.
            bool isSupported = false;
            try
            {
                isSupported = NetworkConnectionFactory.Instance.ServiceProxy.IsDSLSupported();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        isSupported = NetworkConnectionFactory.Instance.ServiceProxy.IsDSLSupported();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return isSupported;
        }

        /// <summary>
        /// Checks whether mobile broadband is supported or not
        /// </summary>
        /// <returns></returns>
        public bool IsMobileBroadbandSupported()
        {
            // Same shape as IsDialSupported; false is returned on either failure path.
            bool isSupported = false;
            try
            {
                isSupported = NetworkConnectionFactory.Instance.ServiceProxy.IsMobileBroadbandSupported();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        isSupported = NetworkConnectionFactory.Instance.ServiceProxy.IsMobileBroadbandSupported();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return isSupported;
        }
        /// <summary>
        /// To Obtain Dialer Id if Radio on
        /// </summary>
        public void ObtainDialerId()
        {
            // Fire-and-forget: nothing is returned, so callers can learn the outcome only through
            // IsDialerIdAvailable.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.ObtainDialerId();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.ObtainDialerId();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
        }
        /// <summary>
        /// Checks whether the dialer id is available or not
        /// </summary>
        /// <returns></returns>
        public bool IsDialerIdAvailable()
        {
            // Returns the service's answer, or false when neither attempt completes.
            bool availabillity = false;
            try
            {
                availabillity = NetworkConnectionFactory.Instance.ServiceProxy.IsDialerIdAvailable();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        availabillity = NetworkConnectionFactory.Instance.ServiceProxy.IsDialerIdAvailable();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return availabillity;
        }
        /// <summary>
        /// Gets the venue description
        /// </summary>
        /// <param name="venueDescription"></param>
        public void GetVenueDescription(out string venueDescription)
        {
            // Required before the ref pass below, since an out parameter must be definitely
            // assigned first. It also leaves the caller with null when neither attempt completes.
            venueDescription = null;
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.GetVenueDescription(ref venueDescription);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.GetVenueDescription(ref venueDescription);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
        }
        /// <summary>
        /// Continues to the paused campus connection attempt
        /// </summary>
        /// <returns></returns>
        public bool ContinuePausedCampusConnection(EnumCampusNetworkConnectionPausedReason reason)
        {
            // The pause reason is forwarded unchanged. False means the request never got through.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.ContinuePausedCampusConnection(reason);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.ContinuePausedCampusConnection(reason);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }

            return true;
        }
        /// <summary>
        /// Sets the Username and Password for the current campus network connection attempt.
        /// </summary>
        /// <returns></returns>
        public bool SetCampusNetworkCredential(CNetwork network, CUserInfo userInfo)
        {
            // Same scheme as SetCredential but reports through early returns. True means one
            // attempt finished without throwing.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.SetCampusNetworkCredential(network, userInfo);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.SetCampusNetworkCredential(network, userInfo);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }

            return true;
        }
        /// <summary>
        /// This API is used to check whether a media is user controlled or not and to check whether
        /// a user has enabled the media for connection.
        /// </summary>
        /// <param name="mediaType"></param>
        public bool GetMediaManagementEnabled(EnumMediaType mediaType, out bool isEnabled, out bool allowModify)
        {
            // All three results start at false. Each early exit, such as a null dictionary, a null
            // preference list or an unknown media type, leaves them that way.
            bool retVal = false;
            isEnabled = false;
            allowModify = false;

            // Makes its own service call with its own rebuild and retry. A null result, from
            // failure or from the service, means the media type is treated as not user controlled.
            var setting = GetUserControlledMedia();
            //check if this media type is user controlled
            if (setting != null)
            {
                // Fetched before the media type is looked up. If the preference list cannot be
                // read, the method returns false even for a user-controlled media type.
                var allowSetting = GetWirelessPreferences();
                if (allowSetting != null)
                {
                    // The result is whether the media type is a key in the dictionary. The stored
                    // bool becomes allowModify, and a missing key sets it to false.
                    retVal = setting.TryGetValue(mediaType, out allowModify);
                    if (retVal)
                    {
                        var mediaString = mediaType.ToString();
                        // Find returns the first matching preference, so if two entries share a
                        // name only the earlier one counts.
                        var allowConnection = allowSetting.Find(new Predicate<CClientPreference>((o) =>
                        {
                            // The name match is ordinal and case sensitive against the enum
                            // member's name, which is the same string SetMediaManagementEnabled
                            // writes.
                            return string.Equals(mediaString, o.PreferenceName, StringComparison.Ordinal);
                        }));
                        //First time enabled?
                        isEnabled = allowConnection == null || !object.Equals(allowConnection.PreferenceValue, "No");
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Sets the Wireless Preferences corresponding to Media type.
        /// </summary>
        /// <param name="mediaType"></param>
        /// <param name="isEnabled"></param>
        /// <returns></returns>
        public bool SetMediaManagementEnabled(EnumMediaType mediaType, bool isEnabled)
        {
            // Fails closed: it returns false when the media type is not user controlled, the
            // preferences cannot be read, modification is not allowed, or the save fails.
            bool retCode = false;
            bool allowModify, isEnabled_dummy;
            // Only allowModify is used from this call; the current enabled state is discarded.
            if (GetMediaManagementEnabled(mediaType, out isEnabled_dummy, out allowModify))
            {
                if (allowModify)
                {
                    // Writes a single preference named after the enum member, with the value "Yes"
                    // or "No". The reader treats only an exact "No" as disabled, so these two
                    // values round-trip. Example: passing false stores "No", and a later
                    // GetMediaManagementEnabled sets isEnabled to false.
                    retCode = SetWirelessPreferences(new List<CClientPreference> { new CClientPreference(mediaType.ToString(), isEnabled ? "Yes" : "No") });
                }
            }
            return retCode;
        }
        /// <summary>
        /// Maps each user-controlled media type to whether the user may modify it. Null is returned
        /// when neither attempt completes.
        /// </summary>
        private Dictionary<EnumMediaType, bool> GetUserControlledMedia()
        {
            Dictionary<EnumMediaType, bool> retCode = null;
            try
            {
                retCode = NetworkConnectionFactory.Instance.ServiceProxy.GetUserControlledMedia();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retCode = NetworkConnectionFactory.Instance.ServiceProxy.GetUserControlledMedia();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return retCode;
        }
        /// <summary>
        /// Returns the service's list directly from inside the try blocks. Null after both failures
        /// is what GetMediaManagementEnabled checks for.
        /// </summary>
        private List<CClientPreference> GetWirelessPreferences()
        {
            try
            {
                return NetworkConnectionFactory.Instance.ServiceProxy.GetWirelessPreferences();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkConnectionFactory.Instance.ServiceProxy.GetWirelessPreferences();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the proxy's own bool, or false when neither attempt completes.
        /// </summary>
        private bool SetWirelessPreferences(List<CClientPreference> clientPreferences)
        {
            bool retCode = false;
            try
            {
                retCode = NetworkConnectionFactory.Instance.ServiceProxy.SetWirelessPreferences(clientPreferences);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retCode = NetworkConnectionFactory.Instance.ServiceProxy.SetWirelessPreferences(clientPreferences);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return retCode;
        }
        /// <summary>
        /// Reports the initialized state of the client for the current process
        /// </summary>
        /// <param name="isInitialized"></param>
        public void SetClientInitializedState(bool isInitialized)
        {
            // Sends the process id captured in the static constructor along with the flag. Nothing
            // is returned, so failures reach only the communication handler.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.SetClientInitializedState(_processId, isInitialized);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.SetClientInitializedState(_processId, isInitialized);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
        }

        /// <summary>
        /// This API is the interface to create an Application Record and trigger it to be sent to the comm server on the next available occasion. The connectivity manager will pull all the fields/flags on its own.
        /// </summary>
        /// <param name="xmlAppRecordString"></param>
        public void CreateApplicationRecord(String xmlAppRecordString)
        {
            // The XML string is forwarded as is. This wrapper performs no parsing or validation.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.CreateApplicationRecord(xmlAppRecordString);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.CreateApplicationRecord(xmlAppRecordString);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
        }
        /// <summary>
        /// This API is the interface to create an EventAudit   Record and trigger it to be sent to the comm server on the next available occasion. The connectivity manager will pull all the fields/flags on its own.
        /// </summary>
        /// <param name="xmlEventAuditRecordString"></param>
        public void CreateEvenAuditRecord(String xmlEventAuditRecordString)
        {
            // Same forwarding as CreateApplicationRecord, through the audit-record call on the
            // proxy.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.CreateEvenAuditRecord(xmlEventAuditRecordString);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.CreateEvenAuditRecord(xmlEventAuditRecordString);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
        }
        /// <summary>
        /// API used to do a fast check on whether the device is connected to any sort of networ
        /// </summary>
        /// <returns></returns>
        public string TestAmIOn(string verboseMode)
        {
            // The verbose-mode string is forwarded unchanged. The empty string below is the only
            // signal that neither attempt completed.
            try
            {
                return NetworkConnectionFactory.Instance.ServiceProxy.TestAmIOn(verboseMode);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkConnectionFactory.Instance.ServiceProxy.TestAmIOn(verboseMode);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// API used to verify availability of Corporate Network on a persistent basis(should return "ON" always) or on a session basis (should return "ON" only when a dial/VPN connection is active)
        /// </summary>
        /// <param name="verboseMode"></param>
        /// <returns></returns>
        public string TestCND(string verboseMode)
        {
            // Same shape as TestAmIOn: it returns the service's text or an empty string.
            try
            {
                return NetworkConnectionFactory.Instance.ServiceProxy.TestCND(verboseMode);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkConnectionFactory.Instance.ServiceProxy.TestCND(verboseMode);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// API to run a quality test on Corporate Servers including Web, VPN Gateway, PAC file, CDS etc. The server types,their URLs are passed down as selected.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public string TestServers(string parameters)
        {
            // The parameter string goes to the service untouched, and the service's text result is
            // returned verbatim.
            try
            {
                return NetworkConnectionFactory.Instance.ServiceProxy.TestServers(parameters);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkConnectionFactory.Instance.ServiceProxy.TestServers(parameters);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Gets all available provisioned networks as a string
        /// </summary>
        /// <returns></returns>
        public string GetAvailableProvisionedNetworksStr()
        {
            // Returns the service's string, or an empty string when neither attempt completes.
            try
            {
                return NetworkConnectionFactory.Instance.ServiceProxy.GetAvailableProvisionedNetworksStr();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkConnectionFactory.Instance.ServiceProxy.GetAvailableProvisionedNetworksStr();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Gets all available networks as a string
        /// </summary>
        /// <returns></returns>
        public string GetAllNetworksStr()
        {
            // Same fallback as GetAvailableProvisionedNetworksStr, through the proxy's
            // all-networks call.
            try
            {
                return NetworkConnectionFactory.Instance.ServiceProxy.GetAllNetworksStr();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkConnectionFactory.Instance.ServiceProxy.GetAllNetworksStr();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// This API is used to connect to a given network.
        /// </summary>
        /// <param name="networkName"></param>
        public void ConnectToNetwork(string networkName)
        {
            // Connects by name rather than by CNetwork. Nothing is returned, so callers cannot see
            // whether the request was delivered.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.ConnectToNetwork(networkName);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.ConnectToNetwork(networkName);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
        }
        /// <summary>
        /// Reports delivery rather than a service answer. Starts true, drops to false on the first
        /// exception, and goes back to true only when the retry completes. Example: first call
        /// throws and rebuild fails, so the result is false.
        /// </summary>
        public bool CreateUserAcceptanceRecord(EnumUserAcceptanceSource source, EnumUserAccepted userAccepted)
        {
            bool isUserAcceptanceSaved = true;
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.CreateUserAcceptanceRecord(source, userAccepted);
            }
            catch (Exception ex)
            {
                isUserAcceptanceSaved = false;
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.CreateUserAcceptanceRecord(source, userAccepted);
                        isUserAcceptanceSaved = true;
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        isUserAcceptanceSaved = false;
                    }
                }
            }
            return isUserAcceptanceSaved;
        }
        /// <summary>
        /// Gets the account associated with the campus networks. The isUsernameDomainRequired would be set to false
        /// in an EAP campus / AD plugin environment when there is no need to form the username as 
        /// {username}@{domain}.
        /// </summary>
        /// <param name="networkID"></param>
        /// <param name="isUsernameDomainRequired"></param>
        /// <returns></returns>
        public string GetCampusNetworkAccount(UniqueNetworkId networkID, out bool isUsernameDomainRequired)
        {
            // Both outputs start at their fallbacks. The flag has to be assigned here because it
            // is passed by ref below.
            string accountName = string.Empty;
            isUsernameDomainRequired = false;
            try
            {
                // The flag reaches the service by ref, so the service's value overwrites the false
                // set above.
                accountName = NetworkConnectionFactory.Instance.ServiceProxy.GetCampusNetworkAccount(networkID, ref isUsernameDomainRequired);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        accountName = NetworkConnectionFactory.Instance.ServiceProxy.GetCampusNetworkAccount(networkID, ref isUsernameDomainRequired);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return accountName;
        }

        /// <summary>
        /// Returns the connection history for all sessions.
        /// </summary>
        /// <returns></returns>
        public List<CConnectionHistory> GetConnectionHistory()
        {
            // Null is returned when neither attempt completes, instead of an empty list.
            List<CConnectionHistory> connectionHistory = null;
            try
            {
                connectionHistory = NetworkConnectionFactory.Instance.ServiceProxy.GetConnectionHistory();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        connectionHistory = NetworkConnectionFactory.Instance.ServiceProxy.GetConnectionHistory();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return connectionHistory;
        }

        /// <summary>
        /// Returns the connection history for current sessions.
        /// </summary>
        /// <returns></returns>
        public CConnectionHistory GetCurrentSessionStats()
        {
            // Returns the service's current-session record, or null after two failed attempts.
            CConnectionHistory currentConnectionHistory = null;
            try
            {
                currentConnectionHistory = NetworkConnectionFactory.Instance.ServiceProxy.GetCurrentSessionStats();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        currentConnectionHistory = NetworkConnectionFactory.Instance.ServiceProxy.GetCurrentSessionStats();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return currentConnectionHistory;
        }

        /// <summary>
        /// Initiates proxy reinitialization.
        /// </summary>
        private bool ReInitializeProxy()
        {
            // Shared by every forwarding method. Each caught exception leads here, so each failing
            // call makes its own rebuild attempt, and each attempt is logged with its result.
            bool retCode = false;

            try
            {
                retCode = NetworkConnectionFactory.Instance.ReInitializeProxy();
                _log.Info("ReInitializing ConnectivityMgrSDK Proxy. Result : {0}", retCode);
            }
            catch (Exception ex)
            {
                // A rebuild that throws is logged and reported as false, so callers never receive
                // an exception from this method.
                _log.Error(ex);
            }

            return retCode;
        }
        /// <summary>
        /// Gets Auth Info by Media
        /// </summary>
        /// <param name="mediaType"></param>
        /// <param name="accountName"></param>
        /// <param name="overriddenAuthFormat"></param>
        /// <returns></returns>
        public bool GetAuthInfoByMedia(EnumMediaType mediaType, out string accountName, out string overriddenAuthFormat)
        {
            // The chained assignment gives both out parameters a value on every path, which the
            // compiler requires since the catch path can return without any proxy call.
            bool isValid = false;
            accountName = overriddenAuthFormat = string.Empty;
            try
            {
                // The proxy's out arguments write straight into the caller's variables, replacing
                // the empty strings on success.
                isValid = NetworkConnectionFactory.Instance.ServiceProxy.GetAuthInfoByMedia(mediaType, out accountName, out overriddenAuthFormat);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        isValid = NetworkConnectionFactory.Instance.ServiceProxy.GetAuthInfoByMedia(mediaType, out accountName, out overriddenAuthFormat);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return isValid;
        }
        /// <summary>
        /// Gets the SQM Identity
        /// </summary>
        /// <returns></returns>
        public string GetSQMIdentity()
        {
            // Returns the service's identity string, or an empty string when neither attempt
            // completes.
            string idSQM = string.Empty;
            try
            {
                idSQM = NetworkConnectionFactory.Instance.ServiceProxy.GetSQMIdentity();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        idSQM = NetworkConnectionFactory.Instance.ServiceProxy.GetSQMIdentity();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return idSQM;
        }
        /// <summary>
        /// Creates the SQM Dial Connection Record
        /// </summary>
        /// <param name="sqmdialparam"></param>
        /// <returns></returns>
        public bool CreateSQMDialConnectionRecord(CSQMDialSessionParams sqmdialparam)
        {
            // The record parameters are forwarded as is. True means the creation call completed
            // without throwing on one of the two attempts.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.CreateSQMDialConnectionRecord(sqmdialparam);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.CreateSQMDialConnectionRecord(sqmdialparam);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }

            return true;
        }
        /// <summary>
        /// Gets the usid for a media
        /// </summary>
        /// <param name="mediaType"></param>
        /// <param name="usidReqd"></param>
        /// <returns></returns>
        public bool GetUsidflagByMedia(EnumMediaType mediaType, out bool usidReqd)
        {
            // Both outputs default to false. After two failures usidReqd stays false unless a
            // proxy call assigned it before throwing.
            bool isValid = false;
            usidReqd = false;
            try
            {
                isValid = NetworkConnectionFactory.Instance.ServiceProxy.GetUsidflagByMedia(mediaType, out usidReqd);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        isValid = NetworkConnectionFactory.Instance.ServiceProxy.GetUsidflagByMedia(mediaType, out usidReqd);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Forwards the token, message and request type unchanged, and answers whether one of the
        /// two attempts completed.
        /// </summary>
        public bool SetUserResponse(string token, string serverMessage, EnumWlanInputRequestType InputRequestType)
        {
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.SetUserResponse(token, serverMessage, InputRequestType);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.SetUserResponse(token, serverMessage, InputRequestType);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
                else return false;
            }
            return true;

        }

        /// <summary>
        /// Detects hotspot tethered device
        /// </summary>
        public void DetectHotspotTetheredDevice()
        {
            // Nothing is returned; a failed retry is visible only through the communication
            // handler.
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.DetectHotspotTetheredDevice();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.DetectHotspotTetheredDevice();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Same void pattern as DetectHotspotTetheredDevice.
        /// </summary>
        public void CBLConnectionInit()
        {
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.CBLConnectionInit();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.CBLConnectionInit();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
        }

        public EnumSCError CreateSharedConnection(UniqueNetworkId targetNetwork)
        {
            // The proxy's own error code is passed straight through on success.
            try
            {
                return NetworkConnectionFactory.Instance.ServiceProxy.CreateSharedConnection(targetNetwork);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkConnectionFactory.Instance.ServiceProxy.CreateSharedConnection(targetNetwork);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return EnumSCError.Failed;
                    }
                }
            }
            // Reached when the proxy rebuild fails. A failed retry returns the same EnumSCError.Failed
            // above, so callers see a single error code for every communication failure.
            return EnumSCError.Failed;
        }

        public EnumSCError StopSharedConnection()
        {
            try
            {
                // Returns the service's code, or Failed on either failure path.
                return NetworkConnectionFactory.Instance.ServiceProxy.StopSharedConnection();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkConnectionFactory.Instance.ServiceProxy.StopSharedConnection();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return EnumSCError.Failed;
                    }
                }
            }
            // Reached when the proxy rebuild fails. A failed retry returns the same EnumSCError.Failed
            // above.
            return EnumSCError.Failed;

        }

        /// <summary>
        /// The profile is forwarded; failures are not reported to the caller.
        /// </summary>
        public void SaveSharedConnectionProfile(CSharedConnectionNetworkProfile profile)
        {
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.SaveSharedConnectionProfile(profile);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.SaveSharedConnectionProfile(profile);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }

        }

        /// <summary>
        /// Null is returned both after a failed retry and after a failed rebuild.
        /// </summary>
        public CSharedConnectionNetworkProfile GetSharedConnectionProfile()
        {
            try
            {
                return NetworkConnectionFactory.Instance.ServiceProxy.GetSharedConnectionProfile();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkConnectionFactory.Instance.ServiceProxy.GetSharedConnectionProfile();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return null;
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Returns the service's answer, or false on either failure path.
        /// </summary>
        public bool IsConnectionSharingEnabled()
        {
            try
            {
                return NetworkConnectionFactory.Instance.ServiceProxy.IsConnectionSharingEnabled();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkConnectionFactory.Instance.ServiceProxy.IsConnectionSharingEnabled();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
            }
            return false;

        }
        /// <summary>
        /// The flag is forwarded unchanged. False also stands for "service unreachable".
        /// </summary>
        public bool IsInternetAvailable(bool useAmIOn)
        {
            try
            {

                return NetworkConnectionFactory.Instance.ServiceProxy.IsInternetAvailable(useAmIOn);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {

                        return NetworkConnectionFactory.Instance.ServiceProxy.IsInternetAvailable(useAmIOn);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                        return false;
                    }
                }
            }
            return false;

        }
        /// <summary>
        /// Null is the fallback when neither attempt completes.
        /// </summary>
        public CSoftTokenInfo GetInstalledSoftToken(string providerName, string tokenUserId)
        {
            CSoftTokenInfo info = null;
            try
            {
                info = NetworkConnectionFactory.Instance.ServiceProxy.GetInstalledSoftToken(providerName, tokenUserId);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        info = NetworkConnectionFactory.Instance.ServiceProxy.GetInstalledSoftToken(providerName, tokenUserId);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// On failure this returns a new empty list rather than null, unlike GetAdminAccounts, so
        /// callers can iterate the result without a null check.
        /// </summary>
        public List<string> GetConfigTokenProviderList()
        {
            try
            {
                return NetworkConnectionFactory.Instance.ServiceProxy.GetConfigTokenProviderList();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkConnectionFactory.Instance.ServiceProxy.GetConfigTokenProviderList();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// The empty string gives the out parameter a value on the path where no proxy call
        /// completes.
        /// </summary>
        public bool GetAccountNameForMBNetwork(string homeNetNumber, out string accountName)
        {
            bool isValid = false;
            accountName = "";

            try
            {
                isValid = NetworkConnectionFactory.Instance.ServiceProxy.GetAccountNameForMBNetwork(homeNetNumber, out accountName);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        isValid = NetworkConnectionFactory.Instance.ServiceProxy.GetAccountNameForMBNetwork(homeNetNumber, out accountName);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Starts at ERROR_FAIL, which is returned unless a proxy call completes and overwrites it.
        /// </summary>
        public EnumMBReturnCodes SetMBConnectionProfile(CApnInfo apnInfo)
        {
            EnumMBReturnCodes retCode = EnumMBReturnCodes.ERROR_FAIL;
            try
            {
                retCode = NetworkConnectionFactory.Instance.ServiceProxy.SetMBConnectionProfile(apnInfo);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retCode = NetworkConnectionFactory.Instance.ServiceProxy.SetMBConnectionProfile(apnInfo);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return retCode;
        }

        /// <summary>
        /// Returns the service's answer, or false when neither attempt completes.
        /// </summary>
        public bool IsTokenAuthenticationEnabled()
        {
            bool isEnabled = false;
            try
            {
                isEnabled = NetworkConnectionFactory.Instance.ServiceProxy.IsTokenAuthenticationEnabled();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        isEnabled = NetworkConnectionFactory.Instance.ServiceProxy.IsTokenAuthenticationEnabled();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return isEnabled;
        }

        public EnumTokenError GeneratePasscode(string tokenId, string providerName, out string passcode)
        {
            // When neither call completes, the caller gets an empty passcode together with
            // UnknownError.
            passcode = "";
            EnumTokenError errorCode = EnumTokenError.UnknownError;
            try
            {
                // On success the proxy's out argument overwrites the empty passcode and its error
                // code replaces UnknownError.
                errorCode = NetworkConnectionFactory.Instance.ServiceProxy.GeneratePasscode(tokenId, providerName, out passcode);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        errorCode = NetworkConnectionFactory.Instance.ServiceProxy.GeneratePasscode(tokenId, providerName, out passcode);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return errorCode;
        }

        /// <summary>
        /// Returns the service's result for the re-probe request, or false when neither attempt
        /// completes.
        /// </summary>
        public bool ReprobeNetwork(string networkName, EnumMediaType mediaType)
        {
            bool retval = false;
            try
            {
                retval = NetworkConnectionFactory.Instance.ServiceProxy.ReprobeNetwork(networkName, mediaType);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retval = NetworkConnectionFactory.Instance.ServiceProxy.ReprobeNetwork(networkName, mediaType);
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Starts a test through the proxy. Results are not returned here; the quality events
        /// handled by SubscribeConnectionQualityEvent are the visible channel on this side.
        /// </summary>
        public void TestConnectionQuality()
        {
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.TestConnectionQuality();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.TestConnectionQuality();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Void and retried once, like TestConnectionQuality.
        /// </summary>
        public void CancelConnectionQualityTest()
        {
            try
            {
                NetworkConnectionFactory.Instance.ServiceProxy.CancelConnectionQualityTest();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkConnectionFactory.Instance.ServiceProxy.CancelConnectionQualityTest();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the service's answer, or false when neither attempt completes.
        /// </summary>
        public bool IsAutoConnectionQualityTestEnabled()
        {
            try
            {
                return NetworkConnectionFactory.Instance.ServiceProxy.IsAutoConnectionQualityTestEnabled();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkConnectionFactory.Instance.ServiceProxy.IsAutoConnectionQualityTestEnabled();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same shape as IsAutoConnectionQualityTestEnabled.
        /// </summary>
        public bool IsManualConnectionQualityTestEnabled()
        {
            try
            {
                return NetworkConnectionFactory.Instance.ServiceProxy.IsManualConnectionQualityTestEnabled();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkConnectionFactory.Instance.ServiceProxy.IsManualConnectionQualityTestEnabled();
                    }
                    catch (Exception exception)
                    {
                        NetworkConnectionFactory.Instance.HandleCommunicationException(exception);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Can be called repeatedly and from several threads. At most one loop gets installed, and
        /// a closed signal from an earlier Dispose is replaced so the new loop has a live event.
        /// </summary>
        public void Start()
        {
            // After Dispose has closed the event, WaitOne or Set on it would throw
            // ObjectDisposedException, so a fresh signaled event is created instead.
            if (_signal.SafeWaitHandle.IsClosed)
                _signal = new AutoResetEvent(true);

            // The plain null check avoids creating a thread object in the common case. The
            // compare-exchange below settles races between concurrent callers.
            if (_networkPollingThread == null)
            {
                Thread t;
                // The candidate thread is created before the exchange. If another caller has
                // already installed one, this thread is simply never started.
                if (Interlocked.CompareExchange(ref _networkPollingThread, t = ManagedThread.CreateThread("network polling Timer", Continue), null) == null)
                {
                    _log.Info("Starting network polling thread");
                    // Background, so the loop does not keep the process alive on exit.
                    t.IsBackground = true;
                    // The apartment state has to be set before Start; afterwards the call would
                    // throw.
                    t.SetApartmentState(ApartmentState.MTA);
                    t.Start();
                    // Signals right after the thread starts, so its first wait ends at once
                    // instead of pausing seven seconds.
                    _signal.Set();
                }
            }
        }

        /// <summary>
        /// Marks the loop as non-user code, so a debugger with Just My Code enabled steps over it.
        /// </summary>
        [DebuggerNonUserCode]
        private void Continue()
        {
            // Captures the loop's own thread so it can tell when Dispose or a later Start has
            // replaced or cleared the field.
            var t = Thread.CurrentThread;
            while (true)
            {
                // The exit check runs once per pass. After Dispose clears the field, the loop ends
                // at the latest after the current fetch and wait.
                if (t != _networkPollingThread)
                {
                    return;
                }
                // Any exception is swallowed, so a failed fetch or dispatch does not end polling;
                // the next pass runs as usual.
                try
                {
                    GetNetworksAndDispatch();
                    // 7000 ms is the polling interval. A Set from Start or Dispose cuts the wait
                    // short.
                    _signal.WaitOne(7000);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Shared by the polling loop and by SubscribeConnectionUpdates. The lock is held across
        /// both the fetch and the dispatch, so one snapshot is fully delivered before the next
        /// fetch starts.
        /// </summary>
        private void GetNetworksAndDispatch()
        {
            lock (_pollLock)
            {
                CConnectivityEventArg conEvt;
                // Always fetches through the shared instance, whichever object this method runs
                // on.
                _instance.GetReportableNetworks(out conEvt);
                // Null means no snapshot was obtained, and nothing is dispatched.
                if (conEvt != null)
                {
                    MobilityEngineEventDispatcher.DispatchEvent(conEvt);
                }
            }
        }

        /// <summary>
        /// Stops the loop and closes the signal. The exchange below ensures that only one of
        /// several concurrent Dispose calls joins and aborts the thread.
        /// </summary>
        public void Dispose()
        {
            // Clearing the field first is what makes the loop's exit check fail on its next pass.
            var t = Interlocked.Exchange(ref _networkPollingThread, null);
            if (t != null)
            {
                // Wakes the loop from its wait so it can reach the exit check without sitting out
                // the rest of the seven seconds.
                _signal.Set();
                // Waits up to one second for the loop to finish its current pass before trying to
                // abort it.
                if (!t.Join(TimeSpan.FromSeconds(1)))
                {
                    try
                    {
                        // Any exception from Abort is swallowed, so Dispose still goes on to close
                        // the signal.
                        t.Abort();
                    }
                    catch
                    {
                    }
                }
            }
            // The event is closed even when no thread was running. A later Start makes a new one.
            if (_signal != null)
                _signal.Close();
        }
        /// <summary>
        /// Static teardown. The polling loop is disposed only when refresh mode is 1, and the
        /// dispatcher is always uninitialized. Because the cached refresh mode is kept, a later
        /// subscription restarts polling through Start.
        /// </summary>
        public static void Uninitialize()
        {
            if (_refreshMode == 1)
            {
                _instance.Dispose();
            }
            MobilityEngineEventDispatcher.Uninitialize();
        }
    }
}
