using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using System.Xml;

using sydeTix.Logger;
using sydeTix.CommonWrapperInterface;
using sydeTix.galroLor;
using sydeTix.VpnUtilities;


namespace sydeTix.ManagedCiscoVPN
{
    /// <summary>
    /// This class implements the VPNWrapper interfaces which will be used by the client UI to display the current connection
    /// status
    /// </summary>
    public class ManagedCiscoVPNWrapper :  IManagedVPNWrapperInterface
    {
        /// <summary>
        /// The single shared instance is created lazily under managedGenericLock, so concurrent
        /// first callers still get one object.
        /// </summary>
        private static ManagedCiscoVPNWrapper managedCiscoInstance = null;
        private static readonly object managedGenericLock = new object();

        /// <summary>
        /// This is static and public, so every caller sees and can change the same status.
        /// ConnectVPN, DisconnectVPN and GetConnectionStatus all move it between states.
        /// </summary>
        public static uint m_VPNConnectionStatus = (uint)VpnConnectionStatus.Vpn_Disconnected;
        /// <summary>
        /// This is in seconds. DisconnectVPN polls every 5 seconds, so 30 gives 30 / 5 = 6 registry
        /// checks before it gives up waiting.
        /// </summary>
        private const int DISCONNECT_TIMEOUT = 30;
        
        private sydeTix.Logger.IAppLog _log;
        private string REGPATH = @"SOFTWARE\Cisco Systems\VPN Client";
        private string CISCO_TUNNELESTABLISHED = "TunnelEstablished";
        private string CISCO_INSTALLPATH = "InstallPath";
        private string PROFILES_FOLDER = "Profiles";
        private string CISCO_EXE_VPNGUI = "vpngui.exe";

        private string CISCO_UI_PROCESSNAME = "vpngui";
        private string CISCO_EXE_VPNCLIENT = "vpnclient.exe";

        private bool m_bVPNExist;
        /// <summary>
        /// This is set only when vpngui is started without arguments. GetConnectionStatus uses it
        /// to notice that the UI was closed before a connection came up.
        /// </summary>
        private bool m_OneAndHalfClick;

        private IDictionary<string, string> _configParams;

        #region Constructors
        private ManagedCiscoVPNWrapper()
        {
            _log = new AppLog("`VPN:", true);
        }
        #endregion Constructors

        #region Public

        /// <summary>
        /// Returns the same instance on every call. Any exception during creation is swallowed and
        /// null is returned, so callers have to cope with null.
        /// </summary>
        public static ManagedCiscoVPNWrapper ManagedCiscoWrapperInstance
        {
            get 
            {
                try
                {
                    lock (managedGenericLock)
                    {
                        if (managedCiscoInstance == null)
                        {
                            managedCiscoInstance = new ManagedCiscoVPNWrapper();
                        }
                    }

                    return managedCiscoInstance;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// This keeps a reference to the caller's dictionary rather than a copy. AddConfigParams
        /// later writes parsed XML values into that same dictionary. ConnectVPN reads
        /// _configParams, so this must run before ConnectVPN.
        /// </summary>
        public bool ParseInitialParameters(Dictionary<string, string> InitParams)
        {
            bool bParsed = false;

            _configParams = InitParams;

            string vpnClientConfigurationXml;
            _configParams.TryGetValue("VpnClientConfiguration", out vpnClientConfigurationXml);
            // A missing or empty configuration entry counts as success, and the defaults in
            // ConnectVPN apply.
            if (!String.IsNullOrEmpty(vpnClientConfigurationXml))
            {
                bParsed = ParseInitParametersXml(vpnClientConfigurationXml);
            }
            else
            {
                // Empty return true
                bParsed = true;
            }

            return bParsed;
        }

        /// <summary>
        /// Blocks for up to 20 polls of 400 ms, about 8 seconds. Both the timeout and any exception
        /// are only logged, so the caller continues either way.
        /// </summary>
        public void WaitForCiscoWindow(System.Diagnostics.Process p)
        {
            try
            {
                _log.Info("Wait for cisco window is called");
                int iLoop = 0;
                bool bFound = false;
                IntPtr nonZeroPrevious = IntPtr.Zero;
                while (!bFound)
                {
                    // The handle is taken before Refresh so that a cached value can be compared
                    // with a fresh one. The wait ends only when both are non-zero and differ,
                    // meaning the process has replaced its first main window.
                    nonZeroPrevious = p.MainWindowHandle;
                    p.Refresh();
                    if (nonZeroPrevious != IntPtr.Zero && p.MainWindowHandle != IntPtr.Zero)
                    {
                        if (!p.MainWindowHandle.Equals(nonZeroPrevious))
                        {
                            _log.Info("Cisco Window Handle Found");
                            bFound = true;
                            break;
                        }
                    }
                    Thread.Sleep(400);
                    iLoop++;
                    if (iLoop == 20)
                    {
                        _log.Info("Cisco Window Handle not Found");
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                _log.Error("WaitForCiscoWindow : Exception {0}", ex.Message);
            }

        }

        /// <summary>
        /// This method is called by the client after the VPN DLL is loaded. A VPN product should ensure that registry flags
        /// are set. On success, VPN_SUCCESS is returned; on failure VPN_NOT_INSTALLED is returned.
        /// </summary>
        /// <returns>
        ///     On success, returns VPN_SUCCESS
        ///     On failure, returns VPN_NOT_INSTALLED
        /// </returns>
        public uint OnDLLInitialize()
        {
            _log.TraceEnter();
            _log.Info("OnDLLInitialize Entered");

            uint dwRet = (uint)VpnAPIOutput.Vpn_Success;

            //Check if CiscoVPN exits
            m_bVPNExist = CheckVPNExistance();

            if (!m_bVPNExist)
            {
                dwRet = (uint)VpnAPIOutput.Vpn_Not_Installed;
            }

            _log.Info("OnDLLInitialize : Return Value = {0}", dwRet);

            _log.TraceExit();

            return dwRet;
        }

        /// <summary>
        /// This method will be called when VPN is dissolved from memory.
        /// </summary>
        /// <returns>
        ///     Always returns VPN_SUCCESS
        /// </returns>
        public uint OnDLLExit()
        {
            _log.TraceEnter();

            uint dwRet = (uint)VpnAPIOutput.Vpn_Success;

            _log.Info("OnDLLExit : Return Value = {0}", dwRet);

            _log.TraceExit();

            return dwRet;
        }

        /// <summary>
        /// This method is called to connect to the VPN
        /// </summary>
        /// <param name="connParams">connection parameters holding user name, password, domain and selected destination</param>
        /// <returns>
        ///     On success, returns VPN_SUCCESS
        ///     On failure, returns VPN_NOT_INSTALLED
        /// </returns>

        public uint ConnectVPN(Dictionary<string, string> connParams)
        {   
            _log.TraceEnter();

            uint dwRet = (uint)VpnAPIOutput.Vpn_Not_Installed;

            // Cleared on every attempt, so the 1.5-click flag from an earlier connect cannot
            // affect this one.
            m_OneAndHalfClick = false;
    
            if(m_bVPNExist)
            {
                bool bRunningHidden = true;

                // With a null dictionary the status becomes ConnectFailed and Vpn_Not_Installed is
                // returned before anything is started.
                if (connParams == null)
                {
                    _log.Info("ManagedCiscoWrapper:: Connect(): connParams null reference, no action");
                    m_VPNConnectionStatus = (uint)VpnConnectionStatus.Vpn_ConnectFailed;
                    return dwRet;
                }

                //Check if the Cisco UI application is runnng and kill process if already running
                if (VpnUtils.IsProcessRunning(CISCO_UI_PROCESSNAME))
                {
                    _log.Info("ManagedCiscoWrapper:: Cisco UI is running, terminating this process before connecting");
                    bool shutdownSuccess = ShutdownCiscoApp();

                    if (!shutdownSuccess)
                    {
                        _log.Info("ManagedCiscoWrapper:: failed to terminate Cisco UI");
                    }                                       
                }

                m_VPNConnectionStatus = (uint)VpnConnectionStatus.Vpn_Connecting;

                string strUserName;                
                string strPassword;
                string strDomain;
                string strSelectedDestination;
                string strDefaultDestination;
                string strRunHiddenEnabled;
                
                connParams.TryGetValue("UserName", out strUserName);           
                connParams.TryGetValue("UserPassword", out strPassword);
                connParams.TryGetValue("UserDomain", out strDomain);                
                connParams.TryGetValue("SelectedDestination", out strSelectedDestination);
                _configParams.TryGetValue("DefaultDestination", out strDefaultDestination);
                _configParams.TryGetValue("RunHiddenEnabled", out strRunHiddenEnabled);

                // Any value other than "true", ignoring case and surrounding spaces, selects the
                // non-hidden mode, and so does a missing value.
                if (strRunHiddenEnabled != null && strRunHiddenEnabled.Trim().Equals("true", StringComparison.CurrentCultureIgnoreCase))
                {
                    bRunningHidden = true; 
                }
                else
                {
                    bRunningHidden = false; 
                }

                //if selecteddestination is not found read it from config xml file
                string destination = !string.IsNullOrEmpty(strSelectedDestination) ? 
                                        strSelectedDestination : strDefaultDestination; 


                string installpath = GetCiscoInstalledPath();

                if (installpath != null)
                {                    
                    string commandstr = "";

                    // The install path read from the registry may or may not end in a backslash,
                    // so one is added before the file name is appended.
                    if(!installpath.EndsWith("\\"))
                    {
                        installpath = installpath + "\\";
                    }

                    string filepath = installpath + CISCO_EXE_VPNGUI;

                    try
                    {
                        //If the destination name is empty no action is performed
                        if (!string.IsNullOrEmpty(destination))
                        {
                            //If userName is present, then username@domain is formed
                            if (!string.IsNullOrEmpty(strUserName) && !string.IsNullOrEmpty(strDomain))
                            {
                                strUserName = strUserName + "@" + strDomain;
                                _log.Info("Username is concatenated with domain: {0}", strUserName);
                            }

                            // With both user and password, the choice is between "-c" and "-sc"
                            // according to bRunningHidden. Every value is escaped and wrapped in
                            // quotes so that spaces or quotes inside it stay one argument.
                            if (!string.IsNullOrEmpty(strUserName) && !string.IsNullOrEmpty(strPassword))
                            {
                                //2.0 or 1.0 click
                                _log.Info("Connect request for 1.0-click connection");

                                if (bRunningHidden)
                                {
                                    commandstr = "-c -sd -user \"" + EscapeArgument(strUserName) + "\" -pwd \"" + EscapeArgument(strPassword) + "\" \"" + EscapeArgument(destination) + "\"";
                                }
                                else
                                {
                                    commandstr = "-sc -sd -user \"" + EscapeArgument(strUserName) + "\" -pwd \"" + EscapeArgument(strPassword) + "\" \"" + EscapeArgument(destination) + "\"";
                                }
                            }
                            else if (!string.IsNullOrEmpty(strUserName) && string.IsNullOrEmpty(strPassword))
                            {
                                //1.25 click
                                _log.Info("Connect request for 1.25-click connection");
                                commandstr = "-c -sd -user \"" + EscapeArgument(strUserName) + "\" \"" + EscapeArgument(destination) + "\""; 
                            }
                        }

                        // Without any credentials the Cisco UI is started without arguments (1.5 click).
                        if (commandstr == string.Empty)
                        {
                            _log.Info("Connect request for 1.5-click connection");
                            m_OneAndHalfClick = true;
                        }

                        // Starting the process here, but not its success, decides the return
                        // value. Any exception from the start, the wait or the window lookup makes
                        // the result ConnectFailed and Vpn_Not_Installed.
                        System.Diagnostics.Process p = System.Diagnostics.Process.Start(@filepath, commandstr);
                        //Will ensure the MainWindow Handle
                        WaitForCiscoWindow(p);

                        IntPtr ptr = IntPtr.Zero;
                        if (p != null)
                        {
                            EnableWindowTop ewtObj = new EnableWindowTop();
                            ptr = ewtObj.FindWindowHandle(p);
                            if (ptr != IntPtr.Zero)
                            {
                                ewtObj.BringWindowTop(ptr);
                            }
                            else
                            {
                                _log.Info("Cisco Handle is null");
                            }

                        }

                        // The status is left at Connecting. It is never set to Connected in this
                        // class, so callers see progress only through GetConnectionStatus and
                        // GetVPNTunnelStatus.
                        m_VPNConnectionStatus = (uint)VpnConnectionStatus.Vpn_Connecting;
                        dwRet = (uint)VpnAPIOutput.Vpn_Success;

                    }
                    catch (Exception ex)
                    {
                        _log.Error("ConnectVPN: Exception {0} {1}", ex.Message, ex.InnerException);
                        m_VPNConnectionStatus = (uint)VpnConnectionStatus.Vpn_ConnectFailed;
                        dwRet = (uint)VpnAPIOutput.Vpn_Not_Installed;
                    }
                }
            }

            _log.Info("ConnectVPN : Return Value = {0}", dwRet);

            _log.TraceExit();

            return dwRet;
        }

        /// <summary>
        /// This method is called to get the gateway list from the VPN
        /// </summary>
        /// <param name="szBuffer">buffer which will be filled with the VPN Gateways in the list
        ///                                with '\n' separator.
        /// </param>
        /// <param name="nBuffer">Size of the buffer.</param>
        /// <param name="nBytesWritten">Total characters written to szBuffer by the VPN</param>
        /// <returns>
        ///     On success, returns VPN_SUCCESS
        ///     If no gateway is found, returns VPN_NOT_INSTALLED
        /// </returns>
        public uint GetVPNGatewayList(System.Text.StringBuilder szBuffer, uint nBuffer, ref uint nBytesWritten)
        {   
            _log.TraceEnter();

            uint dwRet = (uint)VpnAPIOutput.Vpn_Success;

            // If the client is not installed, or its path cannot be read, the result stays
            // Vpn_Success and nothing is written to the buffer.
            if(m_bVPNExist)
            {
                string fileName;
                string installpath = GetCiscoInstalledPath();

                if (installpath != null)
                {
                    if (!installpath.EndsWith("\\"))
                    {
                        installpath = installpath + "\\";
                    }

                    // Connection profiles are the .pcf files in the "Profiles" folder under the
                    // install path. Each file name without its extension is reported as a gateway
                    // name.
                    installpath += PROFILES_FOLDER;

                    //Get the pcf files available in the profiles folder and load their names to a list
                    DirectoryInfo dirInfo = new DirectoryInfo(installpath);
                    FileInfo[] filesinfo = dirInfo.GetFiles("*.pcf");

                    int totalFiles = filesinfo.Count();
                    for (int loopCtr = 0; loopCtr < totalFiles; loopCtr++)
                    {
                        FileInfo fileInfo = filesinfo.ElementAt(loopCtr);
                        fileName = fileInfo.ToString();
                        // The name is cut at the first ".pcf". For example, "Office.pcf" gives
                        // "Office".
                        int i = fileName.IndexOf(".pcf", StringComparison.OrdinalIgnoreCase);
                        string parsedfileName = fileName.Substring(0, i);
                        
                        // Names are appended to whatever szBuffer already holds and are separated
                        // by '\n'. nBuffer does not limit how much is written.
                        szBuffer.Append(parsedfileName);
                        szBuffer.Append('\n');

                    }

                    //Remove the tailing new line character
                    if (szBuffer.Length == 0)
                    {
                        dwRet = (uint)VpnAPIOutput.Vpn_Not_Installed;
                    }
                    else
                    {
                        szBuffer.Remove(szBuffer.Length - 1, 1);
                        nBytesWritten = (uint)szBuffer.Length;
                        if (nBytesWritten <= 0)
                        {
                            dwRet = (uint)VpnAPIOutput.Vpn_Not_Installed;
                        }
                    }
                }
                
            }

            _log.Info("GetVPNGatewayList : Return Value = {0}", dwRet);

            _log.TraceExit();

            return dwRet;
        }

        /// <summary>
        /// This method is called to disconnect from the VPN
        /// </summary>
        /// <returns>
        ///     Always returns VPN_SUCCESS
        /// </returns>
        public uint DisconnectVPN()
        {   
            _log.TraceEnter();

            uint dwRet = (uint)VpnAPIOutput.Vpn_Success;

            if (m_bVPNExist)
            {
                string installpath = GetCiscoInstalledPath(); 
                if (installpath != null)
                {
                    string commandstr = "disconnect";
                    
                    // The backslash is added unconditionally here, unlike in ConnectVPN.
                    string filepath = installpath + "\\" + CISCO_EXE_VPNCLIENT;

                    ProcessStartInfo disconnect = new ProcessStartInfo();
                    disconnect.WindowStyle = ProcessWindowStyle.Hidden;
                    disconnect.Arguments = commandstr;
                    disconnect.FileName = filepath;
                    // "vpnclient.exe disconnect" returns before the tunnel is down. The
                    // TunnelEstablished registry value is therefore polled afterwards.
                    Process.Start(disconnect);

                    // Cisco document says vpnclient.exe disconnect is asynchronous api.  Need to wait for (6) 5 seconds to confirm 
                    // client disconnect from the VPN.
                    for (int i = 0; i < DISCONNECT_TIMEOUT / 5; i++)
                    {
                        if (GetDWORDValue(Registry.LocalMachine, REGPATH, CISCO_TUNNELESTABLISHED) == 0)
                        {
                            dwRet = (uint)VpnAPIOutput.Vpn_Success;
                            break;
                        }

                        Thread.Sleep(5 * 1000);
                    }
                }
            }

            // The status becomes Disconnected whether or not the tunnel was seen to go down. The
            // return value is Vpn_Success in every path.
            m_VPNConnectionStatus = (uint)VpnConnectionStatus.Vpn_Disconnected;
            
            _log.Info("DisconnectVPN : Return Value = {0}", dwRet);

            _log.TraceExit();

            return dwRet;
        }

        /// <summary>
        /// This method is called to get the VPN tunnel status
        /// </summary>
        /// <returns>
        ///     VPN_SUCCESS - if VPN tunnel is up
        ///     VPN_FAILED - if VPN tunnel is down
        /// </returns>
        public uint GetVPNTunnelStatus()
        {   
            _log.TraceEnter();

            uint dwRet = (uint)VpnMethodReturn.Vpn_Failed;

            if (m_bVPNExist)
            {
                // Only a TunnelEstablished value of exactly 1 counts as up. A missing key, a
                // missing value or a read error gives 0, which counts as down.
                uint dwTunnelStatus = GetDWORDValue(Microsoft.Win32.Registry.LocalMachine, REGPATH, CISCO_TUNNELESTABLISHED);

                if (1 == dwTunnelStatus)
                {
                    dwRet = (uint)VpnMethodReturn.Vpn_Success;
                }
                else
                {
                    dwRet = (uint)VpnMethodReturn.Vpn_Failed;                    
                }
            }
            
            _log.Info("GetVPNTunnelStatus : Return Value = {0}", dwRet);

            _log.TraceExit();

            return dwRet;
        }

        /// <summary>
        /// This method is called to get the VPN connection status
        /// </summary>
        /// <returns>
        ///     VPN_CONNECTED - VPN is connected
        ///     VPN_DISCONNECTED - Vpn is not connected
        ///     VPN_CONNECTING - connection to the VPN is in progress
        ///     VPN_CONNECTION_FAILED - Connection to VPN was failed
        ///     
        /// </returns>
        public uint GetConnectionStatus()
        {
            // Reading the status has side effects. Connected and ConnectFailed are each reported
            // once, and then the stored status is reset to Disconnected.
            uint dwRet = m_VPNConnectionStatus;

            // When connecting without arguments, the user types the credentials in the UI. If the
            // UI process is gone while the status is still Connecting, the attempt is reported as
            // failed.
            if (m_VPNConnectionStatus == (uint)VpnConnectionStatus.Vpn_Connecting && m_OneAndHalfClick && !VpnUtils.IsProcessRunning(CISCO_UI_PROCESSNAME))
            {
                //solving problem where if you push 1.5 click and the process is ended because of bad user credentials the state 
                //is still connecting and the client does not know it has failed.
                _log.Info("Started to connect 1.5-click , Cisco app is not running, returning connection status Vpn_ConnectFailed");
                m_VPNConnectionStatus = (uint)VpnConnectionStatus.Vpn_Disconnected;
                dwRet = (uint)VpnConnectionStatus.Vpn_ConnectFailed;
            }

            // After a final result has been handed out, the stored status goes back to
            // Disconnected, so the next query does not report the same result again.
            if (dwRet == (uint)VpnConnectionStatus.Vpn_Connected ||
                 dwRet == (uint)VpnConnectionStatus.Vpn_ConnectFailed)
            {
                m_VPNConnectionStatus = (uint)VpnConnectionStatus.Vpn_Disconnected;
            }
            
           return dwRet;
        }

        #endregion Public

        /// <summary>
        /// This method is called by the client before opening a VPN connection.
        /// </summary>
        /// <returns>
        ///     Always returns VPN_SUCCESS
        /// </returns>
        public uint PreVPNFunction()
        {
            _log.TraceEnter();

            uint dwRet = (uint)VpnMethodReturn.Vpn_Success;

            _log.Info("PreVPNFunction : Return Value = {0}", dwRet);

            _log.TraceExit();

            return dwRet;
        
        }

        /// <summary>
        /// This method is called by the client after closing a VPN connection.
        /// </summary>
        /// <returns>
        ///     Always returns VPN_SUCCESS
        /// </returns>
        public uint PostVPNFunction()
        {
            _log.TraceEnter();

            uint dwRet = (uint)VpnMethodReturn.Vpn_Success;

            _log.Info("PostVPNFunction : Return Value = {0}", dwRet);

            _log.TraceExit();

            return dwRet;
        }

        /// <summary>
        /// Gets the DWORD data stored at a particular registry key
        /// </summary>
        /// <param name="hiveKey">registry hive to read from</param>
        /// <param name="strSubKey">sub key path</param>
        /// <param name="dwValue">name of the value</param>
        /// <returns>
        ///     Unsigned long value corresponding to the key, 0 if it can not be read
        /// </returns>
        public uint GetDWORDValue(Microsoft.Win32.RegistryKey hiveKey, string strSubKey, string dwValue)
        {	        
            // Returns 0 when the key or the value is missing or cannot be read. Callers cannot
            // tell these cases from a stored 0.
            object result = null;
            string errorStr;
            Microsoft.Win32.RegistryKey hResultHandle = null;
            try
            {
                // The opened key is closed only when the value was found. The early returns and
                // exceptions leave it to be released later.
                hResultHandle = hiveKey.OpenSubKey(strSubKey);
                if (hResultHandle == null)
                {
                    return 0;
                }
                result = hResultHandle.GetValue(dwValue);
                
                if (result == null)
                {
                    return 0;
                }
                hResultHandle.Close();
                hiveKey.Close();
            }
            catch (Exception e)
            {
                errorStr = e.Message;
                _log.Info("Registry Error:", errorStr);
                return 0;
            }

            // The stored value is converted through its text form, so a DWORD value parses to the
            // same unsigned number.
            return uint.Parse(result.ToString());        
        }
        
        /// <summary>
        /// Gets the string type data stored at a particular registry key
        /// </summary>
        /// <param name="hiveKey">registry hive to read from</param>
        /// <param name="strSubKey">sub key path</param>
        /// <param name="strValue">name of the value</param>
        /// <returns>
        ///     String value corresponding to the key
        /// </returns>
        public string GetStringValue(Microsoft.Win32.RegistryKey hiveKey, string strSubKey, string strValue)
        {   
            // Returns null when the key or the value is missing or on any read error. Otherwise it
            // returns the value as text.
            object result = null;
            Microsoft.Win32.RegistryKey hResultHandle = null;
            string errorStr;

            try
            {                
                hResultHandle = hiveKey.OpenSubKey(strSubKey);
                if (hResultHandle == null)
                {
                    return null;
                }

                result = hResultHandle.GetValue(strValue);

                if (result == null)
                {
                    return null;
                }
                hResultHandle.Close();
                hiveKey.Close();
            }
            catch (Exception e)
            {
                errorStr = e.Message;
                _log.Info("Registery Error:", errorStr);
                return null;
            }

            return result.ToString();
        }
        
        /// <summary>
        /// Identifies if the Cisco VPN Client exists in the system
        /// </summary>
        /// <returns>
        ///     returns true if Cisco VPN Client found else false
        /// </returns>
        public bool CheckVPNExistance()
        {
            bool bVPNExists = false;
            // The client counts as installed exactly when the InstallPath value can be read under
            // the client's HKLM key. The folder itself is not checked.
            string strInstallPath = GetStringValue(Microsoft.Win32.Registry.LocalMachine, REGPATH, CISCO_INSTALLPATH);

            if (strInstallPath != null)
                bVPNExists = true;
            return bVPNExists;
        }
        
        /// <summary>
        ///     Returns the path where Cisco VPN Client has been installed
        /// </summary>
        /// <returns>
        ///     String corresponding to the path of installation of Cisco VPN Client
        /// </returns>
        public string GetCiscoInstalledPath()
        {
            // This reads the registry on each call and can return null, so every caller checks for
            // null before building paths.
            return GetStringValue(Microsoft.Win32.Registry.LocalMachine, REGPATH, CISCO_INSTALLPATH);
        }
        #region Private methods

        /// <summary>
        ///     Parses the vpnClientConfigXml string and reads the key-value pairs
        /// </summary>
        /// <param name="vpnClientConfigXml"></param>
        /// <returns>
        ///     boolean value, true - if xml is parsed, else false
        /// </returns>
        private bool ParseInitParametersXml(string vpnClientConfigXml)
        {
            // Parse XML
            try
            {                
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.InnerXml = vpnClientConfigXml;
                // Only the children of the first child of the root element are read. A document
                // without that shape throws, and the method returns false.
                XmlNodeList xmlNodeList = xmlDoc.DocumentElement.ChildNodes[0].ChildNodes;
                foreach (XmlNode node in xmlNodeList)
                {
                    switch (node.Name)
                    {                        
                        case "RunHiddenEnabled":
                            {                                
                                // Parsing stores the comparison result as lowercase "true" or
                                // "false". ConnectVPN later reads this same key.
                                bool value = node.InnerText.Trim().ToLower().Equals("false", StringComparison.CurrentCultureIgnoreCase);
                                AddConfigParams("RunHiddenEnabled", value.ToString().ToLower());
                            }
                            break;
                        case "DefaultDestination":
                            {
                                // The text is stored as given, without trimming. An empty element
                                // gives an empty default, which ConnectVPN treats as no
                                // destination.
                                AddConfigParams("DefaultDestination", node.InnerText.ToString());
                            }
                            break;
                        default:
                            break;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces an existing key instead of throwing on a duplicate, so the last matching XML
        /// element wins.
        /// </summary>
        private void AddConfigParams(string key, string value)
        {
            if (_configParams.ContainsKey(key))
            {
                _configParams.Remove(key);
            }
            
            _configParams.Add(key, value);
        }

        /// <summary>
        /// Escapes a value so that it stays a single quoted command line argument
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (value == null)
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder();
            int backslashes = 0;

            foreach (char ch in value)
            {
                // Backslashes are only counted at first. Whether they need doubling depends on the
                // character that follows them.
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Backslashes before a quote are doubled, and one more backslash escapes the quote
                // itself. For example, a\"b becomes a\\\"b.
                if (ch == '"')
                {
                    escaped.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes that are not followed by a quote are literal and are copied
                    // unchanged. For example, C:\x stays C:\x.
                    escaped.Append('\\', backslashes);
                }

                backslashes = 0;
                escaped.Append(ch);
            }

            // Trailing backslashes are doubled so that they do not escape the closing quote the
            // caller adds. For example, dir\ becomes dir\\.
            escaped.Append('\\', backslashes * 2);

            return escaped.ToString();
        }
        
        /// <summary>
        /// Kills the running Cisco UI process and waits until no such process is left
        /// </summary>
        private bool ShutdownCiscoApp()
        {
            bool bShutdownSucessful = false;

            Process[] processes = Process.GetProcessesByName(CISCO_UI_PROCESSNAME);

            if (processes.Length > 0)
            {
                _log.Info("Need to shutdown Cisco UI app");

                foreach (Process process in processes)
                {
                    process.Kill();
                }

                while (!bShutdownSucessful)
                {
                    // Kill does not wait for the process to exit, so the process list is polled
                    // every 250 ms.
                    Thread.Sleep(250);
                    processes = Process.GetProcessesByName(CISCO_UI_PROCESSNAME);
                    if (processes.Length == 0)
                    {
                        bShutdownSucessful = true;
                    }
                }
            }
            else
            {
                bShutdownSucessful = true;
            }

            return bShutdownSucessful;
        }
        #endregion Private methods
    }


}
