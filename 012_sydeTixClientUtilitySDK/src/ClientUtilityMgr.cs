using System;
using System.Collections.Generic;
using System.Text;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.EventDispatchAndSink;
using System.Globalization;

namespace sydeTix.ClientUtilitySDK
{
    /// <summary>
    /// Wrapper class over the sydeTix client utility service (WCF service)
    /// Use this class to communicate with the sydeTix client utility service
    /// </summary> 
    public sealed class ClientUtilityMgr : IClientUtilityMgr
    {

        /// <summary>
        /// One logger serves every call on this instance; it records only proxy rebuild results and
        /// rebuild failures, never the failures of individual service calls.
        /// </summary>
        private readonly IAppLog _log = new AppLog(string.Empty, true);
        /// <summary>
        /// Method to get the service version of the client utility service process 
        /// </summary>
        /// <returns>Version of the client utility service process</returns>
        public Version GetServiceVersion()
        {
            // Stays null when the first call fails and the proxy cannot be rebuilt, or when the
            // retried call also fails.
            Version ver = null;
            try
            {
                // Every service call below follows the same pattern: one attempt, a proxy rebuild
                // on any exception, one retry, and then HandleCommunicationException for the
                // retry's exception only.
                ver = ClientUtilityFactory.Instance.ServiceProxy.GetServiceVersion();
            }
            catch (Exception)
            {
                // The first exception is dropped on purpose. A proxy rebuild is the only response
                // to it, whatever its type.
                if (ReInitializeProxy())
                {
                    try
                    {
                        // The retry reads ServiceProxy again instead of keeping a reference, so it
                        // uses the proxy that ReInitializeProxy just built.
                        ver = ClientUtilityFactory.Instance.ServiceProxy.GetServiceVersion();
                    }
                    catch (Exception e2)
                    {
                        // Only the second failure goes to the factory's handler. The method then
                        // returns its default instead of throwing.
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return ver;
        }

        /// <summary>
        /// This method is used to switch to the specified profile available in the specified directory path and can be invoked 
        /// by only credential providing modules such as kerberus tool. This uses secure key authentication mechanism to allow 
        /// only authorized access.
        /// </summary>
        /// <param name="secureKey">Secure authentication key</param>
        /// <param name="directoryPath">Profile directory path</param>
        public bool SwitchProfile(string secureKey, string directoryPath)
        {
            // Starts true because the proxy call returns nothing. The result only turns false when
            // the proxy cannot be rebuilt or the retried call throws.
            bool success = true;
            try
            {
                ClientUtilityFactory.Instance.ServiceProxy.SwitchProfile(secureKey, directoryPath);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.SwitchProfile(secureKey, directoryPath);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                        // A failed retry reports false here, as does a failed rebuild.
                        success = false;
                    }
                }
                else
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// This method is used to pause mobility engine from any track. 
        /// If the track is paused user will not get the network access.
        /// </summary>
        /// <returns>True if successfully paused, false otherwise</returns>
        public bool PauseMobilityEngine()
        {
            // Starts true for the same reason as SwitchProfile: the call is void, so only a failed
            // rebuild or a thrown retry marks a failure.
            bool success = true;
            try
            {
                ClientUtilityFactory.Instance.ServiceProxy.PauseMobilityEngine();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.PauseMobilityEngine();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                        success = false;
                    }
                }
                else
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// This method is used to resume the paused track.
        /// </summary>
        /// <returns>True if successfully resumed from pause, false otherwise</returns>
        public bool ContinueMobilityEngine()
        {
            // Same rule as PauseMobilityEngine: true unless the rebuild fails or the retried call throws.
            bool success = true;
            try
            {
                ClientUtilityFactory.Instance.ServiceProxy.ContinueMobilityEngine();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.ContinueMobilityEngine();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                        success = false;
                    }
                }
                else
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// This method is used to trim the untracked client process working set
        /// </summary>
        /// <param name="processId">The process Id of the calling client</param>
        /// <param name="maxWorkingSet">The max working set the calling client requests</param>
        /// <returns>Return false on failure else true</returns>
        public bool TrimWorkingSet(int processId, long maxWorkingSet)
        {
            // The service returns nothing, so success here means only that no rebuild failure or
            // retry exception was seen.
            bool success = true;
            try
            {
                ClientUtilityFactory.Instance.ServiceProxy.TrimWorkingSet(processId, maxWorkingSet);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.TrimWorkingSet(processId, maxWorkingSet);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                        success = false;
                    }
                }
                else
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// This method is used to get the cookie from ClientUtility service.
        /// </summary>
        /// <param name="clientProcessId">The Client's own process identifier.</param>
        /// <param name="cookie">The cookie information.</param>
        /// <returns>Returns true if the cookie exists; otherwise false.</returns>
        public bool GetCookie(int clientProcessId, ref CCookieInfo cookie)
        {
            // Unlike the void calls, the service's own return value decides the result when a call
            // completes.
            bool success = true;
            try
            {
                // The cookie is passed by ref, so a completed call can replace the caller's
                // instance.
                success = ClientUtilityFactory.Instance.ServiceProxy.GetCookie(clientProcessId, ref cookie);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        // The retry receives whatever the cookie holds after the first attempt,
                        // not necessarily the caller's original value.
                        success = ClientUtilityFactory.Instance.ServiceProxy.GetCookie(clientProcessId, ref cookie);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                        // A failed retry reports false, the same as a cookie that does not exist,
                        // so callers cannot tell the two apart from the return value.
                        success = false;
                    }
                }
                else
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// This method is used to update client preference
        /// 
        /// After connection resolution, the Mobility-Engine will update the "LastAttemptedModem" client preference,
        /// so next time when the same client is starting up, it could identify that there is one modem already attempted.
        /// 
        /// </summary>
        /// <param name="cookie">The cookie information fetched using GetCookie()</param>
        /// <param name="clientPreferences">A list of <see cref="CClientPreference"/></param>
        /// <returns>false if failed to add the cookie to the list</returns>
        public bool UpdateClientPreference(CCookieInfo cookie, List<CClientPreference> clientPreferences)
        {
            // Starts false, so any path where the service never answers reports failure.
            bool success = false;
            try
            {
                success = ClientUtilityFactory.Instance.ServiceProxy.UpdateClientPreference(cookie, clientPreferences);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        success = ClientUtilityFactory.Instance.ServiceProxy.UpdateClientPreference(cookie, clientPreferences);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// This method is called by client to update which sydeTix client state(sydeTix modem manager or sydeTix Connect) it is running on currently.
        /// 
        /// This information will be used by Mobility-Engine to revert to the same client state when "install" other vendor modems.
        /// </summary>
        /// <param name="cookie">The cookie information fetched using GetCookie()</param>
        /// <param name="view">The state that the client currently running on.</param>
        public void UpdateClientView(CCookieInfo cookie, EnumClientView view)
        {
            // Void call. After a failed retry, the caller gets no sign that the view was not
            // recorded.
            try
            {
                ClientUtilityFactory.Instance.ServiceProxy.UpdateClientView(cookie, view);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.UpdateClientView(cookie, view);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
        }

        /// <summary>
        /// This method is called by Client to perform some clean-up when the client is shutting down.
        /// </summary>
        /// <param name="cookie">The cookie information fetched using GetCookie()</param>
        /// <returns>true on successful shutdown; otherwise false.</returns>
        public bool ClientShutdown(CCookieInfo cookie)
        {
            // Starts false. A true result only comes from the service itself.
            bool result = false;
            try
            {
                result = ClientUtilityFactory.Instance.ServiceProxy.ClientShutdown(cookie);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        result = ClientUtilityFactory.Instance.ServiceProxy.ClientShutdown(cookie);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the public key in the Service. If the service cannot be reached, returns null.
        /// Public/private key pair is used for Cookie encryption and decryption.
        /// </summary>
        /// <returns>Byte array of the public key of the Service</returns>
        public byte[] GetServicePublicKey()
        {
            // Passed by ref and starting null. It stays null unless a call completes and fills it,
            // which matches the documented null when the service is unreachable.
            byte[] servicePublicKey = null;
            try
            {
                // The key comes back through the ref parameter, not the return value.
                ClientUtilityFactory.Instance.ServiceProxy.GetServicePublicKey(ref servicePublicKey);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.GetServicePublicKey(ref servicePublicKey);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return servicePublicKey;
        }

        /// <summary>
        /// This method is used to subscribe Mobility Service events.
        /// </summary>
        /// <param name="callback">
        /// The callback method to be called when the client receives the service
        /// start stop events.
        /// </param>
        public void SubscribeServiceEvents(Action<CNTServiceEvent> callback)
        {
            // Registration goes to the service monitor and not through the proxy, so there is no
            // rebuild or retry.
            MobilityServiceMonitor.Instance.RegisterForServiceStartStopEvents(callback);
        }

        /// <summary>
        /// Method to check if the service is available
        /// </summary>
        /// <returns>true if succeeded else false</returns>
        public bool IsServiceAvailable()
        {
            // Reads the monitor's cached flag. Nothing is called on the service, so this never
            // rebuilds the proxy.
            return MobilityServiceMonitor.Instance.ServiceAvailablility;
        }

        /// <summary>
        /// This method retrieves the supported cultures from the client config file
        /// </summary>
        /// <returns>List of supported cultures, never null</returns>
        public List<CultureInfo> GetSupportedCultures()
        {
            // Null here is replaced by an empty list at the return, which keeps the "never null"
            // promise.
            List<CultureInfo> cultures = null;
            try
            {
                cultures = ClientUtilityFactory.Instance.ServiceProxy.GetSupportedCultures();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        cultures = ClientUtilityFactory.Instance.ServiceProxy.GetSupportedCultures();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            // Both a failed call and a null reply from the service give an empty list.
            return cultures ?? new List<CultureInfo>();
        }

        /// <summary>
        /// Request ClientUtility to get Config Update immediately, instead of waiting for CU to process it in the next cycle.
        /// </summary>
        public void RequestConfigUpdate()
        {
            try
            {
                // The public name differs from the proxy operation it calls, GetConfigUpdate.
                ClientUtilityFactory.Instance.ServiceProxy.GetConfigUpdate();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.GetConfigUpdate();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribe a client's update event
        /// Should be invoked after UpdateClientView.
        /// Will return instantly, 
        /// Handler will be invoked when an update is detected
        /// </summary>
        /// <param name="handler">The method delegate to subscribe</param>
        public void SubscribeClientUpdateEvent(Action<CClientUpdateEventArg> handler)
        {
            // Local registration with the dispatcher only. It returns at once and involves no
            // proxy call or retry.
            MobilityEngineEventDispatcher.RegisterEvent(handler);
        }

        /// <summary>
        /// This method will return the profile details as a xml string
        /// </summary>
        /// <returns>XML as string (each key value pair entry is a string)</returns>
        public List<string> GetProfileDetails(string brandInfo)
        {
            // Unlike the list getters below, this list is not swapped for an empty one, so callers
            // can receive null.
            List<string> profileDetails = null;

            try
            {
                // Results come back through the ref argument; brandInfo is only passed through.
                ClientUtilityFactory.Instance.ServiceProxy.GetProfileDetails(ref profileDetails, brandInfo);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.GetProfileDetails(ref profileDetails, brandInfo);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }

            return profileDetails;
        }

        /// <summary>
        /// Keep alive is being used to determine whether the service has been terminated.
        /// It helps to check if the pipe connection is leaked.
        /// </summary>
        /// <returns>
        /// True if the service responds to keep alive
        /// False if the service is closed or there is error ocurred.
        /// </returns>
        public bool KeepAlive()
        {
            bool isAlive = false;
            try
            {
                // Goes through the factory rather than ServiceProxy, but uses the same
                // rebuild-and-retry handling.
                isAlive = ClientUtilityFactory.Instance.KeepAlive();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        isAlive = ClientUtilityFactory.Instance.KeepAlive();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }

            // False covers both a service that answered false and a service that could not be
            // reached.
            return isAlive;
        }

        /// <summary>
        /// Invokes Mobility service ClientUtilityService to move the given file name from Upload folder to Completed folder
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>True if successful; false otherwise</returns>
        public bool ProcessSQMUploaded(string fileName)
        {
            // Starts false, so a file is reported as processed only when the service says so.
            bool result = false;
            try
            {
                result = ClientUtilityFactory.Instance.ServiceProxy.ProcessSQMUploaded(fileName);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        result = ClientUtilityFactory.Instance.ServiceProxy.ProcessSQMUploaded(fileName);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method is used to copy the downloaded file to the required client's folder
        /// </summary>
        /// <param name="fileName">Downloaded file full name</param>
        /// <returns>true if SUCCESS; false otherwise</returns>
        public bool CopyDownloadedUpdate(string fileName)
        {
            // Starts false; only a true reply from the service marks the copy as done.
            bool success = false;
            try
            {
                success = ClientUtilityFactory.Instance.ServiceProxy.CopyDownloadedUpdate(fileName);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        success = ClientUtilityFactory.Instance.ServiceProxy.CopyDownloadedUpdate(fileName);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// This method is used execute the update downloaded using CopyDownloadUpdate()
        /// </summary>
        /// <param name="parameter">Parameter to be used while launching the update</param>
        /// <returns>true if SUCCESS; false otherwise</returns>
        public bool ProcessDownloadedUpdate(string parameter)
        {
            // Starts false; a launch is reported only when the service confirms it.
            bool success = false;
            try
            {
                success = ClientUtilityFactory.Instance.ServiceProxy.ProcessDownloadedUpdate(parameter);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        success = ClientUtilityFactory.Instance.ServiceProxy.ProcessDownloadedUpdate(parameter);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// This method is used to send the login status to Mobility service and load the VPN
        /// </summary>
        /// <param name="activationXml">Xml data containing login information</param>
        /// <returns>true if SUCCESS; false otherwise</returns>
        public bool ProcessActivationData(string activationXml)
        {
            // Starts false; an unreachable service reads the same as a rejected activation.
            bool success = false;
            try
            {
                success = ClientUtilityFactory.Instance.ServiceProxy.ProcessActivationData(activationXml);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        success = ClientUtilityFactory.Instance.ServiceProxy.ProcessActivationData(activationXml);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Reinitializes the service proxy
        /// This has to be called when a CommunicationException is thrown while invoking proxy method
        /// </summary>
        /// <returns>true if reinitialization is successful</returns>
        private bool ReInitializeProxy()
        {
            // Stays false when the factory throws, so callers skip their retry.
            bool result = false;
            try
            {
                // The factory does the actual rebuild. This wrapper only adds logging and
                // exception containment.
                result = ClientUtilityFactory.Instance.ReInitializeProxy();
                // Logged only when the factory returns, so a thrown rebuild appears once, as the
                // error below.
                _log.Info("ReInitializing ClientUtility Proxy. Result : {0}", result);
            }
            catch (Exception e1)
            {
                // The exception is logged and not rethrown. Callers only ever see the false
                // result.
                _log.Error(e1);
            }
            return result;
        }

        /// <summary>
        /// Get the service status of Mobility Profile.
        /// Status could be "Uninitialized", "Online", "Offline(switched to static)",
        /// "Offline(using static)", "Offline(using rolling static)".
        /// </summary>
        /// <returns>Service status of Mobility profile</returns>
        public string GetProfileStatus()
        {
            // Null is returned when the service cannot be reached. It is not converted to any of
            // the documented status strings.
            string strStatus = null;
            try
            {
                strStatus = ClientUtilityFactory.Instance.ServiceProxy.GetProfileStatus();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        strStatus = ClientUtilityFactory.Instance.ServiceProxy.GetProfileStatus();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return strStatus;
        }

        /// <summary>
        /// Returns the current status of the Mobility service
        /// </summary>
        /// <returns>Status of the Mobility service</returns>
        public EnumServiceStatus GetServiceStatus()
        {
            // A new status manager is created on every call, and no proxy retry is involved.
            ServiceStatusMgr st = new ServiceStatusMgr();
            return st.GetServiceStatus();
        }

        /// <summary>
        /// Returns the process Id of the Mobility service. 
        /// This can be used to check the liveliness of the service
        /// Returns -1 in case of failure
        /// </summary>
        /// <returns>The process Id of the Mobility service</returns>
        public int GetServiceProcessId()
        {
            // Return -1 as exception handling return value
            int processId = -1;
            try
            {
                // -1 can never be a Windows process id, so it cannot be mistaken for a live
                // service.
                processId = ClientUtilityFactory.Instance.ServiceProxy.GetServiceProcessId();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        processId = ClientUtilityFactory.Instance.ServiceProxy.GetServiceProcessId();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return processId;
        }

        /// <summary>
        /// Retrieve all the variables from the variables file
        /// </summary>
        /// <returns>A Dictionary<string, string> containing the variable caches</returns>
        public Dictionary<string, string> GetVariablesCache()
        {
            // Null is replaced by an empty dictionary at the return, so callers never need a null
            // check.
            Dictionary<string, string> variablesFile = null;
            try
            {
                variablesFile = ClientUtilityFactory.Instance.ServiceProxy.GetVariablesCache();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        variablesFile = ClientUtilityFactory.Instance.ServiceProxy.GetVariablesCache();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            // Covers both an unreachable service and a null reply.
            return variablesFile ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// This method retrieves the CA list which Mobility service trusts
        /// </summary>
        /// <returns>List of CA certs as strings and not null</returns>
        public List<string> GetTrustedCAList()
        {
            // The fallback below makes the documented "not null" hold on every path.
            List<string> trustedCAList = null;
            try
            {
                trustedCAList = ClientUtilityFactory.Instance.ServiceProxy.GetTrustedCAList();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        trustedCAList = ClientUtilityFactory.Instance.ServiceProxy.GetTrustedCAList();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            // An empty list can mean the service trusts no CA or that it could not be reached.
            return trustedCAList ?? new List<string>();
        }

        /// <summary>
        /// This method retrieves the Model cert and InvocationCert from Local Usere Cert Store on Client machine
        /// </summary>
        /// <returns> Model Certificate subject and thumbprint </returns>
        public List<CCertInfo> GetLocalUserCertList()
        {
            // Replaced by an empty list on failure, so callers can enumerate the result directly.
            List<CCertInfo> localUserCertList = null;
            try
            {
                localUserCertList = ClientUtilityFactory.Instance.ServiceProxy.GetLocalUserCertList();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        localUserCertList = ClientUtilityFactory.Instance.ServiceProxy.GetLocalUserCertList();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            // An empty list does not tell a missing certificate apart from a failed call.
            return localUserCertList ?? new List<CCertInfo>();
        }

        /// <summary>
        /// This method retrieves the Model cert and InvocationCert from SmartCard User Cert Store on Client machine
        /// </summary>
        /// <returns> Model Certificate subject and thumbprint </returns>
        public List<CCertInfo> GetSmartCardUserCertList()
        {
            // Same empty-list fallback as the local user store query.
            List<CCertInfo> smartCardUserCertList = null;
            try
            {
                smartCardUserCertList = ClientUtilityFactory.Instance.ServiceProxy.GetSmartCardUserCertList();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        smartCardUserCertList = ClientUtilityFactory.Instance.ServiceProxy.GetSmartCardUserCertList();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return smartCardUserCertList ?? new List<CCertInfo>();
        }

        /// <summary>
        /// Subscribes the configuration file updated event which will be
        /// fired when the mobility service replaces a configuration file
        /// in its custom folder with a corresponding file from the setup
        /// package
        /// </summary>
        /// <param name="handler">Event handler action delegate</param>
        public void SubscribeConfigFileUpdate(Action<CConfigFileUpdatedEvent> handler)
        {
            // Local registration only. There is no service round trip or retry.
            MobilityEngineEventDispatcher.RegisterEvent(handler);
        }

        /// <summary>
        /// Uses the mobility service to locate a configuration file either in its custom
        /// folder if it exists there or in its default config folder if it does not exist
        /// in the custom folder and return an xml string of the same
        /// </summary>
        /// <param name="filename">The name of the configuration file</param>
        /// <param name="contents">Contents of the file</param>
        /// <returns>True if successful</returns>
        public bool ReadConfigurationFile(string filename, out string contents)
        {
            // Starts false, so contents is only filled when the service reports success.
            bool success = false;
            // Starts non-null so the ref argument always carries an instance into the call.
            StringBuilder fileContents = new StringBuilder();
            try
            {
                // The file text comes back through the ref builder, which the service may fill or
                // replace.
                success = ClientUtilityFactory.Instance.ServiceProxy.ReadConfigurationFile(
                    filename, ref fileContents);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        // The retry reuses the same builder, so anything a failed first attempt
                        // left in it is still there.
                        success = ClientUtilityFactory.Instance.ServiceProxy.ReadConfigurationFile(
                            filename, ref fileContents);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            // Contents is null on failure, never an empty string, so callers can tell "no file"
            // from "empty file".
            contents = success ? fileContents.ToString() : null;
            return success;
        }

        /// <summary>
        /// This method retrieves the Machine cert list
        /// </summary>
        /// <returns>Machine Cert subject and thumbprint</returns>
        public List<CCertInfo> GetMachineCertList()
        {
            // Falls back to an empty list like the other certificate queries.
            List<CCertInfo> machineCertList = null;
            try
            {
                machineCertList = ClientUtilityFactory.Instance.ServiceProxy.GetMachineCertList();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        machineCertList = ClientUtilityFactory.Instance.ServiceProxy.GetMachineCertList();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return machineCertList ?? new List<CCertInfo>();
        }


        /// <summary>
        /// Write Troubleshoot log to the service process so that the service caches and makes the
        /// created log file available over SMB during the collect log operations.
        /// </summary>
        /// <param name="xmlLogStr">Log parameters xml</param>
        public void WriteTroubleShootLog(string xmlLogStr)
        {
            try
            {
                // Void call. A failure after the retry is reported only to the factory handler.
                ClientUtilityFactory.Instance.ServiceProxy.WriteTroubleShootLog(xmlLogStr);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.WriteTroubleShootLog(xmlLogStr);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of UserPref.ClientRunOnStartup parameter to create or 
        /// delete sydeTixConnect stationary startup link.
        /// </summary>
        /// <param name="runOnStartup">Value to store for UserPref.ClientRunOnStartup</param>
        public void SaveUserPrefClientRunOnStartup(bool runOnStartup)
        {
            try
            {
                // Void call. The caller is not told when the preference was not saved.
                ClientUtilityFactory.Instance.ServiceProxy.SaveUserPrefClientRunOnStartup(runOnStartup);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.SaveUserPrefClientRunOnStartup(runOnStartup);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the value of UserPref.ClientRunOnStartup parameter.
        /// 
        /// Should be used in conjunction with IsClientStartupManagedByUser
        /// to get consistent values
        /// </summary>
        /// <returns>Value reported by the service; false if the service cannot be reached</returns>
        public bool HasUserEnabledClientRunOnStartup()
        {
            // False is returned when the service cannot be reached, which reads the same as the
            // user having disabled startup.
            bool runOnStartup = false;
            try
            {
                runOnStartup = ClientUtilityFactory.Instance.ServiceProxy.HasUserEnabledClientRunOnStartup();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        runOnStartup = ClientUtilityFactory.Instance.ServiceProxy.HasUserEnabledClientRunOnStartup();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return runOnStartup;
        }

        /// <summary>
        /// Determines whether client startup is managed by user
        /// </summary>
        /// <returns> True if user has explicitly set the value of AutoStart; false otherwise</returns>
        public bool IsClientStartupManagedByUser()
        {
            // False on failure, which matches "not managed by user", so unreachable and unset look
            // the same.
            bool enabledByUser = false;
            try
            {
                enabledByUser = ClientUtilityFactory.Instance.ServiceProxy.IsClientStartupManagedByUser();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        enabledByUser = ClientUtilityFactory.Instance.ServiceProxy.IsClientStartupManagedByUser();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return enabledByUser;
        }

        /// <summary>
        /// Retrieves the installed printers list from the service
        /// </summary>
        /// <param name="printersList">The list of installed printers
        /// The list will only be populated when the method returns true
        /// </param>
        /// <returns>
        /// Retrieval status
        /// If true is returned, the Printer Info is populated with the installed
        /// printers list.
        /// </returns>
        public bool GetInstalledPrinters(out List<CPrinterInfo> printersList)
        {
            // Starts false, so the list is only meaningful after a true return.
            bool status = false;
            // Must be assigned before the try. If both calls throw, the out parameter would
            // otherwise be unassigned at the return, which C# does not allow.
            printersList = null;
            try
            {
                // An out argument is reset by each call, so the retry does not see the first
                // attempt's value.
                status = ClientUtilityFactory.Instance.ServiceProxy.GetInstalledPrinters(
                    out printersList);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        status = ClientUtilityFactory.Instance.ServiceProxy.GetInstalledPrinters(
                            out printersList);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// This method processes the email id provider by user
        /// </summary>
        /// <param name="email">Email entered by user</param>
        public void ProcessEmailIdProvided(string email)
        {
            try
            {
                // Void call. The email is not checked here; it is passed as is.
                ClientUtilityFactory.Instance.ServiceProxy.ProcessEmailIdProvided(email);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.ProcessEmailIdProvided(email);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to give the vauth service the activation url and start the ACA
        /// </summary>
        /// <param name="url">Url to be used for ACA</param>
        public void HandleActivationUrl(string url)
        {
            try
            {
                // Void call. A failed retry leaves the activation not started, and the caller is
                // not told.
                ClientUtilityFactory.Instance.ServiceProxy.HandleActivationUrl(url);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.HandleActivationUrl(url);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve the update login url from the Mobility Configuration file
        /// </summary>
        /// <returns>update login url; empty string if failed to find it</returns>
        public string GetUpdateLoginUrl()
        {
            try
            {
                // Returns straight from the try. Only the path where both attempts fail, or the
                // rebuild fails, reaches string.Empty.
                return ClientUtilityFactory.Instance.ServiceProxy.GetUpdateLoginUrl();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return ClientUtilityFactory.Instance.ServiceProxy.GetUpdateLoginUrl();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            // Empty string, not null, is the failure value for all the URL getters.
            return string.Empty;
        }

        /// <summary>
        /// Retrieve the update url from the Mobility Configuration file
        /// </summary>
        /// <returns>update url; empty string if failed to find it</returns>
        public string GetUpdateUrl()
        {
            try
            {
                // Same early-return pattern as GetUpdateLoginUrl.
                return ClientUtilityFactory.Instance.ServiceProxy.GetUpdateUrl();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return ClientUtilityFactory.Instance.ServiceProxy.GetUpdateUrl();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Retrieve the profile finder url from the Mobility Configuration file
        /// </summary>
        /// <returns>Profile finder url; empty string if failed to find it</returns>
        public string ProfileFinderURL()
        {
            try
            {
                // Same early-return pattern. Failure yields an empty string.
                return ClientUtilityFactory.Instance.ServiceProxy.ProfileFinderURL();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return ClientUtilityFactory.Instance.ServiceProxy.ProfileFinderURL();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// This method is used to notify the activation progress details
        /// </summary>
        /// <param name="progress">Data containing the activation progress</param>
        public void HandleActivationEvent(object progress)
        {
            try
            {
                // Progress is passed as an object. Whether it can be sent depends on what the
                // service contract accepts.
                ClientUtilityFactory.Instance.ServiceProxy.HandleActivationEvent(progress);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.HandleActivationEvent(progress);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
        }

        /// <summary>
        /// This method will return the machine Id of the machine.
        /// </summary>
        /// <returns>
        /// Return string type machine ID if operation success,
        /// Return empty string if the service cannot be reached.
        /// </returns>
        public string GetMachineId()
        {
            try
            {
                // A successful call returns its value directly, whatever it is.
                return ClientUtilityFactory.Instance.ServiceProxy.GetMachineId();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return ClientUtilityFactory.Instance.ServiceProxy.GetMachineId();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            // Same value as string.Empty, the failure value used by the other string getters.
            return "";
        }

        /// <summary>
        /// Returns a list of domains for which activation is allowed
        /// Returns null if the service cannot be reached
        /// </summary>
        /// <returns>list of strings containing the activation domains</returns>
        public List<string> GetAcaActivationDomainList()
        {
            try
            {
                // Unlike most list getters here, failure yields null rather than an empty list.
                return ClientUtilityFactory.Instance.ServiceProxy.GetAcaActivationDomainList();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return ClientUtilityFactory.Instance.ServiceProxy.GetAcaActivationDomainList();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            // Callers must check for null, which is documented as "service cannot be reached".
            return null;
        }

        /// <summary>
        /// Returns the current state of the ACA (internal to the service)
        /// On HandleActivationUrl this is set to ACA_STARTED by the vauth service
        /// On post core activation profile install the state is set to
        /// Success (or) failed depending on the result of the profile install.
        /// It is up to the callers to reset the ACA after consuming the state
        /// by using the ResetACAState method
        /// </summary>
        /// <returns>Current state of the ACA</returns>
        public EnumACAProgress GetAcaProgress()
        {
            try
            {
                // State is held by the service. Reading it does not clear it; ResetACAState does
                // that.
                return ClientUtilityFactory.Instance.ServiceProxy.GetAcaProgress();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return ClientUtilityFactory.Instance.ServiceProxy.GetAcaProgress();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            // On failure this is the enum member with value 0. It cannot be told apart from a
            // genuine reply of that same value.
            return default(EnumACAProgress);
        }

        /// <summary>
        /// This resets the ACA state.
        /// Must be called from the activation UI client after consuming the
        /// activation results.
        /// </summary>
        public void ResetACAState()
        {
            try
            {
                // Void call. If the retry fails, the old state stays in the service.
                ClientUtilityFactory.Instance.ServiceProxy.ResetACAState();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.ResetACAState();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
        }

        /// <summary>
        /// This method retrieves the activation init url from the Mobility config file
        /// </summary>
        /// <returns>ACA INIT URL if successful, empty string otherwise</returns>
        public string GetActivationInitUrl()
        {
            try
            {
                // Empty string on failure, the same as the other URL getters.
                return ClientUtilityFactory.Instance.ServiceProxy.GetActivationInitUrl();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return ClientUtilityFactory.Instance.ServiceProxy.GetActivationInitUrl();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// This method retrieves the activation code validation url from the Mobility config file
        /// </summary>
        /// <returns>ACA VALIDATE-ACTIVATION-CODE URL if successful, empty string otherwise</returns>
        public string GetActivationCodeValidationUrl()
        {
            try
            {
                // Empty string on failure, the same as the other URL getters.
                return ClientUtilityFactory.Instance.ServiceProxy.GetActivationCodeValidationUrl();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return ClientUtilityFactory.Instance.ServiceProxy.GetActivationCodeValidationUrl();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// This method retrieves the UNI token validation URL from the Mobility config file
        /// </summary>
        /// <returns> ACA VALIDATE-UNI-TOKEN URL if successful, empty string otherwise </returns>
        public string GetTokenValidationUrl()
        {
            try
            {
                // Empty string on failure, the same as the other URL getters.
                return ClientUtilityFactory.Instance.ServiceProxy.GetTokenValidationUrl();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return ClientUtilityFactory.Instance.ServiceProxy.GetTokenValidationUrl();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Checks whether VPN configuration is allowed.
        /// </summary>
        /// <returns>True if allowed; false otherwise</returns>
        public bool IsVPNConfigurationAllowed()
        {
            // Starts false, so configuration is refused whenever the service cannot be reached.
            bool allowed = false;
            try
            {
                allowed = ClientUtilityFactory.Instance.ServiceProxy.IsVPNConfigurationAllowed();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        allowed = ClientUtilityFactory.Instance.ServiceProxy.IsVPNConfigurationAllowed();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return allowed;
        }

        /// <summary>
        /// This method gets a list of supported vpns 
        /// Used for populating combo box to select the vpn
        /// </summary>
        /// <returns>Dictionary of EnumVPNType and VPN display name</returns>
        public Dictionary<EnumVPNType, string> GetSupportedVPNs()
        {
            // Replaced by an empty dictionary on failure, so a combo box bound to it simply shows
            // no entries.
            Dictionary<EnumVPNType, string> vpnList = null;
            try
            {
                vpnList = ClientUtilityFactory.Instance.ServiceProxy.GetSupportedVPNs();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        vpnList = ClientUtilityFactory.Instance.ServiceProxy.GetSupportedVPNs();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return vpnList ?? new Dictionary<EnumVPNType, string>();
        }

        /// <summary>
        /// Retrieve the currently configured vpn type
        /// </summary>
        /// <returns>EnumVPNType</returns>
        public EnumVPNType GetConfiguredVPNType()
        {
            // Defaults to the enum's zero value, which is also returned when the service cannot be
            // reached.
            EnumVPNType vpnType = default(EnumVPNType);
            try
            {
                vpnType = ClientUtilityFactory.Instance.ServiceProxy.GetConfiguredVPNType();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        vpnType = ClientUtilityFactory.Instance.ServiceProxy.GetConfiguredVPNType();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return vpnType;
        }

        /// <summary>
        /// Retrieve the VPN configuration of the configured VPN type
        /// </summary>
        /// <returns>CVPNConfig</returns>
        public CVPNConfig GetConfiguredVPN()
        {
            // Returns null on failure. This differs from GetVPNConfiguration, which returns an
            // empty object.
            CVPNConfig config = null;
            try
            {
                config = ClientUtilityFactory.Instance.ServiceProxy.GetConfiguredVPN();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        config = ClientUtilityFactory.Instance.ServiceProxy.GetConfiguredVPN();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return config;
        }

        /// <summary>
        /// Retrieve the VPN configuration of the supplied VPN type
        /// </summary>
        /// <param name="vpnType">The type of vpn</param>
        /// <returns>CVPNConfig</returns>
        public CVPNConfig GetVPNConfiguration(EnumVPNType vpnType)
        {
            // The fallback below gives a new default CVPNConfig, never null.
            CVPNConfig vpnConfig = null;
            try
            {
                vpnConfig = ClientUtilityFactory.Instance.ServiceProxy.GetVPNConfiguration(vpnType);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        vpnConfig = ClientUtilityFactory.Instance.ServiceProxy.GetVPNConfiguration(vpnType);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            // A default-constructed config stands for failure, so callers cannot tell it apart
            // from a real configuration by a null check.
            return vpnConfig ?? new CVPNConfig();
        }

        /// <summary>
        /// Saves the VPN configuration
        /// </summary>
        /// <param name="vpnConfig">CVPNConfig object</param>
        /// <returns>True if the VPN configuration is successful</returns>
        public bool SaveVPNConfiguration(CVPNConfig vpnConfig)
        {
            // Starts false; a save is reported only when the service confirms it.
            bool success = false;
            try
            {
                success = ClientUtilityFactory.Instance.ServiceProxy.SaveVPNConfiguration(vpnConfig);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        success = ClientUtilityFactory.Instance.ServiceProxy.SaveVPNConfiguration(vpnConfig);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Subscribes the client for aca progress events
        /// </summary>
        /// <param name="handler">A delegate function to be invoked</param>
        public void SubscribeACAProgressEvent(Action<CAcaProgressEventArg> handler)
        {
           // Local registration with the dispatcher. No service call is made.
           MobilityEngineEventDispatcher.RegisterEvent(handler);
        }
        
         /// <summary>
        /// This method unsubscribes the client form aca progress events
        /// </summary>
        /// <param name="handler">A delegate function to be unregistered</param>
        public void UnSubscribeACAProgressEvent(Action<CAcaProgressEventArg> handler)
        {
           // Local unregistration only. There is no proxy call or retry.
           MobilityEngineEventDispatcher.UnregisterEvent(handler);
        }
 
        /// <summary>
        /// This method subscribes the client for provision progress events
        /// </summary>
        /// <param name="handler">A delegate function to be invoked</param>
        public void SubscribeProvisionProgressEvent(Action<CProvisionProgressEventArg> handler)
        {
           // Local registration with the dispatcher. No service call is made.
           MobilityEngineEventDispatcher.RegisterEvent(handler);
        }
        
        /// <summary>
        /// This method unsubscribes the client form provision progress events
        /// </summary>
        /// <param name="handler">A delegate function to be unregistered</param>
        public void UnSubscribeProvisionProgressEvent(Action<CProvisionProgressEventArg> handler)
        {
           // Local unregistration only.
           MobilityEngineEventDispatcher.UnregisterEvent(handler);
        }

        /// <summary>
        /// Fetches the Black list url from the Mobility config file
        /// </summary>
        /// <returns> Black list url if successful, empty string otherwise </returns>
        public string GetBlackListUrl()
        {
            try
            {
                // Empty string on failure, like the other URL getters.
                return ClientUtilityFactory.Instance.ServiceProxy.GetBlackListUrl();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return ClientUtilityFactory.Instance.ServiceProxy.GetBlackListUrl();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Fetches the White list url from the Mobility config file
        /// </summary>
        /// <returns> White list url if successful, empty string otherwise </returns>
        public string GetWhiteListUrl()
        {
            try
            {
                // Empty string on failure, like the other URL getters.
                return ClientUtilityFactory.Instance.ServiceProxy.GetWhiteListUrl();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return ClientUtilityFactory.Instance.ServiceProxy.GetWhiteListUrl();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// This method fetches the PrivacyPolicyUrl
        /// </summary>
        /// <returns>Privacy policy url</returns>
        public string GetPrivacyPolicyURL()
        {
            try
            {
                // Empty string on failure, even though the summary does not say so.
                return ClientUtilityFactory.Instance.ServiceProxy.GetPrivacyPolicyURL();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return ClientUtilityFactory.Instance.ServiceProxy.GetPrivacyPolicyURL();
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// This method is used to notify the token details
        /// </summary>
        /// <param name="token">Data containing the acquired uni token</param>
        public void ProcessActivationToken(string token)
        {
            try
            {
                // Void call. The token is passed through unchanged, and a failed retry is only
                // reported to the factory handler.
                ClientUtilityFactory.Instance.ServiceProxy.ProcessActivationToken(token);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        ClientUtilityFactory.Instance.ServiceProxy.ProcessActivationToken(token);
                    }
                    catch (Exception e2)
                    {
                        ClientUtilityFactory.Instance.HandleCommunicationException(e2);
                    }
                }
            }
        }
    }
}
