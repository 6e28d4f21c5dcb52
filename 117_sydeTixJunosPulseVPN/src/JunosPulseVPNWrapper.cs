using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sydeTix.Logger;
using sydeTix.CommonWrapperInterface;
using Microsoft.Win32;
using System.IO;
using sydeTix.EPcmdHelper;
using sydeTix.VpnUtilities;
using System.Xml;

namespace sydeTix.JunosPulseVPN
{
    /// <summary>
    /// Wrapper class to handle all the Junos Pulse VPN Operations 
    /// </summary>
    public class JunosPulseVPNWrapper : IManagedVPNWrapperInterface
    {
        private IAppLog _log;
        /// <summary>
        /// Static, so the state survives across calls on the singleton; GetConnectionStatus resets
        /// failure states to IDLE after reporting them once.
        /// </summary>
        public static uint m_VPNConnectionStatus = (uint)BaseVPN.VpnConnectStateMachine.IDLE;
        public static bool m_OneAndHalfClick = false;
        static JunosPulseVPNWrapper junosPulseInstance = null;
        private static readonly object managedGenericLock = new object();
        private JunosPulseHandlerInterface handler;
        private IDictionary<string, string> _configParams;
        private JunosPulseConfigHelper _junosHelper;
        string m_JuniperCommonFolderPath = string.Empty;
        string m_JuniperIntegration = string.Empty;
        public static List<JunosPulseConstants.GatewayListStruct> gatewaysList = null;
        string m_PulseURL = string.Empty;

        /// <summary>
        /// Constructor of the JunosPulseVPNWrapper
        /// </summary>
        private JunosPulseVPNWrapper()
        {
            _log = new AppLog("`VPN:", true);
        }

        #region private constructor - to access the ManagedVPNPreprocessor

        /// <summary>
        /// Creates a singleton instance of the Junos Pulse VPN Wrapper for the JunosPulseWrapper DLL..
        /// </summary>
        public static JunosPulseVPNWrapper JunosPulseVPNWrapperInstance
        {
            // Created lazily under a lock so that concurrent first calls share one instance.
            get
            {
                try
                {
                    lock (managedGenericLock)
                    {

                        if (junosPulseInstance == null)
                        {
                            junosPulseInstance = new JunosPulseVPNWrapper();
                        }
                    }
                }
                catch
                {
                    return null;
                }

                return junosPulseInstance;
            }
        }

        #endregion
        #region IInterfaceImp functions

        /// <summary>
        /// This function will parse the string that is passed from the sydetixControl
        /// </summary>
        /// <param name="InitParams">Dictionary containing all the VPN configuration parameters passed by the sydeTix Control.</param>
        /// <returns></returns>
        public bool ParseInitialParameters(Dictionary<string, string> InitParams)
        {
            bool returnValue = false;
            string Str = string.Empty;

            // Kept by reference: AddConfigParams changes the caller's dictionary, and ConnectVPN
            // later copies these entries into the connection parameters.
            _configParams = InitParams;

            _configParams.TryGetValue("VpnClientConfiguration", out Str);
            if (!string.IsNullOrEmpty(Str))
            {
                returnValue = ParseInitParametersXml(Str);
            }
            else
            {
                returnValue = true;
            }

            _junosHelper = new JunosPulseConfigHelper(_log);
            // A failure here only stops readable error messages from being shown; it does not
            // change the return value.
            if (_junosHelper.ProcessErrorDescrConfigFile())
            {
                _log.Info("Read the Junos Pulse Error description config file successfully.");
            }
            else
            {
                _log.Error("Failed to read the Junos Error description config file.");
            }

            _log.Info("ParseInitialParameters : Return Value = {0}", returnValue);
            return returnValue;
        }

        /// <summary>
        /// This function would be called by the sydeTix control when the profile has a Junos Pulse configuration..
        /// Function would check weather the Junos Pulse is installed on the target machine.
        /// </summary>
        /// <returns></returns>
        public uint OnDLLInitialize()
        {
            _log.Info("Entering the OnDLLInitialize functionality in the wrapper.");
            uint returnValue = (uint)IPC_ERRORS.ERR_BASE;
            bool vpnExists = false;

            vpnExists = CheckVPNExistence();

            JunosPulseCLIHandler cmdHandler = new JunosPulseCLIHandler(_log);

            // The handler is assigned only when both executables exist; every later call checks
            // for a null handler.
            if (vpnExists && cmdHandler != null)
            {
                handler = cmdHandler;
            }

            if (handler != null)
            {
                _log.Info("Junos Pulse VPN is installed on the target machine.");
                returnValue = (uint)IPC_ERRORS.ERR_SUCCESS;
            }
            else
            {
                _log.Info("Junos Pulse VPN is not installed on the target machine.");
            }

            _log.Info("OnDLLInitialize : Return Value = {0}", returnValue);
            return returnValue;
        }

        /// <summary>
        /// This function gets the GatewayList.
        /// </summary>
        /// <returns></returns>
        public uint GetVPNGatewayList(StringBuilder szBuffer, uint nBuffer, ref uint nBytesWritten)
        {
            uint ret = (uint)IPC_ERRORS.ERR_SUCCESS;
            
            // Stored in the static list that DatFileParser.TranslateProfileNameToURL reads, so
            // this method must run before connecting for names to resolve to URLs.
            gatewaysList = GetGatewayList();
           
            if (gatewaysList.Count > 0)
            {
                foreach (JunosPulseConstants.GatewayListStruct onegateway in gatewaysList)
                {
                    szBuffer.Append(onegateway.FriendlyName);
                    szBuffer.Append('\n');
                }
            }

            if (szBuffer.Length == 0)
            {
                ret = (uint)IPC_ERRORS.ERR_GENERAL_ERROR;
            }

            // remove the extra new line character from the end.
            if (szBuffer.Length > 0)
            {
                // Drops the trailing newline, so "A\nB\n" becomes "A\nB". An empty buffer gives
                // ERR_GENERAL_ERROR. nBuffer is never checked.
                szBuffer.Remove(szBuffer.Length - 1, 1);

                nBytesWritten = (uint)szBuffer.Length;
                if (nBytesWritten <= 0)
                {
                    ret = (uint)IPC_ERRORS.ERR_GENERAL_ERROR;
                }
            }
            _log.Info("GetVPNGatewayList : Return Value = {0}", ret);
            return ret;
        }
        #endregion

        #region IVpnStateMachine functions


        /// <summary>
        ///  This function will parse the Tlv which was passed by the sydeTix Control during the intialization.
        /// </summary>
        /// <param name="vpnClientConfigXml"></param>
        /// <returns></returns>
        private bool ParseInitParametersXml(string vpnClientConfigXml)
        {
            XmlDocument xmlScanDoc;
            XmlNodeList nodeList;

            try
            {
                _log.Info("Extracting values of VpnClient configuration parameters");

                xmlScanDoc = new XmlDocument();
                xmlScanDoc.InnerXml = vpnClientConfigXml;

                // Only the children of the first child of the root are read; just Realm and
                // AuthByCertificate are kept. Any XML error returns false.
                nodeList = xmlScanDoc.DocumentElement.ChildNodes[0].ChildNodes;

                foreach (XmlNode xn in nodeList)
                {
                    switch (xn.Name)
                    {
                        case "Realm":
                            AddConfigParams("Realm", xn.InnerText);
                            break;

                        case "AuthByCertificate":
                            AddConfigParams("AuthByCertificate", xn.InnerText);
                            break;
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }


        #endregion 

        #region Overridable function implementations in BaseVPN


        /// <summary>
        /// Checks whether the VPN exists on the machine by parsing through the registry..
        /// </summary>
        /// <returns>Returns TRUE if VPN exists else FALSE</returns>
        private bool CheckVPNExistence()
        {
            bool returnValue = false;

            try
            {
                m_JuniperIntegration = Utils.GetJunosIntegrationPathFromRegistry();

                // The registry value has already been cut at its last backslash, and its parent
                // folder is taken as the common folder holding JamUI and ConnectionStore.
                int index = m_JuniperIntegration.LastIndexOf(JunosPulseConstants.BACKSLASH);
                m_JuniperCommonFolderPath = m_JuniperIntegration.Remove(index);
                string junosPulseCLIFile = m_JuniperIntegration + "\\" + JunosPulseConstants.JunosPulseCLIExe;
                string junosPulseFile = m_JuniperCommonFolderPath + "\\" + JunosPulseConstants.JunosPulseInstallFolder + "\\" + JunosPulseConstants.JunosPulseEXE;

                if (File.Exists(junosPulseCLIFile) && File.Exists(junosPulseFile))
                {
                    returnValue = true;
                }
            }
            catch (Exception e)
            {
                _log.Error("CheckVPNExistance: Exception {0} {1}", e.Message, e.InnerException);
                returnValue = false;
            }

            _log.Info("CheckVPNExistance: returns {0}", returnValue);

            return returnValue;
        }

        public uint ConnectVPN(Dictionary<string, string> connectionParams)
        {
            int returnvalue = (int)JunosPulseConstants.PulseErrorCodes.NOT_RUNNING;
            // Reset before every connect; the handler sets it again when it picks 1.5-click mode.
            m_OneAndHalfClick = false;

            _log.Info("JunosPulseWrapper: ConnectVPN ****  start  ******");

            m_VPNConnectionStatus = (uint)BaseVPN.VpnConnectStateMachine.CONNECTING;

            // As part of the connection, shutdown the Pulse app if it is running..It will always be launched for the 1.5 click connection. 
            _log.Info("ConnectVPN : Shutting down Pulse App if running");
            // A running Pulse UI would keep the launcher from returning, so it is killed before
            // connecting.
            Utils.ShutdownPulseAppIfRunning();

            if (handler != null)
            {
                // Initialize the variable with the values passed from the sydetixControl. 
                if (_configParams != null)
                {
                    foreach (KeyValuePair<string, string> configParam in _configParams)
                    {
                        // Add throws on a duplicate key, so connectionParams must not already
                        // contain any key from the init parameters.
                        connectionParams.Add(configParam.Key, configParam.Value);
                    }
                }

                handler.ConnectionParams = connectionParams;
                handler.JuniperCommonFolder = m_JuniperCommonFolderPath;
                handler.JuniperIntegrationFolder = m_JuniperIntegration;
                returnvalue = handler.Connect();

                // Output for 1.5 click is not showed this way
                if (m_OneAndHalfClick == false)
                {
                    ShowErrorNotification(returnvalue);
                }
            }
            else
            {
                _log.Error("The Junos Pulse handler is NULL, hence returning");
                returnvalue = 1;
                m_VPNConnectionStatus = (uint)BaseVPN.VpnConnectStateMachine.VPN_CONNECTION_FAILED;
                return (uint)returnvalue;
            }

            if (returnvalue == (int)JunosPulseConstants.PulseErrorCodes.SUCCESS)
            {
                _log.Info("VPN Connect return success");
                m_VPNConnectionStatus = (uint)BaseVPN.VpnConnectStateMachine.VPN_CONNECTED;
            }
            else
            {
                _log.Error("ConnectVPN: Error {0}", returnvalue);
                // Every failure code is reported to the caller as 1; the exact code appears only
                // in the log and the notification.
                returnvalue = 1;
                m_VPNConnectionStatus = (uint)BaseVPN.VpnConnectStateMachine.VPN_CONNECTION_FAILED;
            }

            _log.Info("ConnectVPN : Return Value = {0}", returnvalue);
            return (uint)returnvalue;
        }

        /// <summary>
        ///  This function will disconnect the VPN..
        /// </summary>
        /// <returns></returns>
        public uint DisconnectVPN()
        {
            int returnvalue = 1;

            // Disconnect call to be passed to the Handler
            if (handler != null)
            {
                returnvalue = handler.Disconnect();
            }
            else
            {
                _log.Error("The Junos Pulse Handler is NULL, hence returning.");
                m_VPNConnectionStatus = (uint)BaseVPN.VpnConnectStateMachine.IDLE;
                return (uint)returnvalue;
            }

            if (returnvalue == (int)JunosPulseConstants.PulseErrorCodes.SUCCESS)
            {
                returnvalue = (int)JunosPulseConstants.PulseErrorCodes.SUCCESS;
            }
            else
            {
                _log.Error("DisconnectVPN: Error {0}", returnvalue);
            }
            // The state returns to IDLE whether or not the sign-out succeeded.
            m_VPNConnectionStatus = (uint)BaseVPN.VpnConnectStateMachine.IDLE;
            return (uint)returnvalue;
        }

        /// <summary>
        /// This function will check whether the VPN tunnel is established..
        /// </summary>
        /// <returns></returns>
        public uint GetVPNTunnelStatus()
        {
            _log.Info("Get Tunnel Status function entering");
            int returnValue = 1;

            // The tunnel counts as up when an adapter whose name contains the vendor name is
            // connected; 1 means it is down.
            if (TunnelStatusDetector.GetAdapterConnectStatus(JunosPulseConstants.PartialPulseAdapterName) == true)
            {
                returnValue = (int)JunosPulseConstants.PulseErrorCodes.SUCCESS;
            }

            _log.Info("GetVPNTunnelStatus : Return Value = {0}", returnValue);
            return (uint)returnValue;
        }

        public uint GetConnectionStatus()
        {
            uint returnValue = m_VPNConnectionStatus;

            // While a 1.5-click connect is pending, a closed Pulse UI is reported as a failed
            // connection.
            if ((m_VPNConnectionStatus ==(uint)BaseVPN.VpnConnectStateMachine.CONNECTING) && (m_OneAndHalfClick == true))
            {
                if (Utils.IsProcessRunning(JunosPulseConstants.PulseProcessName) == false)
                {
                    _log.Info("Started to connect 1.5-click , Pulse app is not running, returning connection status Vpn_ConnectFailed");
                    m_VPNConnectionStatus = (uint)BaseVPN.VpnConnectStateMachine.IDLE;
                    returnValue = (uint)BaseVPN.VpnConnectStateMachine.VPN_CONNECTION_FAILED;
                }
            }
            else if (returnValue == (uint)BaseVPN.VpnConnectStateMachine.VPN_CONNECTION_FAILED ||
                returnValue == (uint)BaseVPN.VpnConnectStateMachine.VPN_DISCONNECTED ||
                returnValue == (uint)BaseVPN.VpnConnectStateMachine.VPN_CONNECTION_CANCELLED)
            {
                // Terminal states are reported once, then cleared to IDLE so the next poll does
                // not report them again.
                _log.Info("Resetting the VPN connection status after notifying the VPN Assistant of failure...");
                m_VPNConnectionStatus = (uint)BaseVPN.VpnConnectStateMachine.IDLE;
            }

            return returnValue;
        }

        public uint PreVPNFunction()
        {
            uint returnValue = (uint)IPC_ERRORS.ERR_SUCCESS;

            _log.Info("PreVPNFunction : Return Value = {0}", returnValue);

            return returnValue;
        }

        public uint PostVPNFunction()
        {
            uint returnValue = (uint)IPC_ERRORS.ERR_SUCCESS;

            _log.Info("PostVPNFunction : Return Value = {0}", returnValue);

            return returnValue;
        }

        public uint OnDLLExit()
        {
            uint returnValue = (uint)IPC_ERRORS.ERR_SUCCESS;
            _log.Info("OnDLLExit : Return Value = {0}", returnValue);
            return returnValue;
        }

        #endregion

        #region helper functions
        /// <summary>
        /// Add config params to the source array based on key / value 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void AddConfigParams(string key, string value)
        {
            // Replaces any existing value, so the XML configuration overrides a plain init
            // parameter with the same key.
            if (_configParams.ContainsKey(key))
            {
                _configParams.Remove(key);
            }

            _configParams.Add(key, value);
        }

        /// <summary>
        /// Reads the gateways list from the ConnectionStore DAT file
        /// </summary>
        /// <returns>Returns the Gateway List</returns>
        private List<JunosPulseConstants.GatewayListStruct> GetGatewayList()
        {
            string specificPath = string.Empty;
            string profileInfo = string.Empty;
            List<JunosPulseConstants.GatewayListStruct> returnedProfileList = new List<JunosPulseConstants.GatewayListStruct>();

            // The path is always relative to the common folder found at initialisation; with no
            // file, the list is empty.
            specificPath = m_JuniperCommonFolderPath + JunosPulseConstants.BACKSLASH +
                JunosPulseConstants.JunosConnectionStoreFolder + JunosPulseConstants.BACKSLASH
                + JunosPulseConstants.ConnectionStoreDATFile;


            if (File.Exists(specificPath))
            {
                StreamReader sr = new StreamReader(specificPath);
                profileInfo = sr.ReadToEnd();
                sr.Close();

                _log.Verbose("Got gateway info from user profile: {0}",profileInfo);

                _log.Info("Parsing Profile Information");
                DatFileParser.ParseProfileInfo(profileInfo, out returnedProfileList);

            }
            return returnedProfileList;
        }

        /// <summary>
        /// Once the return code is obtained depending on the profile type - 1 click or 1.5 click
        /// the return code is translated into an error description and it is passed to the IntegrationAPI 
        /// to display the error infomation to the user. This function is only for CLI
        /// </summary>
        /// <param name="returnCode">Return code obtained after the attempt is made to connect to the VPN</param>
        void ShowErrorNotification(int returnCode)
        {
            string OutResource = string.Empty;
            // When the code has no entry, both the description and the resource ID stay empty and
            // VpnUtils.GetResource decides what text is used.
            string error = TranslateIntoErrorDescription(returnCode, out OutResource);

            string description = string.Empty;
            description = VpnUtils.GetResource(OutResource, error);

            if (!string.IsNullOrEmpty(description))
            {
                string cmdExecuteResult;
                // Only an opening quote is added before the description; the text is passed on
                // unchanged.
                EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.UI.ShowInDetailsSection" + " \"" + description, out cmdExecuteResult);

            }
            else
            {
                _log.Error("Error description not found for the Junos Pulse return code");
            }
        }

        /// <summary>
        /// The Junos Pulse error code is translated into an error description to be sent via IntegrationAPI
        /// to display it to the user.
        /// </summary>
        /// <param name="returnCode">Error code for Junos Pulse</param>
        /// <returns></returns>
        private string TranslateIntoErrorDescription(int returnCode, out string resourceID)
        {
            string errorDescription = string.Empty;
            resourceID = string.Empty;

            if (_junosHelper == null || _junosHelper.ErrorDescriptionList == null)
            {
                return errorDescription;
            }

            foreach (ErrorCodeDescription err in _junosHelper.ErrorDescriptionList.ErrorCodeDescriptionList)
            {
                // int.Parse throws on an entry whose Code is not numeric, and the exception
                // reaches ConnectVPN.
                if (returnCode == int.Parse(err.Code))
                {
                    errorDescription = err.Description;
                    resourceID = err.ResourceID;
                    break;
                }
            }

            return errorDescription;
        }
        #endregion
    }
}
