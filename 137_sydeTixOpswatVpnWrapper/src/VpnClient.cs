/*
 * Drives one configured VPN product through the OESIS manager singleton: detection, connect,
 * disconnect, profile listing and tunnel-state checks. The calls must come in order:
 * InitializeOpswatCom sets the init flag, then IsConfiguredVPNInstalled stores the matched
 * product. Only after that do InitializeTunnelMonitoring and the invoke-based methods work,
 * because GetInvokeParamsInstance builds every request from that product. Each operation is one
 * OesisDoInvoke call with a method ID, often gated by IsSupportedMethod. Connect and disconnect
 * run on new threads that share this object's fields, and connect failures surface through the
 * static OpswatWrapper.m_VPNConnectionStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GenOpswatAdapter;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;

namespace sydeTix.OpswatVpnWrapper
{
    public class VpnClient
    {
        /// <summary>
        /// Security interface ID that GetInvokeParamsInstance puts on every request and that
        /// filters product detection; a few GUI and support calls override it on their own copy of
        /// the request.
        /// </summary>
        private const int m_interfaceId = 6;
        /// <summary>
        /// Holds "opswat" or "custom", compared case-sensitively. It must be set before
        /// InitializeTunnelMonitoring or IsTunnelConnected, since both call Equals on it, and
        /// InitializeTunnelMonitoring may rewrite it to "custom".
        /// </summary>
        public string MonitoringMethod { get; set; }
        /// <summary>
        /// Product matched by IsConfiguredVPNInstalled. GetInvokeParamsInstance copies its ID and
        /// version into every request, so it must be non-null before any invoke.
        /// </summary>
        private OESISProduct m_OesisProduct;
        /// <summary>
        /// Captured once at construction from the singleton; every invoke and error-description
        /// lookup in this class goes through this reference.
        /// </summary>
        public OesisManager m_oesisManager = OesisManager.Instance;
        /// <summary>
        /// Set by InitializeOpswatCom and cleared by UnInitializeOpswatCom; it gates detection,
        /// monitoring setup and IsSupportedMethod.
        /// </summary>
        private bool m_bOesisInitSuccess = false;
        /// <summary>
        /// Set only after a successful switch to API mode; DeInitializeApiMode switches back only
        /// while it is true.
        /// </summary>
        private bool m_ApiInitialized = false;
        /// <summary>
        /// Created only for "custom" monitoring and left null if its Initialize fails, which makes
        /// IsTunnelConnected report false.
        /// </summary>
        private CNDTunnelMonitor m_CNDMonitorHelper;
        /// <summary>
        /// Each connect or disconnect call starts a new thread and replaces the stored reference.
        /// </summary>
        private Thread _connectThread;
        private Thread _disconnectThread;
        private AppLog m_log;
        public VpnClient()
        {
            m_log = new AppLog("`VPN:", true);
        }   
    
    
        /// <summary>
        /// Initializes the Opswat Communication.
        /// </summary>
        /// <returns></returns>
        public bool InitializeOpswatCom()
        {
            // Only checks the captured manager reference; no framework call is made here.
            m_bOesisInitSuccess = (m_oesisManager != null);
            m_log.Verbose("InitializeOpswatCom returns {0}", m_bOesisInitSuccess.ToString());
            return m_bOesisInitSuccess;
        }

        /// <summary>
        /// API to check if the configured VPN is installed or not
        /// </summary>
        /// <returns></returns>
        public bool IsConfiguredVPNInstalled(int configuredProductID)
        {
            if (m_oesisManager == null)
            {
                m_log.Verbose("IsConfiguredVPNInstalled:: Oesis Manager is NULL, returning FALSE");
                return false;
            }

            bool res = false;
            // Detection needs the init flag from InitializeOpswatCom, so calling this first
            // returns false without querying the framework.
            if (!m_bOesisInitSuccess)
            {
                m_log.Verbose("IsConfiguredVPNInstalled:: Oesis Initialization is not successful, returning FALSE");
                return res;
            }

            m_log.Info("**** IsConfiguredVPNInstalled ****");

            List<OESISProduct> DetectedProducts = new List<OESISProduct>();
            try
            {
                //Returns the list of OESIS products supported by OESIS Framework. The list include products detected, not detected, and not supported by Detector module.
                DetectedProducts = m_oesisManager.OesisDetectProductsByInterfaceId(m_interfaceId);
                m_log.Verbose("Detected the list of OESIS Products supported");
                
                // The first product whose ID equals the configured one wins and becomes
                // m_OesisProduct, which every later request depends on. When nothing matches,
                // m_OesisProduct keeps whatever an earlier call set.
                foreach (OESISProduct eachProduct in DetectedProducts)
                {
                    if (eachProduct.ProductID == configuredProductID)
                    {
                        m_OesisProduct = eachProduct;
                        res = true;
                        m_log.Info("Configured VPN is found, productID {0}", eachProduct.ProductID);
                        break;
                    }
                }

                if (!res)
                {
                    m_log.Verbose("Configured VPN is not found, Configured Product ID - {0}", configuredProductID);
                }   
            }
            catch (OesisException e)
            {
                // A framework failure is logged and the method returns false, the same result as
                // not found.
                string err = m_oesisManager.GetErrorDescription(e.ErrorCode);
                m_log.Info("IsConfiguredVPNInstalled: EXCEPTION! Error code: {0}, Error descr: {1}", e.ErrorCode, err);
            }

            return res;
        }

        /// <summary>
        /// Checks to which mode tunnel monitoring should be done, Opswat API mode or through CND
        /// </summary>
        public void InitializeTunnelMonitoring()
        {
            // Does nothing until both initialization and detection have succeeded, leaving
            // MonitoringMethod unchanged and no CND helper created.
            if (m_bOesisInitSuccess && m_OesisProduct != null)
            {
                // OPSWAT monitoring relies on the GetActiveProfile method. A product that does not
                // list it falls back to custom monitoring, so "opswat" with no GetActiveProfile in
                // the supported list becomes "custom".
                if (this.MonitoringMethod.Equals("opswat") && !IsSupportedMethod((int)OesisVpnXml.MethodType.GetActiveProfile))
                {
                    this.MonitoringMethod = "custom";
                }

                if (this.MonitoringMethod.Equals("custom"))
                {
                    m_CNDMonitorHelper = new CNDTunnelMonitor();
                    // A helper whose initialization fails is dropped rather than kept, so
                    // IsTunnelConnected logs and returns false instead of using it.
                    if (!m_CNDMonitorHelper.Initialize())
                    {
                        m_CNDMonitorHelper = null;
                    }
                }
            }
        }

        /// <summary>
        /// Switch to API mode.
        /// </summary>
        public void InitializeApiMode()
        {
            m_log.Info("**** InitializeApiMode ****");

            // An unsupported product stays in GUI mode and m_ApiInitialized stays false, so
            // DeInitializeApiMode later skips the switch back.
            if (IsSupportedMethod((int)OesisVpnXml.MethodType.SwitchInterfaceGUItoAPI))
            {
                m_log.Verbose("InitializeApiMode  is supported.");
                try
                {
                    InvokeParam invokeParam;
                    GetInvokeParamsInstance(out invokeParam);
                    invokeParam.MethodId = (int)OesisVpnXml.MethodType.SwitchInterfaceGUItoAPI;
                    m_log.Verbose("InitializeApiMode::Call OesisDoInvoke START");
                    m_oesisManager.OesisDoInvoke(ref invokeParam);
                    m_log.Verbose("InitializeApiMode::Call OesisDoInvoke END");
                    // Recorded only after the invoke returns without exception, so
                    // DeInitializeApiMode switches back only from a confirmed API mode.
                    m_ApiInitialized = true;
                    m_log.Info("Switched to Api Mode");
                }
                catch (OesisException ex)
                {
                    string err = m_oesisManager.GetErrorDescription(ex.ErrorCode);
                    string errLog = ex.ErrorLog;

                    m_log.Info("Failed to switch to Api Mode,InitializeApiMode:: error - {0}, Error Log - {1}", err, errLog);
                }
            }
        }

        /// <summary>
        /// Depending on the wrapper mode calls deinitialize Public API.
        /// </summary>
        public void UnInitializeOpswatCom()
        {
            try
            {
                if (m_bOesisInitSuccess) // Deinitialize PublicAPI only if it was initialized properly
                {
                    m_log.Verbose("DeInitializeApiMode call START");
                    // OESIS errors from the switch back are caught inside DeInitializeApiMode, so
                    // the flag below is still cleared. After that, IsConfiguredVPNInstalled and
                    // IsSupportedMethod return false until InitializeOpswatCom runs again.
                    this.DeInitializeApiMode();
                    m_log.Verbose("DeInitializeApiMode call END");
                    m_bOesisInitSuccess = false;
                }
            }
            catch (OesisException ex)
            {
                string err = m_oesisManager.GetErrorDescription(ex.ErrorCode);
                string errLog = ex.ErrorLog;
                m_log.Info("UnitializeOpswatCom exception, Error - {0}, Error Log - {1}", err, errLog);
            }
            
        }

        /// <summary>
        /// Switch to CLI Mode 
        /// </summary>
        public void DeInitializeApiMode()
        {
            // Fixed two-second pause on the calling thread before any check, even when API mode
            // was never entered; on the disconnect path it comes after the Disconnect invoke.
            System.Threading.Thread.Sleep(2000);

            m_log.Info("**** DeInitializeApiMode ****");

            // Skips the switch when API mode was never entered, for example after a GUI (1.5
            // click) connect.
            if (this.m_ApiInitialized)
            {
                try
                {
                    InvokeParam invokeParam;
                    GetInvokeParamsInstance(out invokeParam);

                    m_log.Verbose("DeInitializeApiMode::Call OesisDoInvoke START");
                    invokeParam.MethodId = (int)OesisVpnXml.MethodType.SwitchInterfaceAPItoGUI;
                    m_log.Verbose("DeInitializeApiMode::Call OesisDoInvoke END");
                    m_oesisManager.OesisDoInvoke(ref invokeParam);

                    m_log.Info("Switched to CLI Mode successfully");
                }
                catch (OesisException ex)
                {
                    string err = m_oesisManager.GetErrorDescription(ex.ErrorCode);
                    string errLog = ex.ErrorLog;
                    m_log.Info("Failed to switch back to CLI Mode");
                    m_log.Verbose("DeInitializeApiMode exception, Error - {0}, Error Log - {1}", err, errLog);
                }
            }
        }

        /// <summary>
        /// API to connect to VPN gateway using OESIS public API or Activate GUI
        /// </summary>
        /// <param name="connectParam">XML connection parameters</param>
        public void InvokeConnect(Dictionary<string, string> connectParam)
        {
            m_log.Info("**** InvokeConnect ****");
            // The thread receives one object[] holding the parameter dictionary and the manager,
            // unpacked here by position, so the order in the Start call below must match.
            ParameterizedThreadStart threadStart = (p =>
            {
                Dictionary<string, string> connPara = (p as object[])[0] as Dictionary<string, string>;
                OesisManager mgr = (p as object[])[1] as OesisManager;

                PerformAsyncConnect(connPara, mgr);

            });
            // Returns as soon as the thread starts. The caller gets no result; failures show up
            // only through OpswatWrapper.m_VPNConnectionStatus and the log.
            _connectThread = ManagedThread.CreateThread("Opswat Connect Thread", threadStart);
            _connectThread.Start(new object[] { connectParam, m_oesisManager });
        }

        private void PerformAsyncConnect(Dictionary<string, string> connectParam, OesisManager mgr)
        {
            // Only OesisException is caught here; the GUI close and activate helpers catch their
            // own errors.
            try
            {
                m_log.Info("**** PerformAsyncConnect ****");
                bool useGUI = false;

                string userName, userPwd, pin, onlyVisible = null, authbycertificate = null;
                if (connectParam.Count > 0)
                {
                    connectParam.TryGetValue("AuthByCertificate", out authbycertificate);
                    connectParam.TryGetValue("UserName", out userName);
                    connectParam.TryGetValue("UserPassword", out userPwd);
                    connectParam.TryGetValue("Pin", out pin);
                    // The GUI path is chosen when certificate auth is absent or "false" (ignoring
                    // case and surrounding spaces) and either the user name or the password is
                    // missing. For example, {UserName: "u"} alone gives GUI, while
                    // {AuthByCertificate: "true"} gives the API path even without credentials.
                    if (
                        (string.IsNullOrEmpty(authbycertificate) || (authbycertificate.Trim().Equals("false",StringComparison.CurrentCultureIgnoreCase)))
                        && (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(userPwd)))
                    {
                        useGUI = true;
                    }

                    // Read only when the dictionary is non-empty. After an API connect, a value of
                    // exactly "true" (case-sensitive) also brings up the product GUI.
                    connectParam.TryGetValue("RunHiddenEnabled", out onlyVisible);
                }
                else
                {
                    // An empty dictionary always means a GUI connect.
                    useGUI = true;
                }

                // Close Product GUI if it was auto-launched
                InvokeCloseProductGui();

                // Both paths run after the GUI close above, and that call swallows its own errors,
                // so a failed close does not stop the connect.
                if (useGUI)
                {
                    m_log.Verbose("1.5 click connection, activating the Product GUI");

                    //1.5 click connect
                    InvokeActivateProductGui();
                }
                else
                {
                    m_log.Verbose("1 click connection, initializing the API Mode");
                    //1 click connect 
                    InitializeApiMode();

                    // Needs m_OesisProduct from detection. The conversion below fills InParam with
                    // the fixed Profile/User/Password/Pin rows that Connect reads.
                    InvokeParam invokeParam;
                    GetInvokeParamsInstance(out invokeParam);

                    ConvertConnectParamsToInvokeParams(ref invokeParam, connectParam);

                    invokeParam.MethodId = (int)OesisVpnXml.MethodType.Connect;
                    m_log.Verbose("Call OesisDoInvoke method to connect to VPN.");
                    m_oesisManager.OesisDoInvoke(ref invokeParam);
                    m_log.Verbose("Return from OesisDoInvoke method used to connect to VPN.");

                    if (onlyVisible != null && onlyVisible.Equals("true"))
                    {
                        m_log.Info("Visible flag is TRUE, invoking ActivateGUI() API");
                        InvokeActivateProductGui();
                    }
                }
            }
            catch (OesisException ex)
            {
                string err = m_oesisManager.GetErrorDescription(ex.ErrorCode);
                string errlog = ex.ErrorLog;
                
                /*
                 * Check if the return code belongs to following list
                 * 1. General error
                 * 2. Authentication Failure
                 * 
                 * In both the cases, we need not 
                 * 1. Retry connection,
                 * 2. Set config to NOT connected
                 * 3. Report disconnect
                 */
                if (ex.ErrorCode == -3 ||
                        ex.ErrorCode == -1)
                {
                    // Either of the two codes listed above maps to the authentication-failed
                    // status. The static field is shared with OpswatWrapper and is written here
                    // from the background thread.
                    OpswatWrapper.m_VPNConnectionStatus = (uint)EPEnums.RTRVPNStatus.ReasonAuthenticationFailed; //Code for authentication failure
                    m_log.Info("Authentication failure or a General error from VPN.");
                }
                else
                {
                    // Resetting the status to 8, not connected.
                    OpswatWrapper.m_VPNConnectionStatus = (uint)EPEnums.RTRVPNStatus.NotConnected; //Code for not connected yet.
                    m_log.Info("Connection failure");
                } 
                
                // API mode is left after every OESIS failure on this path; when InitializeApiMode
                // never succeeded this only costs the two-second pause.
                DeInitializeApiMode();
                m_log.Info("PerformAsyncConnect:: EXCEPTION! Error code {0}, description - {1}",
                    ex.ErrorCode, err);
            }
        }

        /// <summary>
        ///  Invokes ActivateGUI() method in case of 1.5 click connect or 102 error code from Connect()
        /// </summary>
        private void InvokeActivateProductGui()
        {
            m_log.Info("**** InvokeActivateProductGui ****");
            try
            {
                // ActivateGUI is preferred. Only when it is unsupported does the code launch the
                // product's start command itself, and when neither method is listed nothing
                // happens.
                if (IsSupportedMethod((int)OesisVpnXml.MethodType.ActivateGUI))
                {
                    InvokeParam invokeParam;
                    GetInvokeParamsInstance(out invokeParam);
                    // Interface ID 0 replaces the default from GetInvokeParamsInstance for this
                    // GUI call.
                    invokeParam.SecurityInterfaceid = 0;
                    invokeParam.MethodId = (int)OesisVpnXml.MethodType.ActivateGUI;
                    m_log.Verbose("InvokeActivateProductGui::OesisDoInvoke START");
                    m_oesisManager.OesisDoInvoke(ref invokeParam);
                    m_log.Verbose("InvokeActivateProductGui::OesisDoInvoke END");
                }
                else if (IsSupportedMethod((int)OesisVpnXml.MethodType.GetProductGUIStartCmd))
                {
                    InvokeParam invokeParam;
                    GetInvokeParamsInstance(out invokeParam);
                    invokeParam.SecurityInterfaceid = 0;
                    invokeParam.MethodId = (int)OesisVpnXml.MethodType.GetProductGUIStartCmd;
                    m_oesisManager.OesisDoInvoke(ref invokeParam);

                    //Output is a 2D object.
                    object[,] objAr = (object[,])invokeParam.OutParam;
                    // The start command is read from row 0, column 1 of the 2D output and passed
                    // whole to Process.Start(string), which treats it as the file to open.
                    string productGUIStartupCmd = (string)objAr[0, 1];

                    Process.Start(productGUIStartupCmd);
                }
            }
            catch (OesisException ex)
            {
                string errLog = ex.ErrorLog;
                string err = m_oesisManager.GetErrorDescription(ex.ErrorCode);
                m_log.Info("InvokeActivateProductGui:: EXCEPTION! Error code {0}, description - {1}",
                    ex.ErrorCode, err);
            }
            catch(Exception ex)
            {
                // Non-OESIS failures, such as a bad cast or a failed process start, are logged and
                // swallowed too, so the connect thread carries on.
                m_log.Info("InvokeActivateProductGui :: The following exception was raised: {0} ", ex.Message);
            }
            
        }

        /// <summary>
        ///  Invokes CloseGUI() method in case 1.5 click Connect after planted EP completes the login
        /// </summary>
        private void InvokeCloseProductGui()
        {
            m_log.Info("**** InvokeCloseProductGui ****");

            try
            {
                // The bus variable picks how the GUI is closed. For the one client name compared
                // here, the GUI processes are closed directly by name; for any other client, the
                // framework's CloseGUI is used when supported.
                string activeVPNName = EPCmdProxy.Instance.GetBusVariableValue("VPNClientName", false);
                if (activeVPNName == "Check Point")
                {
                    CloseProductGUI();
                }
                else if (IsSupportedMethod((int)OesisVpnXml.MethodType.CloseGUI))
                {
                    m_log.Verbose("IsSupportedMethod returns Success. Trying to close the Product GUI.");        
                    InvokeParam invokeParam;
                    GetInvokeParamsInstance(out invokeParam);
                    invokeParam.SecurityInterfaceid = 0;
                    invokeParam.MethodId = (int)OesisVpnXml.MethodType.CloseGUI;
                    m_log.Verbose("InvokeCloseProductGui:: OesisDoInvoke START");
                    m_oesisManager.OesisDoInvoke(ref invokeParam);
                    m_log.Verbose("InvokeCloseProductGui:: OesisDoInvoke END");
                }
            }
            catch (OesisException ex)
            {
                string errLog = ex.ErrorLog;
                string err = m_oesisManager.GetErrorDescription(ex.ErrorCode);
                m_log.Info("InvokeCloseProductGui:: EXCEPTION! Error code {0}, description - {1}",
                    ex.ErrorCode, err);
            }
            catch (Exception ex)
            {
                m_log.Info("InvokeCloseProductGui :: The following exception was raised: {0} ", ex.Message);
            }
        }
        /// <summary>
        /// Closes the Product GUI. Issue - last gui get closed on OP_DISCONNECT
        /// </summary>
        public void CloseProductGUI()
        {
            Process[] tRGUI = null;
            // Looks for TrGUI processes first and searches for SR_GUI only when none exist, so at
            // most one of the two names is handled per call.
            if (((tRGUI = Process.GetProcessesByName("TrGUI")).Length) <= 0)
            {
                tRGUI = Process.GetProcessesByName("SR_GUI");
            }
            if (tRGUI != null && (tRGUI.Count() > 0))
            {
                foreach (Process TrGUIProcess in tRGUI)
                {
                    // CloseMainWindow returns false when there is no main window or the close
                    // message could not be sent, so the process is killed at once. Otherwise it
                    // gets two seconds to exit before being killed.
                    if (!TrGUIProcess.CloseMainWindow())
                    {
                        TrGUIProcess.Kill();
                    }
                    else if (!TrGUIProcess.WaitForExit(2000))
                    {
                        TrGUIProcess.Kill();
                    }
                }
            }
        }

        /// <summary>
        /// API to Disconnect the active VPN connection
        /// </summary>
        public void InvokeDisconnect()
        {
            m_log.Info("**** InvokeDisconnect ****");
            // Runs synchronously on the caller's thread. An empty profile, which also covers query
            // failures, means there is nothing to disconnect and no thread is started.
            string activeProfile = GetActiveProfile();
            if (!activeProfile.Equals(string.Empty))
            {
                // The profile and manager are packed into the object[] in the order this lambda
                // unpacks them.
                ParameterizedThreadStart threadStart = (p =>
                {
                    string activeProf = (p as object[])[0] as string;
                    OesisManager mgr = (p as object[])[1] as OesisManager;

                    PerformAsyncDisconnect(activeProf, mgr);

                });

                _disconnectThread = ManagedThread.CreateThread("Opswat Disconnect Thread", threadStart);
                _disconnectThread.Start(new object[] { activeProfile, m_oesisManager });
            }
        }

        private void PerformAsyncDisconnect(string activeProfile, OesisManager mgr)
        {
            try
            {
                m_log.Info("**** PerformAsyncDisconnect ****");
                InvokeParam invokeParam;
                GetInvokeParamsInstance(out invokeParam);  
                // The active profile name is the only input Disconnect receives.
                invokeParam.InParam = activeProfile;
                invokeParam.MethodId = (int)OesisVpnXml.MethodType.Disconnect;
                
                //Invoke Disconnect
                m_oesisManager.OesisDoInvoke(ref invokeParam);
            }
            catch (OesisException ex)
            {
                string err = m_oesisManager.GetErrorDescription(ex.ErrorCode);
                string errLog = ex.ErrorLog;
                m_log.Info("PerformAsyncDisconnect:: EXCEPTION! Error code {0}, description - {1}",
                    ex.ErrorCode, err);
            }

            // Runs whether or not Disconnect threw an OESIS error, returning to GUI mode if API
            // mode had been entered.
            DeInitializeApiMode();
        }

        /// <summary>
        /// API for checking tunnel status
        /// </summary>
        /// <returns></returns>
        public bool IsTunnelConnected()
        {
            m_log.Info("******* IsTunnelConnected() start ********");

            bool isConnected = false;
            // The two modes judge differently: OPSWAT mode treats any non-empty active profile as
            // connected, while custom mode defers to the CND helper.
            if (this.MonitoringMethod.Equals("opswat"))
            {
                // Check using active profile
                m_log.Verbose("OPSWAT Monitoring :: Gets the Active Profile");
                string activeProfile = GetActiveProfile();
                if (!activeProfile.Equals(string.Empty))
                {
                    m_log.Verbose("OPSWAT Monitoring :: Found the Active Profile, Hence Connected");
                    isConnected = true;
                }
                else
                {
                    m_log.Verbose("OPSWAT Monitoring :: Did not find the Active Profile, NOT Connected");
                }
            }
            else
            {
                m_log.Verbose("Monitoring done through CND");
                // A null helper, such as after a failed Initialize, leaves the result false.
                if (m_CNDMonitorHelper != null)
                {
                    isConnected = m_CNDMonitorHelper.IsTunnelConnected();
                }
                else
                {
                    m_log.Verbose("CND monitoring Helper is NULL.");
                }
            }

            m_log.Info("******* IsTunnelConnected() end, connected status is {0} ********", isConnected.ToString());
            return isConnected;
        }

        /// <summary>
        /// Gets the list of profiles confiured in VPN client.
        /// </summary>
        /// <param name="profilesList"></param>
        public void InvokeGetProfiles(out List<string> profilesList)
        {
            // The list is assigned before the try, so after an OESIS failure the caller receives
            // an empty list.
            profilesList = new List<string>();

            m_log.Info("Called InvokeGetProfiles");
            try
            {
                InvokeParam invokeParam;
                GetInvokeParamsInstance(out invokeParam);
                invokeParam.MethodId = (int)OesisVpnXml.MethodType.GetProfiles;
                m_log.Verbose("InvokeGetProfiles:: OesisDoInvoke START");
                m_oesisManager.OesisDoInvoke(ref invokeParam);
                m_log.Verbose("InvokeGetProfiles:: OesisDoInvoke END");
                // Each profile object's ToString becomes one entry; an output of {"Work", "Home"}
                // yields a two-item list and the log text "Work, Home, ".
                object[] profiles = (object[])invokeParam.OutParam;
                string profilesAr = "";
                foreach (object profile in profiles)
                {
                    profilesList.Add(profile.ToString());
                    profilesAr += profile.ToString();
                    profilesAr += ", ";
                }
                m_log.Info("Following profiles found: {0}", profilesAr);
            }
            catch (OesisException ex)
            {
                string err = m_oesisManager.GetErrorDescription(ex.ErrorCode);
                string errLog = ex.ErrorLog;
                m_log.Info("InvokeGetProfiles: EXCEPTION! Error code {0}, description - {1}",
                    ex.ErrorCode, err);

            }
        }

        /// <summary>
        /// Function to know whether the particular OESIS method ID is supported.
        /// </summary>
        /// <param name="OesisMethodID">OESIS method ID</param>
        /// <returns>true/false</returns>
        private bool IsSupportedMethod(int OesisMethodID)
        {
            m_log.Verbose("IsSupportedMethod:: OESIS Method ID : {0}", OesisMethodID);

            bool res = false;
            // Without initialization and a detected product, every method counts as unsupported
            // and no query is made.
            if (m_bOesisInitSuccess &&  m_OesisProduct != null)
            {
                try
                {
                    InvokeParam invokeParam;
                    GetInvokeParamsInstance(out invokeParam);
                    // The query names the product by ID and version as two name/value rows rather
                    // than through the request's product fields.
                    object[,] inParamObj = new object[2, 2] {{"Product ID", m_OesisProduct.ProductID}, 
                                                             {"Product version", m_OesisProduct.ProductVersion }};

                    invokeParam.InParam = inParamObj; // Input to IsSupportedMethod
                    // Product ID 0 and interface -1 override the defaults from
                    // GetInvokeParamsInstance for this query only.
                    invokeParam.SoftwareProductid = 0;
                    invokeParam.SecurityInterfaceid = -1;

                    //Output List of method id's 
                    invokeParam.MethodId = (int)OesisVpnXml.MethodType.OpSwGetSupportedMethodsXml;

                    m_log.Verbose("IsSupportedMethod:: OesisDoInvoke START");
                    m_oesisManager.OesisDoInvoke(ref invokeParam);
                    m_log.Verbose("IsSupportedMethod:: OesisDoInvoke END");
                    // The output is an array of 2D arrays, one per method, with the method ID in
                    // row 0, column 1, and the scan stops at the first match. The list is fetched
                    // fresh on every call, so each support check costs one framework invoke.
                    object[] outoput = (object[])invokeParam.OutParam;
                    foreach (object[,] elem in outoput)
                    {
                        int methodId = (int)elem[0, 1];

                        if (methodId == OesisMethodID)
                        {
                            res = true; // Input Method id is supported
                            break;
                        }
                    }
                    return res;
                }
                catch (OesisException ex)
                {
                    // An OESIS failure is logged and the method is reported as unsupported.
                    string err = m_oesisManager.GetErrorDescription(ex.ErrorCode);
                    m_log.Error("IsSupportedMethod exception, Error code - {0}, Description - {1}", ex.ErrorCode, err);
                }

                return res;
            }
            return res;
        }
        
        /// <summary>
        /// Returns the active profile name.
        /// </summary>
        /// <returns></returns>
        private String GetActiveProfile()
        {
            m_log.Verbose("GetActiveProfile function entry");
            string activeProf = string.Empty;
            try
            {
                InvokeParam invokeParam;
                GetInvokeParamsInstance(out invokeParam);  
                invokeParam.MethodId = (int)OesisVpnXml.MethodType.GetActiveProfile;
                
                m_log.Verbose("GetActiveProfile:: OesisDoInvoke START");
                m_oesisManager.OesisDoInvoke(ref invokeParam);
                m_log.Verbose("GetActiveProfile:: OesisDoInvoke END");
                // The active profile is the first element of the output array; when OutParam comes
                // back null the result stays empty.
                if (invokeParam.OutParam != null)
                {
                    object[] outParam = (object[])invokeParam.OutParam;
                    activeProf = (string)outParam[0];
                    m_log.Verbose("Active Profile : {0}", activeProf);
                }
            }
            catch (OesisException ex)
            {
                string err = m_oesisManager.GetErrorDescription(ex.ErrorCode);
                m_log.Info("GetActiveProfile:: OesisException! Error code {0}, description - {1}",ex.ErrorCode, err);
            }
            catch
            {
                m_log.Info("GetActiveProfile:: General Exception!");
                activeProf = string.Empty;
            }
            return activeProf;
        }

        #region Private Methods

        /// <summary>
        /// Gives a new InvokeParam object with output parameters, version, secipId and productId initialized
        /// </summary>
        /// <param name="invokeParam"></param>
        private void GetInvokeParamsInstance(out InvokeParam invokeParam)
        {
            // Requires m_OesisProduct to be set; with no detected product, the property reads
            // below throw a NullReferenceException.
            invokeParam = new InvokeParam();
            // In and out parameters start as plain objects; callers overwrite InParam when a
            // method takes input and read OutParam after the invoke.
            invokeParam.OutParam = new Object();
            invokeParam.InParam = new Object();
            invokeParam.ProductVersion = m_OesisProduct.ProductVersion;
            invokeParam.SoftwareProductid = m_OesisProduct.ProductID;
            invokeParam.SecurityInterfaceid = m_interfaceId;
        }

        /// <summary>
        /// Convert Dictionary to InvokeParam format
        /// </summary>
        /// <param name="invokeParam"></param>
        /// <param name="connectParam"></param>
        private void ConvertConnectParamsToInvokeParams(ref  InvokeParam invokeParam, Dictionary<string, string> connectParam)
        {
            int count = connectParam.Count;
            // Four name/value rows in the order Profile, User, Password, Pin. With no profile the
            // rows shift up and row 3 stays null, so no profile gives User, Password, Pin, null.
            object[,] inParam = new object[4, 2];
            int itemCount = 0;
            string profileName, userName, userPwd, userPin, userDomain, sAuthByCertificate;
            bool certAuth = false;
            connectParam.TryGetValue("AuthByCertificate", out sAuthByCertificate);
            // Only a case-insensitive "true" turns on certificate auth. It blanks the User and
            // Password values and is the only case in which the Pin value is passed.
            if (!string.IsNullOrEmpty(sAuthByCertificate) && sAuthByCertificate.Equals("true", StringComparison.CurrentCultureIgnoreCase))
            {
                certAuth = true;
            }
            // SelectedDestination wins over DefaultDestination; an empty selected value also falls
            // through to the default.
            connectParam.TryGetValue("SelectedDestination", out profileName);

            if (string.IsNullOrEmpty(profileName))
            {
                connectParam.TryGetValue("DefaultDestination", out profileName);
            }
            if (!string.IsNullOrEmpty(profileName))
            {
                m_log.Info("Profile Name passed to Oesis is {0}", profileName);
                inParam[itemCount, 0] = "Profile";
                inParam[itemCount, 1] = profileName;
                ++itemCount;
            }
            else
            {
                m_log.Info("Profile Name is NOT FOUND in connection parameters!!!!");
            }

            // The Oesis framework looks for parameters in the order profile, userName, password, pin.
            // If we pass an item without a value, then even if the subsequent items have values, Oesis simply ignores them.
            connectParam.TryGetValue("UserName", out userName);
            // An empty UserName falls back to GroupId. A non-empty one gets "@" and the UserDomain
            // value appended when that key exists, so "user" with domain "corp" becomes
            // "user@corp".
            if (string.IsNullOrEmpty(userName))
            {
                connectParam.TryGetValue("GroupId", out userName);
            }
            else if (connectParam.TryGetValue("UserDomain", out userDomain))
            {
                userName += "@" + userDomain;
                m_log.Info("Username is concatenated with domain: {0}", userName);
            }

            if (!string.IsNullOrEmpty(userName))
            {
                m_log.Info("OPSWAT wrapper added userId {0} to connection parameters", userName);
            }
            else
            {
                m_log.Info("OPSWAT wrapper added empty userId to connection parameters");
            }
            // The User row is always written, holding an empty string under certificate auth or
            // when no name was found.
            inParam[itemCount, 0] = "User";
            inParam[itemCount, 1] = (!string.IsNullOrEmpty(userName) && !certAuth) ? userName : "";
            ++itemCount;

            // UserPassword falls back to GroupPassword when it is missing or empty.
            connectParam.TryGetValue("UserPassword", out userPwd);
            if (string.IsNullOrEmpty(userPwd))
            {
                connectParam.TryGetValue("GroupPassword", out userPwd);
            }
            if (!string.IsNullOrEmpty(userPwd))
            {
                m_log.Info("OPSWAT wrapper added userPwd to connection parameters");
            }
            else
            {
                m_log.Info("OPSWAT wrapper added empty userPwd to connection parameters");
            }
            inParam[itemCount, 0] = "Password";
            inParam[itemCount, 1] = (!string.IsNullOrEmpty(userPwd) && !certAuth) ? userPwd : "";
            ++itemCount;

            // The user may not have a PIN
            if (connectParam.TryGetValue("Pin", out userPin))
            {
                if (!string.IsNullOrEmpty(userPin))
                {
                    m_log.Info("OPSWAT wrapper added PIN to connection parameters");
                }
                else
                {
                    m_log.Info("OPSWAT wrapper added empty PIN to connection parameters");
                }
            }
            else
            {
                m_log.Info("OPSWAT wrapper - no PIN found ");
            }

            inParam[itemCount, 0] = "Pin";
            // The opposite rule to User and Password: the PIN is sent only under certificate auth,
            // and otherwise the Pin row holds an empty string.
            inParam[itemCount, 1] = (!string.IsNullOrEmpty(userPin) && (certAuth == true)) ? userPin : "";

            invokeParam.InParam = inParam;
        }
        #endregion
    }
}
