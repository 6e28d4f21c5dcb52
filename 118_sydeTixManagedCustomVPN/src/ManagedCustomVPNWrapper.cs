/*
 * Runs an external VPN client through two configured command lines, one to connect and one to
 * disconnect, each launched as a separate process. ParseInitialParameters keeps the caller's
 * dictionary and merges any XML configuration entries into it. OnDLLInitialize then checks that
 * both executables exist and, when monitoring is enabled, starts the VenueManager used for status
 * checks. ConnectVPN fills user name, domain and password placeholders into the connect command,
 * expands it through NormalizePath and starts the process. The static m_VPNConnectionStatus is
 * shared by the connect, disconnect and status methods, and ParseInitialParameters must run before
 * OnDLLInitialize, which must run before the others, because each reads state the earlier one
 * sets.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

using sydeTix.Logger;
using sydeTix.Shared.VenueDiscovery;
using sydeTix.EPcmdHelper;
using sydeTix.galroLor;

namespace sydeTix.ManagedCustomVPN
{
    /// <summary>
    /// Singleton obtained through ManagedCustomWrapperInstance; the constructor is private, so no
    /// other instance can be created.
    /// </summary>
    public class ManagedCustomVPNWrapper : sydeTix.CommonWrapperInterface.IManagedVPNWrapperInterface
    {
        #region Members.
        private sydeTix.Logger.IAppLog _log; 
        /// <summary>
        /// Lazily created single instance, guarded by managedGenericLock.
        /// </summary>
        private static ManagedCustomVPNWrapper managedCustomInstance = null;
        private static readonly object managedGenericLock = new object();
        /// <summary>
        /// Static and public, so every reader sees the last state written by ConnectVPN,
        /// DisconnectVPN, GetVPNTunnelStatus or GetConnectionStatus.
        /// </summary>
        public static uint m_VPNConnectionStatus = (uint)_VPN_CONNECTION_STATUS.VPN_UNKNOWN;
        /// <summary>
        /// True only after OnDLLInitialize finds both the connect and the disconnect executables;
        /// while false, connect, disconnect and tunnel-status calls launch nothing.
        /// </summary>
        bool m_bVPNExist = false;
        /// <summary>
        /// Holds the same dictionary object passed to ParseInitialParameters, so entries added from
        /// the XML also appear in the caller's dictionary.
        /// </summary>
        private IDictionary<string, string> _configParams = null;
        /// <summary>
        /// Non-null only when monitoring is enabled and initialization succeeded; its presence
        /// changes how DisconnectVPN and GetVPNTunnelStatus behave.
        /// </summary>
        VenueManager vm = null;
        /// <summary>
        /// Result of the most recent corporate venue discovery, which decides whether the office
        /// shortcut in GetVPNTunnelStatus applies.
        /// </summary>
        bool _isConnectedThruCND = false;
        /// <summary>
        /// Placeholders in the connect command, matched without regard to case.
        /// </summary>
        private string USERNAMEMACRO = "<UserName>";
        private string PASSWORDMACRO = "<UserPassword>";
        private string DOMAINMACRO = "<UserDomain>";
        #endregion

        #region Constructor
        private ManagedCustomVPNWrapper()
        {
            _log = new sydeTix.Logger.AppLog("`VPN:", true);
        }
        #endregion

        #region Singleton Instances
        public static ManagedCustomVPNWrapper ManagedCustomWrapperInstance
        {
            get
            {
                try
                {
                    // The null check and creation happen inside one lock, so concurrent first
                    // calls still produce one instance.
                    lock (managedGenericLock)
                    {
                        if (managedCustomInstance == null)
                        {
                            managedCustomInstance = new ManagedCustomVPNWrapper();
                        }
                    }
                    return managedCustomInstance;
                }
                catch
                {
                    // If construction throws, callers get null rather than an exception.
                    return null;
                }
            }
        }
        #endregion

        #region Interface API Implementation
        /// <summary>
        /// Returns true when no VpnClientConfiguration entry exists or it is empty; otherwise the
        /// result of parsing that XML.
        /// </summary>
        public bool ParseInitialParameters(System.Collections.Generic.Dictionary<string, string> InitParams)
        {
            bool retVal = false;

            string vpnClientConfigXml = "";
            _configParams = InitParams;

            InitParams.TryGetValue("VpnClientConfiguration", out vpnClientConfigXml);
            if (!string.IsNullOrEmpty(vpnClientConfigXml))
            {
                retVal = ParseInitParametersXml(vpnClientConfigXml);
            }
            else
            {
                retVal = true;
            }
            return retVal;
        }


        /// <summary>
        /// Returns OS_OK only when both commands are configured and both executables exist; any
        /// other case returns OS_ERR.
        /// </summary>
        public uint OnDLLInitialize()
        {
            _log.TraceEnter();
            _log.Info("OnDLLInitialize Entered");
            uint nStatus = (uint)OS_LAYER_RETURN_CODES.OS_ERR;
            _log.Info("Checking the existence of VPN.");

            string connectCLI;
            _configParams.TryGetValue("ConnectCLI", out connectCLI);
            string disconnectCLI;
            _configParams.TryGetValue("DisconnectCLI", out disconnectCLI);

            string monitoringEnabled;
            _configParams.TryGetValue("monitoringenabled", out monitoringEnabled);

            // If either command is missing, m_bVPNExist keeps its previous value and no monitoring
            // is set up.
            if (!string.IsNullOrEmpty(connectCLI) && !string.IsNullOrEmpty(disconnectCLI))
            {
                m_bVPNExist = CheckVPNExistance(connectCLI);
                if (m_bVPNExist == true)
                {
                    _log.Info(@"The binary mentioned in the Connect CLI exists.");
                    // Overwrites the connect result, so the flag ends true only when both
                    // executables exist.
                    m_bVPNExist = CheckVPNExistance(disconnectCLI);
                    if (m_bVPNExist == true)
                    {
                        _log.Info(@"The binary mentioned in the Disconnect CLI exists.");
                        nStatus = (uint)OS_LAYER_RETURN_CODES.OS_OK;
                    }
                    else
                    {
                        _log.Info(@"The binary mentioned in the Disconnect CLI does not exist.");
                    }
                }
                else
                {
                    _log.Info(@"The binary mentioned in the Connect CLI does not exist.");
                }

                // The flag is trimmed and lowered before comparison, so " TRUE " also enables
                // monitoring.
                if (m_bVPNExist && monitoringEnabled != null && monitoringEnabled.Trim().ToLower().Equals("true"))
                {
                    vm = VenueManager.VenueManagerInstance;

                    if (vm.Initialize() != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        // Dropping the manager turns monitoring off: DisconnectVPN then always
                        // launches, and GetVPNTunnelStatus reports OS_ERR.
                        vm = null;
                        _log.Info("Failed to initialize VenueManager, no monitoring");
                    }
                }                
            }
            _log.Info("OnDLLInitialize : Return Value = {0}", nStatus);
            _log.TraceExit();
            return nStatus;
        }

        /// <summary>
        /// Launches the connect command; returns OS_ERR and leaves the status unchanged when no VPN
        /// was found at initialization.
        /// </summary>
        public uint ConnectVPN(System.Collections.Generic.Dictionary<string, string> connParams)
        {
            _log.TraceEnter();

            _log.Info("CustomVPN::ConnectVPN Entered");
            uint nStatus = (uint)OS_LAYER_RETURN_CODES.OS_ERR;
            string cmdLine = string.Empty;
            string strExecutable = string.Empty;

            if (m_bVPNExist == true)
            {
                if (connParams == null)
                {
                    _log.Info("ManagedCustomVPNWrapper:: Connect(): connParams null reference, no action");
                    m_VPNConnectionStatus = (uint)_VPN_CONNECTION_STATUS.VPN_CONNECT_FAILURE;
                    return nStatus;
                }

                string connectCLI;
                _configParams.TryGetValue("ConnectCLI", out connectCLI);
                string userName;
                string userPassword;
                string userDomain;
                try
                {
                    string macroUserName = string.Empty;
                    string macroUserPassword = string.Empty;
                    string macroUserDomain = string.Empty;

                    // Copies each placeholder exactly as it appears in the command, because
                    // string.Replace is case-sensitive; for "client.exe -u <username>",
                    // macroUserName becomes "<username>" and that text is what gets replaced.
                    int idxUserName = connectCLI.IndexOf(USERNAMEMACRO, StringComparison.CurrentCultureIgnoreCase);
                    if (idxUserName != -1)
                    {
                        macroUserName = connectCLI.Substring(idxUserName, USERNAMEMACRO.Length);
                    }
                    int idxUserPassword = connectCLI.IndexOf(PASSWORDMACRO, StringComparison.CurrentCultureIgnoreCase);
                    if (idxUserPassword != -1)
                    {
                        macroUserPassword = connectCLI.Substring(idxUserPassword, PASSWORDMACRO.Length);
                    }
                    int idxUserDomain = connectCLI.IndexOf(DOMAINMACRO, StringComparison.CurrentCultureIgnoreCase);
                    if (idxUserDomain != -1)
                    {
                        macroUserDomain = connectCLI.Substring(idxUserDomain, DOMAINMACRO.Length);
                    }
                    // When the caller supplies no value for a placeholder that is present, the
                    // placeholder is removed rather than left in the command.
                    if (!string.IsNullOrEmpty(macroUserName))
                    {
                        if (connParams.TryGetValue("UserName", out userName))
                        {
                            connectCLI = connectCLI.Replace(macroUserName, userName);
                        }
                        else
                        {
                            connectCLI = connectCLI.Replace(macroUserName, string.Empty);
                        }
                    }
                    if (!string.IsNullOrEmpty(macroUserDomain))
                    {
                        if (connParams.TryGetValue("UserDomain", out userDomain))
                        {
                            connectCLI = connectCLI.Replace(macroUserDomain, userDomain);
                        }
                        else
                        {
                            connectCLI = connectCLI.Replace(macroUserDomain, string.Empty);
                        }
                    }
                    if (!string.IsNullOrEmpty(macroUserPassword))
                    {
                        if (connParams.TryGetValue("UserPassword", out userPassword))
                        {
                            connectCLI = connectCLI.Replace(macroUserPassword, userPassword);
                        }
                        else
                        {
                            connectCLI = connectCLI.Replace(macroUserPassword, string.Empty);
                        }
                    }
                }
                catch
                {
                    // The launch still goes ahead using whatever substitutions completed before
                    // the exception.
                    _log.Info(@"Exception while replacing macros");
                }
                // Splits at the first ".exe": for "C:\VPN\client.exe /connect", ".exe" sits at
                // index 13, so the executable is the first 17 characters and the arguments start
                // at index 18, giving "/connect".
                int iIndexOfExe = connectCLI.IndexOf(".exe", StringComparison.CurrentCultureIgnoreCase);
                if (iIndexOfExe != -1)
                {
                    strExecutable = connectCLI.Substring(0, iIndexOfExe + 4);
                    // Passing false makes NormalizePath add /donotlog to the parse command, since
                    // the text may now hold the substituted user values.
                    strExecutable = NormalizePath(strExecutable, false);
                    _log.Info("Executable is: {0}", strExecutable);
                }
                try
                {
                    // For a bare "client.exe", the start index 11 is past the string's length 10;
                    // Substring throws, and the launch proceeds with no arguments.
                    cmdLine = connectCLI.Substring(iIndexOfExe + 5);
                    cmdLine = NormalizePath(cmdLine, false);
                }
                catch
                {
                    _log.Info("Failed to retrieve command line args, just launching application.");
                    cmdLine = "";
                }
                try
                {
                    // Process.Start does not wait for the client, so the state is only
                    // VPN_CONNECTING; GetVPNTunnelStatus later promotes it to VPN_CONNECTED.
                    Process.Start(strExecutable, cmdLine);
                    m_VPNConnectionStatus = (uint)_VPN_CONNECTION_STATUS.VPN_CONNECTING;
                    nStatus = (uint)OS_LAYER_RETURN_CODES.OS_OK;
                }
                catch (Exception ex)
                {
                    _log.Error(@"ConnectVPN: Exception {0} {1}", ex.Message, ex.InnerException);
                    m_VPNConnectionStatus = (uint)_VPN_CONNECTION_STATUS.VPN_CONNECT_FAILURE;
                    nStatus = (uint)OS_LAYER_RETURN_CODES.OS_ERR;
                }
            }
            _log.Info("ConnectVPN : connection status = {0}", m_VPNConnectionStatus.ToString());
            _log.Info("ConnectVPN : Return Value = {0}", nStatus);
            _log.Info("CustomVPN::ConnectVPN Exiting");
            return nStatus;
        }

        /// <summary>
        /// Writes nothing to szBuffer, leaves nBytesWritten unchanged and always returns OS_OK.
        /// </summary>
        public uint GetVPNGatewayList(System.Text.StringBuilder szBuffer, uint nBuffer, ref uint nBytesWritten)
        {
            _log.TraceEnter();
            uint nStatus = (uint)OS_LAYER_RETURN_CODES.OS_OK;
            
            _log.Info("GetVPNGatewayList : Return Value = {0}", nStatus);
            _log.TraceExit();
            return nStatus;
        }

        /// <summary>
        /// Launches the disconnect command; unlike ConnectVPN, it normalizes the whole command
        /// before splitting at ".exe".
        /// </summary>
        public uint DisconnectVPN()
        {
            _log.Info("CustomVPN::DisconnectVPN Entered");
            _log.Info("CustomVPN::DisconnectVPN : connection status = {0}", m_VPNConnectionStatus.ToString());
            uint nStatus = 0;
            
            // With monitoring active, it launches nothing unless the status is VPN_CONNECTED, and
            // returns the initial value 0.
            if (vm != null && m_VPNConnectionStatus != (uint)_VPN_CONNECTION_STATUS.VPN_CONNECTED)
            {
                return nStatus;
            }
            if (m_bVPNExist == true)
            {
                string disconnectCLI;
                _configParams.TryGetValue("DisconnectCLI", out disconnectCLI);
                string cmdLine = "";
                string strExecutable = "";
                
                _log.Info("CustomVPN::DisconnectVPN - disconnectCLI is {0}", disconnectCLI);
                string normalizedPath = NormalizePath(disconnectCLI, true);
                int iIndexOfExe = normalizedPath.IndexOf(".exe", StringComparison.CurrentCultureIgnoreCase);
                if (iIndexOfExe != -1)
                {
                    strExecutable = normalizedPath.Substring(0, iIndexOfExe + 4);
                    _log.Info("CustomVPN::DisconnectVPN - strExecutable is {0}", strExecutable);
                }
                try
                {
                    cmdLine = normalizedPath.Substring(iIndexOfExe + 5);
                    _log.Info("CustomVPN::DisconnectVPN - strCmdLine is {0}", cmdLine);
                }
                catch
                {
                    _log.Info("Failed to retrieve command line args, just launching application.");
                    cmdLine = "";
                }
                try
                {
                    Process.Start(strExecutable, cmdLine);
                    // GetVPNTunnelStatus moves this state to VPN_UNKNOWN once discovery no longer
                    // finds the corporate venue; a failed launch leaves the status as it was.
                    m_VPNConnectionStatus = (uint)_VPN_CONNECTION_STATUS.VPN_DISCONNECTING;
                    nStatus = (uint)OS_LAYER_RETURN_CODES.OS_OK;
                }
                catch (Exception ex)
                {
                    _log.Error(@"DisconnectVPN: Exception {0} {1}", ex.Message, ex.InnerException);
                    nStatus = (uint)OS_LAYER_RETURN_CODES.OS_ERR;
                }
            }

            _log.Info("DisconnectVPN : Return Value = {0}", nStatus);
            _log.Info("CustomVPN::DisconnectVPN exited");
            return nStatus;
        }

        /// <summary>
        /// Returns OS_OK only when monitoring is active and venue discovery finds the corporate
        /// venue; in every other case it returns OS_ERR.
        /// </summary>
        public uint GetVPNTunnelStatus()
        {
            uint retVal = (uint)OS_LAYER_RETURN_CODES.OS_ERR;
         
            // With no connected adapter, the status is reset to VPN_UNKNOWN before any venue
            // checks run.
            if (IsInternetConnected() == false)
            {
                m_VPNConnectionStatus = (uint)_VPN_CONNECTION_STATUS.VPN_UNKNOWN;
                return retVal;
            }
           
            string venueType = null;
            string commandText_VenueType = "var /get venueType";

            if (m_bVPNExist == true && vm != null)
            {
                // When the bus reports venueType "office", compared without regard to case, and
                // the last discovery found nothing, this skips discovery and returns OS_ERR; once
                // discovery has succeeded, later calls always run it again.
                if ((EPCmdProxy.Instance.ExecuteEPCmd(commandText_VenueType, out venueType) == 0) &&
                    (venueType != null) &&
                    (venueType.ToLower().Equals("office")) &&
                    (_isConnectedThruCND == false))
                {
                    retVal = (uint)OS_LAYER_RETURN_CODES.OS_ERR;

                }
                else
                {
                    // Each call stores the new discovery result, so one failed discovery
                    // re-enables the office shortcut on the next call.
                    _isConnectedThruCND = vm.DiscoverCorporateVenue();
                    if (_isConnectedThruCND == true)
                    {
                        retVal = (uint)OS_LAYER_RETURN_CODES.OS_OK;
                    }

                    if (retVal == (uint)OS_LAYER_RETURN_CODES.OS_OK)
                    {
                        m_VPNConnectionStatus = (uint)_VPN_CONNECTION_STATUS.VPN_CONNECTED;
                        _log.Info("GetVPNTunnelStatus : connection status becomes Vpn_Connect_Success");
                    }
                    // A failed check clears only VPN_DISCONNECTING; a VPN_CONNECTED status stays
                    // as it is when discovery fails.
                    if (retVal == (uint)OS_LAYER_RETURN_CODES.OS_ERR && m_VPNConnectionStatus == (uint)_VPN_CONNECTION_STATUS.VPN_DISCONNECTING)
                    {
                        m_VPNConnectionStatus = (uint)_VPN_CONNECTION_STATUS.VPN_UNKNOWN;
                        _log.Info("GetVPNTunnelStatus : connection status becomes Vpn_Unknown");
                    }
                }
            }
            _log.Info("GetVPNTunnelStatus : Return Value = {0}", retVal);
            return retVal;
        }

        /// <summary>
        /// Counts as connected when any network adapter reports a connection.
        /// </summary>
        private bool IsInternetConnected()
        {

            return EPCmdConnStatusHelper.Instance.IsAnyAdapterConnected();
        }
        /// <summary>
        /// VPN_CONNECT_SUCCESS and VPN_CONNECT_FAILURE are returned once and then reset to
        /// VPN_UNKNOWN, so a second call reports VPN_UNKNOWN; other states persist.
        /// </summary>
        public uint GetConnectionStatus()
        {
            uint connectionStatus = m_VPNConnectionStatus;

            if (connectionStatus == (uint)_VPN_CONNECTION_STATUS.VPN_CONNECT_SUCCESS ||
                connectionStatus == (uint)_VPN_CONNECTION_STATUS.VPN_CONNECT_FAILURE)
            {
                m_VPNConnectionStatus = (uint)_VPN_CONNECTION_STATUS.VPN_UNKNOWN;
            }

            return connectionStatus;
        }

        /// <summary>
        /// PreVPNFunction, PostVPNFunction and OnDLLExit do no work beyond logging and return
        /// OS_OK.
        /// </summary>
        public uint PreVPNFunction()
        {
            _log.TraceEnter();
            uint nStatus = (uint)OS_LAYER_RETURN_CODES.OS_OK;

            _log.Info("PreVPNFunction : Return Value = {0}", nStatus);
            _log.TraceExit();
            return nStatus;
        }
        public uint PostVPNFunction()
        {
            _log.TraceEnter();
            uint nStatus = (uint)OS_LAYER_RETURN_CODES.OS_OK;

            _log.Info("PostVPNFunction : Return Value = {0}", nStatus);
            _log.TraceExit();
            return nStatus;
        }
        public uint OnDLLExit()
        {
            _log.TraceEnter();
            uint nStatus = (uint)OS_LAYER_RETURN_CODES.OS_OK;
            
            _log.Info("OnDLLExit : Return Value = {0}", nStatus);
            _log.TraceExit();
            return nStatus;
        }
        #endregion

        /// <summary>
        /// Normalizes the command with logging allowed, keeps the text up to and including ".exe",
        /// and reports whether that file exists.
        /// </summary>
        public bool CheckVPNExistance(string strPath)
        {
            bool retVal = false;
            string cmdLineOfVpn = NormalizePath(strPath, true);
            int iIndexOfExe = cmdLineOfVpn.IndexOf(".exe", StringComparison.CurrentCultureIgnoreCase);
            string exePath = cmdLineOfVpn.Substring(0, iIndexOfExe + 4);
            try
            {
                if ((!String.IsNullOrEmpty(exePath)) && System.IO.File.Exists(exePath))
                {
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                _log.Error(@"CheckVPNExistance: Exception {0} {1}", ex.Message, ex.InnerException);
                retVal = false;
            }
            return retVal ;
        }
        /// <summary>
        /// Expands a command through the bus "var /parse" command, and falls back to expanding
        /// %NAME% environment variables itself when the bus returns the input unchanged; any
        /// exception yields an empty string.
        /// </summary>
        private string NormalizePath(string rawPath, bool logIntoBus = true)
        {
            try
            {
                string retVal;

                String commandText = "var /parse";
                string commandTextDocNotLogged = string.Empty;
                if (!logIntoBus)
                {
                    commandTextDocNotLogged = commandText + " /donotlog " + rawPath;
                }
                else
                {
                    commandTextDocNotLogged = commandText + " " + rawPath;
                }
                string ConverstionInput = string.Empty;
                // If the bus has no CustomDir, it is first set to the active profile path plus
                // "\Custom"; an empty profile path gives just "\Custom".
                String customDir = EPCmdProxy.Instance.GetBusVariableValue("CustomDir", true);
                if (string.IsNullOrEmpty(customDir))
                {
                    String activeProfile = ActivePath.GetActiveProfilePath();
                    if (string.IsNullOrEmpty(activeProfile))
                    {
                        _log.Info("value of activeProfile is null or empty");
                    }
                    // set CustomDir bus-variable     
                    string customDirPath = string.Format(@"{0}\{1}",activeProfile,"Custom");
                    BusVariable busVar = new BusVariable("CustomDir", customDirPath);                    
                    EPCmdProxy.Instance.SetBusVariable(busVar, true);

                }
                
                EPCmdProxy.Instance.ExecuteEPCmd(commandTextDocNotLogged, out ConverstionInput);
                // The fallback runs only when the parse result matches the input ignoring case and
                // the input contains '%'.
                if (ConverstionInput.ToLower().Equals(rawPath.ToLower()) && (rawPath.Contains('%')))
                {
                    ConverstionInput = string.Empty;
                    // Each piece between '%' signs is replaced by the environment variable of that
                    // name, or kept as is when no such variable exists; "%WINDIR%\x.exe" becomes
                    // WINDIR's value followed by "\x.exe", and "50%off" becomes "50off", losing
                    // the percent sign.
                    string[] splitStrings = rawPath.Split('%');
                    foreach (string iter in splitStrings)
                    {
                        try
                        {
                            if (string.IsNullOrEmpty(iter))
                                continue;
                            string envVar = System.Environment.GetEnvironmentVariable(iter);
                            if (string.IsNullOrEmpty(envVar))
                                ConverstionInput = ConverstionInput + iter;
                            else
                                ConverstionInput = ConverstionInput + envVar;
                        }
                        catch (Exception )
                        {
                            ConverstionInput = ConverstionInput + iter;
                        }
                    }
                }
                retVal = ConverstionInput; 
                

                return retVal;
            }
            catch (Exception e)
            {
                _log.Info("EXCEPTION = {0}",e.Message);
            }
            return string.Empty;
        }

        #region Private methods
        /// <summary>
        /// Reads the children of the root element's first child, so the expected shape is root,
        /// then container, then entries such as
        /// &lt;Cfg&gt;&lt;Client&gt;&lt;ConnectCLI&gt;…&lt;/ConnectCLI&gt;&lt;/Client&gt;&lt;/Cfg&gt;.
        /// </summary>
        private bool ParseInitParametersXml(string vpnClientConfigXml)
        {
            bool retStatus = false;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.InnerXml = vpnClientConfigXml;

                XmlNodeList configNodes = xmlDoc.DocumentElement.ChildNodes[0].ChildNodes;
                foreach (XmlNode configNode in configNodes)
                {
                    switch (configNode.Name)
                    {
                        case "ConnectCLI":
                            // An empty ConnectCLI, DisconnectCLI or monitoringenabled returns
                            // false, but entries processed before it remain stored; unknown
                            // element names are ignored, and Description may be empty.
                            if (string.IsNullOrEmpty(configNode.InnerText))
                            {
                                retStatus = false;
                                return retStatus;
                            }
                            AddConfigParams("ConnectCLI", configNode.InnerText);
                            break;
                        case "DisconnectCLI":
                            if (string.IsNullOrEmpty(configNode.InnerText))
                            {
                                retStatus = false;
                                return retStatus;
                            }
                            AddConfigParams("DisconnectCLI", configNode.InnerText);
                            break;
                        case "monitoringenabled":
                            if (string.IsNullOrEmpty(configNode.InnerText))
                            {
                                retStatus = false;
                                return retStatus;
                            }
                            AddConfigParams("monitoringenabled", configNode.InnerText);
                            break;
                        case "Description":
                            AddConfigParams("Description", configNode.InnerText);
                            break;
                    }
                }
                retStatus = true;
            }
            catch
            {
                // Malformed XML or a root element with no children ends up here and returns false.
                retStatus = false;
            }
            return retStatus;
        }
        /// <summary>
        /// Remove followed by Add means a later value replaces an earlier one under the same key
        /// instead of throwing on a duplicate.
        /// </summary>
        private void AddConfigParams(string key, string value)
        {
            if (_configParams.ContainsKey(key))
            {
                _configParams.Remove(key);
            }
            _configParams.Add(key, value);
        }
        #endregion
    }
}
