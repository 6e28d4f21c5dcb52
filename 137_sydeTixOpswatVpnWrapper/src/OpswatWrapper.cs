namespace sydeTix.OpswatVpnWrapper
{
    using sydeTix.CommonWrapperInterface;
    using sydeTix.EPcmdHelper;
    using sydeTix.Shared.VenueDiscovery;
    using sydeTix.Logger;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// Reports a tunnel as up only after corporate venue discovery; it works only after Initialize
    /// has succeeded.
    /// </summary>
    public class CNDTunnelMonitor
    {
        bool _isConnectedThruCND;
        private VenueManager vm;
        public CNDTunnelMonitor()
        {
        }
        /// <summary>
        /// Returns false and clears the venue manager when discovery setup fails, so
        /// IsTunnelConnected then always returns false.
        /// </summary>
        public bool Initialize()
        {
            bool ret = false;
            vm = VenueManager.VenueManagerInstance;
            if (vm.Initialize() != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
            {
                vm = null;
                return ret;
            }
            ret = true;
            return ret;
        }
        public bool IsTunnelConnected()
        {
            bool isConnected = false;
            string error;
            //Internet connection is not present, return fail
            if (!IsInternetConnected())
            {
                return (isConnected);
            }
            string cmd = "var /get venueType";
            if (vm != null)
            {
                // An "office" venue reports no tunnel unless the last discovery already found one,
                // so being on the office network alone never counts as connected.
                if ((EPCmdProxy.Instance.ExecuteEPCmd(cmd, out error)) == 0
                    && error != null && error.ToLower().Equals("office") && !_isConnectedThruCND)
                {
                    isConnected = false;
                }
                else
                {
                    isConnected = vm.DiscoverCorporateVenue();
                    // Remembered so that a tunnel found earlier is checked again by discovery
                    // instead of being masked by the office venue check.
                    _isConnectedThruCND = isConnected;
                }
            }

            return isConnected;
        }

        private bool IsInternetConnected()
        {
            return EPCmdConnStatusHelper.Instance.IsAnyAdapterConnected();
        }
    }

    /// <summary>
    /// Singleton wrapper that drives the installed VPN client; m_VPNConnectionStatus is static and
    /// shared by every caller.
    /// </summary>
    public class OpswatWrapper : IManagedVPNWrapperInterface
    {
        private Dictionary<string, string> _initParams;
        private static OpswatWrapper _opswatVPNWrapper = null;
        public string ConfiguredVpnClientFriendlyName = "";
        public static uint m_VPNConnectionStatus = 0;
        private IAppLog _log;

        VpnClient vpnClient;

        private static readonly object wrapperLock = new object();
        private OpswatWrapper()
        {
            _log = new AppLog("`VPN:", true);//Enabling remote logging/Console logging here..
        }
        public static OpswatWrapper OpswatWrapperInstance
        {
            get
            {
                try
                {
                    // The lock keeps concurrent first callers from creating two wrappers.
                    lock (wrapperLock)
                    {
                        if (null == _opswatVPNWrapper)
                        {
                            _opswatVPNWrapper = new OpswatWrapper();
                        }
                    }
                }
                catch
                {
                    return null;
                }
                return _opswatVPNWrapper;
            }
        }

        #region IVPNWrapperInterface Implementation

        /// <summary>
        /// Fails only when VPNClientName is missing; a missing or empty client XML is accepted.
        /// </summary>
        public bool ParseInitialParameters(Dictionary<string, string> InitParams)
        {
            bool ret = true;

            // The caller's dictionary is kept and later changed by AddConfigParams, so the caller
            // sees the parsed values too.
            _initParams = InitParams;
            string strVpnClientConfig;
            _initParams.TryGetValue("VpnClientConfiguration", out strVpnClientConfig);

            string clientFriendlyName;
            if (!_initParams.TryGetValue("VPNClientName", out clientFriendlyName))
                return false;
            ConfiguredVpnClientFriendlyName = clientFriendlyName;

            if (!String.IsNullOrEmpty(strVpnClientConfig))
            {
                ret = ParseInitParametersXml(strVpnClientConfig);
            }
            else
            {
                ret = true;
            }
            return ret;
        }


        public uint OnDLLInitialize()
        {
            bool isIntialized = false;
            //CheckOpswatConfiguration should have happened before OnDLLInitialize is called by wrapper
            vpnClient = new VpnClient();
            // Detection runs only when the COM setup succeeded, and both decide success; the
            // COM setup is still undone on failure.
            isIntialized = vpnClient.InitializeOpswatCom();
            isIntialized = isIntialized && DetectVpnClient();
            //Check if VPN is installed or not for given client
            if (!isIntialized)
            {
                vpnClient.UnInitializeOpswatCom();
            }
            else
            {
                vpnClient.InitializeTunnelMonitoring();
            }
            // 0 means the configured client was found installed, 1 means it was not.
            int ret = isIntialized ? 0 : 1;

            return (uint)ret;
        }

        public uint OnDLLExit()
        {
            #region Monitoring thread cleanup
            // Cleanup runs on a separate STA thread and is not awaited, so OnDLLExit returns 0
            // before the teardown finishes.
            Thread newThread = new Thread(() =>  
            {
                vpnClient.DeInitializeApiMode();
                vpnClient.UnInitializeOpswatCom();
            });

            newThread.SetApartmentState(ApartmentState.STA);
            newThread.Start();
            #endregion

            return 0;
        }

        /**
      * @brief This function is responsible for connecting to requested VPN gateway
      *
      * @param  The gateway parameters to be used while creating the connection entry
      *
      * @retval 0 implies success of the function
      */
        public uint ConnectVPN(Dictionary<string, string> connectionParams)
        {
            // 4 marks a connect in progress; GetVPNTunnelStatus moves it to 2 once the tunnel is
            // up.
            m_VPNConnectionStatus = 4;
            
            if (_initParams != null)
            {
                foreach (var inParam in _initParams)
                {
                    // Add throws if connectionParams already holds a key from the init parameters,
                    // so callers must not pass those keys.
                    connectionParams.Add(inParam.Key, inParam.Value);
                }
            }

            vpnClient.InvokeConnect(connectionParams);
            return 0;
        }
        /**
         * @brief This function is responsible for disconnecting the current connection
         *
         * @retval 0 implies success of the function
         */
        public uint DisconnectVPN()
        {
            vpnClient.InvokeDisconnect();
            m_VPNConnectionStatus = 0;
            return 0;
        }
        /**
        * @brief This function is responsible for getting the available gateways
        *
        * @param  An array of string where each element representing a VPN gatway
        *
        * @param  The maximum number of Gateway names that can be returned by this interface
        *
        * @param  The actual number of VPN Gateway names written by the wrapper dll
        *
        * @retval 0 implies success of the function
        */
        public uint GetVPNGatewayList(System.Text.StringBuilder szBuffer, uint nBuffer, ref uint nBytesWritten)
        {
            List<string> configuredProfiles;
            vpnClient.InvokeGetProfiles(out configuredProfiles);

            // Returns 1 when no profiles are found, leaving the buffer and nBytesWritten
            // untouched.
            if (configuredProfiles.Count > 0)
            {
                foreach (var profile in configuredProfiles)
                {
                    szBuffer.Append(profile);
                    szBuffer.Append('\n');
                }
                // Each profile ends with '\n', and the count leaves out the last one. For example,
                // "a\nbb\n" has length 5 and reports 4. This assumes the buffer was empty on
                // entry.
                nBytesWritten = (uint)(szBuffer.Length - 1);
                return 0;
            }

            return 1;
        }
        /**
       * @brief Returns 0 if the VPN tunnel is connected, 1 otherwise
       */
        public uint GetVPNTunnelStatus()
        {
            if (vpnClient.IsTunnelConnected())
            {
                // Only a pending connect (4) moves to connected (2), so other status codes are
                // left alone.
                if (m_VPNConnectionStatus == 4)
                {
                    m_VPNConnectionStatus = 2;
                }
                //Tunner is connected, return success
                return 0;
            }

            // A tunnel that drops after connecting returns the status to 0.
            if (m_VPNConnectionStatus == 2)
            {
                m_VPNConnectionStatus = 0;
            }
            //Tunnel is not connected, return fail
            return 1;
        }
        /**
        * @brief VPN Connection Status.
        *
        * This function is used as callback function to give the
        * Connection Status From the VPN WRAPPER DLL to third party
        * caller.
        */
        public uint GetConnectionStatus()
        {
            uint connectionStatus = m_VPNConnectionStatus;
            // Codes 7, 8 and 14 are returned once and then cleared to 0.
            switch (connectionStatus)
            {
                case 7:
                case 8:
                case 14:
                    m_VPNConnectionStatus = 0;
                    break;
            }
            return (connectionStatus);
        }
        public uint PreVPNFunction()
        {
            return 0;
        }
        public uint PostVPNFunction()
        {
            return 0;
        }
        #endregion

        #region Helpers

        private bool ParseInitParametersXml(string vpnClientConfigXml)
        {
            try
            {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                // A null resolver stops the document from loading external resources during
                // parsing.
                xmlDocument.XmlResolver = null;
                xmlDocument.InnerXml = vpnClientConfigXml;
                // Only the children of the root's first child are read; an empty root throws and
                // is reported as false.
                System.Xml.XmlNodeList configParams = xmlDocument.DocumentElement.ChildNodes[0].ChildNodes;

                foreach (System.Xml.XmlNode configParam in configParams)
                {

                    switch (configParam.Name)
                    {
                        case "DefaultDestination":
                            AddConfigParams("DefaultDestination", configParam.InnerText.Trim());
                            break;
                        case "AuthByCertificate":
                            AddConfigParams("AuthByCertificate", configParam.InnerText.Trim().ToLower());
                            break;
                        case "RunHiddenEnabled":
                            // The stored value is the inverse of the XML text. "false" becomes
                            // "true", and anything else becomes "false".
                            var retValue = (String.Equals(configParam.InnerText.Trim().ToLower(), "false", StringComparison.CurrentCultureIgnoreCase));
                            AddConfigParams("RunHiddenEnabled", retValue.ToString().ToLower());
                            break;
                        default:
                            _log.Info("Unknown parameter - {0}", configParam.Name);
                            break;
                    }
                }
                return true;
            }
            catch (Exception xmlExcep)
            {
                string excepMessage = xmlExcep.Message;
                return false;
            }

        }

        /// <summary>
        /// Replaces any earlier value, so XML settings override the init parameters with the same
        /// key.
        /// </summary>
        private void AddConfigParams(string key, string value)
        {
            if (_initParams.ContainsKey(key))
                _initParams.Remove(key);
            _initParams.Add(key, value);
        }


        /// <summary>
        /// Picks the first supported entry whose friendly or product name contains the configured
        /// name and that is installed.
        /// </summary>
        private bool DetectVpnClient()
        {
            bool productFound = false;
            VpnClientDiscoveryHelper productConfigHelper = new VpnClientDiscoveryHelper();
            OpswatShimConfig opswatConfigInstance = productConfigHelper.GetSupportedVpnClients();
            if (opswatConfigInstance == null)
            {
                return productFound;
            }
            _log.Info("ConfiguredVpnClientFriendlyName is {0}", this.ConfiguredVpnClientFriendlyName);
            //iterate through the list of supported VPN and find which one is installed

            foreach (VPN vpnProduct in opswatConfigInstance.SupportedVpnList)
            {
                _log.Info("In discovery file friendly name is {0}, product name is {1}", vpnProduct.VpnFriendlyName.Trim(), vpnProduct.VpnProductName.Trim());
                // This is a case-sensitive substring match, so an empty configured name matches
                // every entry.
                if (vpnProduct.VpnFriendlyName.Trim().Contains(this.ConfiguredVpnClientFriendlyName) || vpnProduct.VpnProductName.Trim().Contains(this.ConfiguredVpnClientFriendlyName))
                {
                    _log.Info("Product with productId {0} is found", vpnProduct.VpnProductId);
                    if (vpnClient.IsConfiguredVPNInstalled(vpnProduct.VpnProductId))
                    {
                        _log.Info("This product is installed");
                        // Must be set before InitializeTunnelMonitoring, which OnDLLInitialize
                        // calls only after detection succeeds.
                        vpnClient.MonitoringMethod = vpnProduct.TunnelMonitoringMethod;
                        _log.Info("Tunnel monitoring for this product is {0}", vpnProduct.TunnelMonitoringMethod);
                        productFound = true;
                        break;
                    }
                }
            }
            
            return productFound;
        }
        #endregion
    }
}
