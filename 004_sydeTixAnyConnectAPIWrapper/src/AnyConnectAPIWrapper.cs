using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

using sydeTix.Logger;
using sydeTix.VpnUtilities;
using VpnApiLib;
using sydeTix.CommonWrapperInterface;

namespace sydeTix.AnyConnectAPIWrapper
{
    public class AnyConnectAPIWrapper : IManagedVPNWrapperInterface
    {
        private IDictionary<string, string> _configParams = null;
        CiscoApiWrapperImpl apiWrapper = null;
        sydeTix.Logger.IAppLog _log = null;
        bool m_OneAndHalfClick = false;

        /// <summary>
        /// These fields are static, so every instance shares them. Tunnel state is tracked by exact
        /// string comparison against "Connected".
        /// </summary>
        public static uint m_VPNConnectionStatus = (uint)VpnStates.eAPIWrapper_States.Vpn_ConnectIdle;
        public static String m_VpnTunnelStatus = "Disconnected";

        #region Constructors
        private static AnyConnectAPIWrapper anyConnectInstance = null;
        private static readonly Object managedAnyConnectLock = new Object();

        private AnyConnectAPIWrapper()
        {
            _log = new AppLog("`VPN:", true);
            apiWrapper = new CiscoApiWrapperImpl(_log);
        }

        /// <summary>
        /// Returns an Instance of the AnyConnect API Wrapper class. The returned
        /// instance is locked for multi-threaded environment.
        /// </summary>
        public static AnyConnectAPIWrapper AnyConnectWrapperInstance
        {
            get
            {
                try
                {
                    // Creation is done under the lock so concurrent callers get one shared
                    // instance. If construction throws, the getter returns null and the next call
                    // tries again.
                    lock (managedAnyConnectLock)
                    {
                        if (anyConnectInstance == null)
                        {
                            anyConnectInstance = new AnyConnectAPIWrapper();
                        }                                       
                    }                
                }
                catch
                {
                    return null;
                }

                return anyConnectInstance;
            }
        }
        #endregion

        /// <summary>
        /// Method used to parse VpnClientConfiguration Xml for vpn configuration options and set it to Cisco
        /// </summary>
        /// <param name="InitParams">
        /// Dictionary VpnClientConfiguration holding the configuration options
        /// </param>
        /// <returns>
        /// Indicates whether initial parameters were successfully parsed or not
        /// </returns>
        public bool ParseInitialParameters(Dictionary<String, String> InitParams)
        {
            bool retVal = false;

            // This keeps a reference to the caller's dictionary, not a copy, so AddConfigParams
            // writes the parsed values back into the caller's dictionary.
            _configParams = InitParams;
            String str;
            _configParams.TryGetValue("VpnClientConfiguration", out str);

            if (!String.IsNullOrEmpty(str))
            {
                retVal = ParseInitParametersXml(str);
            }
            else
            {
                // An absent or empty configuration still counts as success, so ConnectVPN then
                // works with whatever keys the caller's dictionary already holds.
                retVal = true;  // Dont return false because we can still connect using vpn client gui
            }

            return retVal;
        }

        /// <summary>
        /// Method that initializes the DLL.
        /// </summary>
        /// <returns>
        /// An unsigned interger giving status code corresponding to Connection status
        /// 0  EC_SUCCESS 
        /// 1  EC_CONNECTION_FAILURE 
        /// </returns>
        public uint OnDLLInitialize()
        {
            // The three handlers are registered before the client library is initialized.
            apiWrapper.RegisterExitCallback(new ExitNotificationDelegate(ExitNotificationHandler));
            apiWrapper.RegisterStateCallback(new StateNotificationDelegate(StateNotificationHandler));
            apiWrapper.RegisterConnStatusCallback(new NoticeNotificationDelegate(NoticeNotificationHandler));
               
            if (apiWrapper.OnDLLInitialize())
            {
                // A tunnel that is already up is marked Connected for GetVPNTunnelStatus, while
                // m_VPNConnectionStatus stays at its current value.
                if (apiWrapper.IsTunnelConnectedBeforeInit())
                {
                    m_VpnTunnelStatus = "Connected";
                    _log.Info("Tunnel was connected before VPN plugin initialization");
                }

                return (uint)VpnStates.eAPIWrapper_Error.EC_SUCCESS;
            }
            else
            {
                return (uint)VpnStates.eAPIWrapper_Error.EC_CONNECTION_FAILURE;
            }
        }
                   
        /// <summary>
        /// Method that DeInitializes the DLL.
        /// </summary>
        /// <returns>
        /// An unsigned interger giving status code corresponding to Connection status
        /// 0  EC_SUCCESS 
        /// </returns>
        public uint OnDLLExit()
        {
            apiWrapper.OnDLLExit();

            return (uint)VpnStates.eAPIWrapper_Error.EC_SUCCESS;
        }
                
        /// <summary>
        /// Method that connects to VPN passing the connection credentials.
        /// </summary>
        /// <param name="connParams">
        /// Connection parameters: user name, password, domain, passcodes and selected destination
        /// </param>
        /// <returns>
        /// An unsigned interger giving status code corresponding to Connection status
        /// 0  EC_SUCCESS 
        /// 1  EC_CONNECTION_FAILURE 
        /// </returns>
        public uint ConnectVPN(Dictionary<String, String> connParams)
        {
            String username, password, gateway, selectedDest, defaultDest, VpnUIVisibility, currPass, nextPass, domain;

            bool visibility = false;
            bool certAuthRequired = false; // Flag that indicates that some azure customers need to use certificates to authenticate
                                           // only (i.e) Do not use username and password credentials.
            String VPNAuthGroupName;
            String authByCert;

            m_OneAndHalfClick = false;
            connParams.TryGetValue("UserName", out username);
            connParams.TryGetValue("UserPassword", out password);
            connParams.TryGetValue("UserDomain", out domain);
            connParams.TryGetValue("CurrentPasscode", out currPass);
            connParams.TryGetValue("NextPasscode", out nextPass);            
            connParams.TryGetValue("SelectedDestination", out selectedDest);
            _configParams.TryGetValue("DefaultDestination", out defaultDest);
            _configParams.TryGetValue("RunHiddenEnabled", out VpnUIVisibility);
            _configParams.TryGetValue("AuthByCertificate", out authByCert);
            _configParams.TryGetValue("VPNAuthGroup", out VPNAuthGroupName);

            // RunHiddenEnabled is compared case-insensitively after trimming. Any value other than
            // "true" hides the UI.
            if (!String.IsNullOrEmpty(VpnUIVisibility) && VpnUIVisibility.Trim().Equals("true", StringComparison.CurrentCultureIgnoreCase))
            {
                visibility = true;
               _log.Info("Cisco UI is visible");
            }
            else
            {
                visibility = false;
                _log.Info("Cisco UI is hidden");
            }

            // Only a value of "true" after trimming and lowercasing switches to certificate login.
            // It also stops an empty password from triggering the 1.5-click flag.
            if (!String.IsNullOrEmpty(authByCert) && authByCert.Trim().ToLower().Equals("true"))
            {
                certAuthRequired = true;
                _log.Info("Certificate authentication is required.");
            }
            else
            {
                _log.Info("Username/password authentication is required.");
            }

            // A selected destination wins over the policy default. When both are missing, gateway
            // is null or empty when it is passed on.
            if (!String.IsNullOrEmpty(selectedDest))
            {
                gateway = selectedDest;
            }
            else
            {
                gateway = defaultDest;
            }

            // The 1.5-click flag is set when the password key is present but empty and a username
            // is given. It is also set when the passcode key is present with both username and
            // passcode empty. In both cases GetConnectionStatus watches the "vpnui" process
            // instead of waiting only for callbacks.
            if (!certAuthRequired && 
                    !String.IsNullOrEmpty(username) &&
                        connParams.ContainsKey("UserPassword") &&
                            String.IsNullOrEmpty(password))
            {
                m_OneAndHalfClick = true;
            }
            else if (connParams.ContainsKey("CurrentPasscode") &&
                         String.IsNullOrEmpty(username) &&
                             String.IsNullOrEmpty(currPass))
            {
                m_OneAndHalfClick = true;
            }

            // The domain is appended only when both parts are non-empty, e.g. "user" and "dom"
            // become "user@dom".
            if (!String.IsNullOrEmpty(username) &&
                    !String.IsNullOrEmpty(domain))
            {
                username = username + "@" + domain;
                _log.Info("Username is concatenated with domain: {0}", username);
            }

            // The status is set to in-progress before connecting because the state and notice
            // handlers only promote or fail a connection that is in this state.
            m_VPNConnectionStatus = (uint)VpnStates.eAPIWrapper_States.Vpn_ConnectInProgress;

            apiWrapper.Username = username;

            // Password and current passcode are assigned only when non-empty, so a value set on
            // apiWrapper by an earlier call stays there.
            if (!String.IsNullOrEmpty(password))
            {
                apiWrapper.Password = password;
            }
            
            if (!String.IsNullOrEmpty(currPass))
            {
                apiWrapper.CurrentPasscode = currPass;
            }
            
            if (!String.IsNullOrEmpty(nextPass))
            {
                apiWrapper.NextPasscode = nextPass;
            }
            else
            {
                // The next passcode, unlike the password and current passcode, is always
                // overwritten, with an empty string when none is supplied.
                apiWrapper.NextPasscode = String.Empty;
            }          

            if (!String.IsNullOrEmpty(VPNAuthGroupName))
            {
                apiWrapper.AuthGroupName = VPNAuthGroupName;
            }

            if (apiWrapper.ConnectVPN(gateway, visibility, certAuthRequired))
            {
                return (uint)VpnStates.eAPIWrapper_Error.EC_SUCCESS; 
            }
            else
            {
                return (uint)VpnStates.eAPIWrapper_Error.EC_CONNECTION_FAILURE;
            }            
        }

        /// <summary>
        /// Method that disconnects VPN.
        /// </summary>
        /// <returns>
        /// An unsigned interger giving status code corresponding to Connection status
        /// 0  EC_SUCCESS 
        /// 1  EC_CONNECTION_FAILURE
        /// </returns>
        public uint DisconnectVPN()
        {
            // The status is reset to idle before the client call, so it reads idle even when the
            // disconnect fails.
            m_VPNConnectionStatus = (uint)VpnStates.eAPIWrapper_States.Vpn_ConnectIdle; // Reset connection status variable 

            if (apiWrapper.DisconnectVPN())
            {
                return (uint)VpnStates.eAPIWrapper_Error.EC_SUCCESS;
            }
            else
            {
                return (uint)VpnStates.eAPIWrapper_Error.EC_CONNECTION_FAILURE;
            }            
        }

        /// <summary>
        /// Method that checks VPN tunnel status 
        /// </summary>
        /// <returns>
        /// An unsigned interger giving status code corresponding to Connection status
        /// 0  EC_SUCCESS 
        /// 1  EC_CONNECTION_FAILURE 
        /// </returns>
        public uint GetVPNTunnelStatus()
        {
            // Any value other than "Connected", including "Disconnected", reports failure.
            if (m_VpnTunnelStatus == "Connected")
            {
                return (uint)VpnStates.eAPIWrapper_Error.EC_SUCCESS;
            }
            else
            {
                return (uint)VpnStates.eAPIWrapper_Error.EC_CONNECTION_FAILURE;
            }
        }

        /// <summary>
        /// Method that returns current connection status
        /// </summary>
        /// <returns>
        /// connection status code corresponding to VPN connection status defined in eAPIWrapper_States enum. 
        /// </returns>
        public uint GetConnectionStatus()
        {
            // The value is captured first so that a failure state is reported once. For example,
            // the first poll after an error returns Vpn_ConnectFailed, and the next one returns
            // Vpn_ConnectIdle.
            uint resultConnectionStatus = m_VPNConnectionStatus;

            // Simulate waiting for URL arrival 
            if (m_VPNConnectionStatus == (uint)VpnStates.eAPIWrapper_States.Vpn_ConnectInProgress && m_OneAndHalfClick)
            {
                // During a 1.5-click attempt the user finishes login in the client UI. If that
                // process is gone while the attempt is still in progress, the attempt is reported
                // as failed.
                if (!VpnUtils.IsProcessRunning("vpnui"))
                {
                    _log.Info("Started to connect 1.5-click , Cisco app is not running, returning connection status Vpn_ConnectFailed");
                    m_VPNConnectionStatus = (uint)VpnStates.eAPIWrapper_States.Vpn_ConnectIdle;

                    // connection status changes to fail when Cisco app gets closed.
                    // This indicates that url information was not got.
                    resultConnectionStatus = (uint)VpnStates.eAPIWrapper_States.Vpn_ConnectFailed;
                }
            }

            // Terminal failure states are returned to the caller and then cleared, so a later
            // ConnectVPN starts from idle.
            if (resultConnectionStatus == (uint)VpnStates.eAPIWrapper_States.Vpn_AuthenticationFailed ||
                    resultConnectionStatus == (uint)VpnStates.eAPIWrapper_States.Vpn_ConnectFailed ||
                        resultConnectionStatus == (uint)VpnStates.eAPIWrapper_States.Vpn_ServerCertificateCheck)
            {
                m_VPNConnectionStatus = (uint)VpnStates.eAPIWrapper_States.Vpn_ConnectIdle;
            }

            return resultConnectionStatus;
        }

        /// <summary>
        /// Method that gets a list of VPN Gateways.
        /// </summary>
        /// <param name="szBuffer">
        /// String Builder buffer to get a list of VPN gateways in comma separated list.
        /// </param>
        /// <param name="nBuffer">
        /// Number of bytes to be got in VPN gateway list 
        /// </param>
        /// <param name="nBytesWritten">
        /// Out parameter to indicate the number of bytes actually got in VPN gateway list 
        /// </param>
        /// <returns>
        /// An unsigned interger giving status code corresponding to Connection status
        /// 0  EC_SUCCESS 
        /// </returns>
        public uint GetVPNGatewayList(StringBuilder szBuffer, uint nBuffer, ref uint nBytesWritten)
        {
            apiWrapper.GetHostEntries(szBuffer);
            _log.Info("GetVPNGatewayList(): host names are {0}", szBuffer.ToString());
            return 0;
        }

        /// <summary>
        /// Performs Preprocessing action for VPN connection.
        /// </summary>
        public uint PreVPNFunction()
        {
            // No preprocessing required
            return 0;
        }

        /// <summary>
        /// Performs Postprocessing action after VPN connection.
        /// </summary>
        public uint PostVPNFunction()
        {
            // No postprocessing required
            return 0;
        }

        public void ExitNotificationHandler()
        {
            // No routine required
        }

        public void StateNotificationHandler(VPNState eState, string stateString)
        { 
            switch (eState)
            {
                case VpnApiLib.VPNState.CONNECTED:

                    _log.Info("Got VPNState.CONNECTED, stateString - {0}", stateString);
                    
                    // Only an attempt started by ConnectVPN becomes Vpn_Connected. A tunnel that
                    // comes up otherwise updates only m_VpnTunnelStatus.
                    if (m_VPNConnectionStatus == (int)VpnStates.eAPIWrapper_States.Vpn_ConnectInProgress)
                    {
                        m_VPNConnectionStatus = (uint)VpnStates.eAPIWrapper_States.Vpn_Connected;
                        _log.Info("Connected successfully");                        
                    }

                    m_VpnTunnelStatus = "Connected";
                    // The event is set on every end of an attempt: connected, disconnecting, and
                    // both error outcomes below.
                    apiWrapper.connCancelledEvent.Set();

                    break;

                case VpnApiLib.VPNState.DISCONNECTED:

                    _log.Info("Got VPNState.DISCONNECTED, stateString - {0}", stateString);

                    m_VpnTunnelStatus = "Disconnected";
                    break;

                case VpnApiLib.VPNState.DISCONNECTING:

                    _log.Info("Got VPNState.DISCONNECTING, stateString - {0}", stateString);

                    apiWrapper.connCancelledEvent.Set();
                    break;

                case VpnApiLib.VPNState.RECONNECTING:

                    _log.Info("Got VPNState.RECONNECTING, stateString - {0}", stateString);
                    // A reconnecting tunnel counts as down, so GetVPNTunnelStatus returns failure
                    // until CONNECTED arrives again.
                    m_VpnTunnelStatus = "Disconnected";
                    break;

                default:

                    break;
            }
        }

        public void NoticeNotificationHandler(String noticeString, VpnApiLib.MessageType eMessageType, bool IsAuthFailure)
        {
            switch (eMessageType)
            {
                case VpnApiLib.MessageType.MsgType_Error:

                    _log.Info("Got MsgType_Error, noticeString - {0}", noticeString);

                    // Errors that arrive outside a connect attempt are only logged and leave the
                    // status unchanged.
                    if (m_VPNConnectionStatus == (uint)VpnStates.eAPIWrapper_States.Vpn_ConnectInProgress)
                    {
                        // IsAuthFailure decides whether the caller sees Vpn_AuthenticationFailed
                        // or Vpn_ConnectFailed.
                        if (IsAuthFailure == false)
                        {
                            m_VPNConnectionStatus = (uint)VpnStates.eAPIWrapper_States.Vpn_ConnectFailed;
                            apiWrapper.connCancelledEvent.Set();
                            _log.Info("Connection status becomes Vpn_ConnectFailed");
                        }
                        else
                        {
                            m_VPNConnectionStatus = (uint)VpnStates.eAPIWrapper_States.Vpn_AuthenticationFailed;
                            apiWrapper.connCancelledEvent.Set();
                            _log.Info("Connection status becomes Vpn_AuthenticationFailed");
                        }
                    }

                    break;

                case VpnApiLib.MessageType.MsgType_Warn:

                    _log.Info("Got MsgType_Warn, noticeString - {0}", noticeString);
                    break;


                case VpnApiLib.MessageType.MsgType_Info:

                    _log.Info("Got MsgType_Info, noticeString - {0}", noticeString);
                    break;

                case VpnApiLib.MessageType.MsgType_Status:

                    _log.Info("Got MsgType_Status, noticeString - {0}", noticeString);
                    break;
            }
        }

        /// <summary>
        /// Method that parses VPN client configuration xml
        /// </summary>
        /// <param name="vpnClientConfigXml">
        /// Configuration Xml downlod from policy server
        /// </param>
        /// <returns>
        /// Indicates whether parsing is successful or not
        /// </returns>
        private bool ParseInitParametersXml(String vpnClientConfigXml)
        {
            bool result = false;

            try
            {
                // Parse Vpn configuration xml
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while the policy
                // XML loads.
                doc.XmlResolver = null;
                doc.InnerXml = vpnClientConfigXml;
                // Only the children of the root's first child are read. An element with no
                // children or malformed XML throws here, and the catch below turns that into a
                // false result.
                XmlNodeList nodeLstCfg = doc.DocumentElement.ChildNodes[0].ChildNodes;

                foreach (XmlNode node in nodeLstCfg)
                {
                    switch (node.Name)
                    {
                        case "RunHiddenEnabled":
                            // The stored value is inverted: an element text of "false" (any case)
                            // stores "true", and anything else stores "false". ConnectVPN reads
                            // "true" as "show the client UI", so RunHiddenEnabled=False gives a
                            // visible UI and RunHiddenEnabled=True gives a hidden one.
                            bool uiVisibility = node.InnerText.Trim().ToLower().Equals("false", StringComparison.CurrentCultureIgnoreCase);
                            AddConfigParams("RunHiddenEnabled", uiVisibility.ToString().ToLower());
                            break;

                        case "DefaultDestination":
                            AddConfigParams("DefaultDestination", node.InnerText);
                            break;

                        case "AuthByCertificate":
                            AddConfigParams("AuthByCertificate", node.InnerText.Trim().ToLower());
                            break;

                        case "VPNAuthGroup":
                            AddConfigParams("VPNAuthGroup", node.InnerText);
                            break;

                        default:
                            break;
                    }
                }

                result = true;
            }
            catch
            {
                result = false;
            }
           
            return result;
        }

        /// <summary>
        /// Method that adds VPN configuration parameters
        /// </summary>
        /// <param name="key">
        /// Key corresponding to Vpn configuration parameter. An already existing parameter with this key is replaced.
        /// </param>
        /// <param name="value">
        /// Value corresponding to Vpn configuration parameter
        /// </param>
        private void AddConfigParams(String key, String value)
        {
            // Any existing key is removed first because Add throws on a duplicate key. This lets
            // parsed policy values replace ones the caller supplied.
            if (_configParams.ContainsKey(key))
            {
                _configParams.Remove(key);
            }

            _configParams.Add(key, value);
        }
    }
}
