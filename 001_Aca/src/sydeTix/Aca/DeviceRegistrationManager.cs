/*
 * Checks, on a background thread and at most once per 24 hours, whether this machine is still
 * registered for the master account's assigned credentials, by querying a configured URL. The
 * static constructor builds that URL once from profile and server config and creates the registry
 * helper shared by every instance; without a URL, DoRegistrationCheck does nothing. The worker
 * sends the device id and activation email, passes any non-empty reply to HandleResponse, and
 * records the check time. An "UN_REGISTERED" reply, when a callback was given, raises a
 * deactivation event and then deletes the credentials.
 */
using System;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.galroLor;
using  sydeTix.AcaUtils;

namespace sydeTix.Aca
{
    class DeviceRegistrationManager
    {
        const string UN_REGISTERED = "UN_REGISTERED";
        static sydeTix.Logger.IAppLog _log = new AppLog("AcaRegistrationManager", true);
        static readonly String _deviceCheckUrl;
        readonly IAcaProgressCallback _callback;
        static readonly AcaRegistryUtil _regUtil;

        static DeviceRegistrationManager()
        {
            ServerConfig svrConfig = ConfigManager.ConfigManagerInstance.GetServerConfig();
            ProfileConfig profileConfig = ConfigManager.ConfigManagerInstance.GetProfileConfig();
            
            if (svrConfig != null && profileConfig != null && !String.IsNullOrEmpty(profileConfig.ACARegistrationCheckURL))
            {
                // The placeholder is replaced together with its slash, so the activation server
                // value must carry any separator the path needs.
                _deviceCheckUrl = profileConfig.ACARegistrationCheckURL.Replace("@ACTIVATION_SERVER/", svrConfig.ActivationServer);
            }

            _regUtil = new AcaRegistryUtil(_log);
        }

        /// <summary>
        /// To perform registration check agains server.
        /// </summary>
        /// <param name="callback">Callback to notify event </param>
        internal DeviceRegistrationManager(IAcaProgressCallback callback)
        {
            _callback = callback;
        }

        public void DoRegistrationCheck()
        {
            // A null or empty URL means the config or URL was missing, so no thread is started.
            if (String.IsNullOrEmpty(_deviceCheckUrl))
            {
                return;
            }

            var thread = ManagedThread.CreateThread("ACA Registration Check", AsyncDoRegistrationCheck);
            thread.Start();
        }
        void AsyncDoRegistrationCheck()
        {
            AccountInfo info = new AccountInfo();
            MultiAccountMgr.Instance.GetMasterAccount(ref info, true);
            // create registration check url with query parameters.
            if (info != null )
            {
                if (info.IsAssignedCredentials())
                {
                    // Runs before any network call, so credentials alone do not force a request
                    // inside the 24-hour window.
                    if(!Has24HrsElapsed())
                    {
                        _log.Info("DeviceRegCheck: 24 hrs not elapsed");
                        return;
                    }
                    var deviceId = MachineId.get();
                    String escDeviceId = Uri.EscapeDataString(deviceId);
                    String escEmail = Uri.EscapeDataString(info.GetActivationEmail());
                    String queryParams = String.Format("?guid={0}&email={1}", escDeviceId,  escEmail);
                    // create url with query parameters
                    var url = _deviceCheckUrl + queryParams;
                    // create http request to get response message.
                    var httpClient = new HttpClient("sydeTixConnect", _log);
                    var responseStr = httpClient.GetData(url, "application/x-www-form-urlencoded", true);
                    // On a null or empty reply the time is not stored, so the next call retries
                    // instead of waiting a day.
                    if (!String.IsNullOrEmpty(responseStr))
                    {                        
                        HandleResponse(responseStr);
                        
                        // Stored via ToBinary so Has24HrsElapsed can restore it with FromBinary.
                        _regUtil.SetLastDeviceCheckTime(DateTime.UtcNow.ToBinary());
                        _log.Info("Will check device registartion @ {0}", DateTime.Now.AddMilliseconds(1000 * 60 * 60 * 24));
                    }
                }
                else
                {
                    _log.Info("ACA creds not available no need for device registration check");
                }
            }
        }

        bool Has24HrsElapsed()
        {
            long binaryTime;
            _regUtil.GetLastDeviceCheckTime(out binaryTime);

            // Zero or less is read as "never checked", so the check runs.
            if (binaryTime > 0)
            {
                DateTime nowTime = DateTime.UtcNow;

                DateTime lastCheckTime = DateTime.FromBinary(binaryTime);

                var span = nowTime - lastCheckTime;

                // 1000 * 60 * 60 * 24 is 86,400,000 ms; a check 23.5 hours ago yields false.
                return span.TotalMilliseconds >= 1000 * 60 * 60 * 24;
            }
            return true;
        }

        /// <summary>
        /// parses response and figures out action.
        /// </summary>
        /// <param name="response">Response Message</param>
        void HandleResponse(String response)
        {
            _log.Info("Device registration response {0}", response);

            // Whole-string, case-insensitive match; any other reply is only logged.
            if ((response.Equals(UN_REGISTERED, StringComparison.OrdinalIgnoreCase))
                && _callback != null)
            {
                _callback.OnAcaProgressEvent(new AcaProgressEventArg()
                {
                    ACAProgress = EnumACAProgress.Deactivate_DeviceUnregistered
                });

                MultiAccountMgr.Instance.DeleteACACredentials();
            }
        }
    }
}
