/*
 * Detects an installed VPN client and drives it either through a native API DLL or by launching
 * its executable. Initialize runs first. It reads the install folder from the registry and picks
 * the 32- or 64-bit DLL. If the DLL is missing it copies it in through the elevated command
 * helper, then adds the folder to the machine PATH. When the DLL route fails it falls back to the
 * executable (CLI mode). GetGatewaysList reads the user and global profile files and caches the
 * global destination names that Connect checks. Connect and Disconnect report their outcome
 * through the shared static ManagedNortelVPNWrapper.m_VPNConnectionStatus, and in API mode they do
 * the native calls on background threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Security.Principal;
using System.Security;
using sydeTix.Logger;
using sydeTix.EPcmdHelper;
using sydeTix.galroLor;
using System.IO;

namespace sydeTix.ManagedNortelVPN
{
    public class NortelApiHandler : NortelHandler, NortelHandlerInterface
    {
        private IAppLog _log;
        private bool _installed;
        /// <summary>
        /// Starts true and is cleared only by GetNortelPathFolderBinary when the 64-bit DLL is
        /// chosen. It decides which interop class the worker threads call and whether the DLL copy
        /// is attempted for this process bitness.
        /// </summary>
        private bool _use32BitInterop = true;
        /// <summary>
        /// Set by Initialize when the API DLL cannot be used but the executable exists. While true,
        /// Connect and Disconnect start the executable with arguments instead of calling the native
        /// API.
        /// </summary>
        private bool _useCLI;

        private Thread _connectThread;
        private Thread _disconnectThread;

        private List<string> _userProfilesList;
        /// <summary>
        /// Stays null until GetGatewaysList finds the global profile file. Until then Connect
        /// treats no destination as global.
        /// </summary>
        private List<string> _globalProfilesList;

        private const int DISCONNECTED = 1;
        private const int CONNECTED = 0;

        /// <summary>
        /// After AddTrailingSlash this ends with a backslash, so file and folder names are appended
        /// to it without a separator.
        /// </summary>
        private string _strInstalledPath = "";

        private string _nvcExeName = "";
        private string _ApiDllName = "";
        private string _ApiDistFolderName = "";

        /// <summary>
        /// The leading space is kept. Each command is this name, a space, an operation name, then
        /// comma-separated arguments, e.g. " …HandleSysContextOperations
        /// VPNAssistant.CopyFiles,src,dst".
        /// </summary>
        private const string SysContextHandlerName = " sydeTix.VPNAssistant.HandleSysContextOperations";

        public NortelApiHandler(IAppLog logger)
            : base()
        {
            _log = logger;
        }

        /// <summary>
        /// Returns whether a usable route exists. The order is: DLL already in the install folder,
        /// then DLL copied from the distribution subfolder, then executable only. For install
        /// folder C:\VPN\ with the 64-bit DLL, the target is C:\VPN\NvcApi64.dll and the source is
        /// C:\VPN\APIs\API64\NvcApi64.dll.
        /// </summary>
        public bool Initialize()
        {
            if (GetNortelPathFolderBinary())
            {
                string destinationApiDllPath = _strInstalledPath + _ApiDllName;
                _log.Info("Nortel API dll path : {0}", destinationApiDllPath);

                // Full executable path. It is used for the CLI fallback checks and by Connect and
                // Disconnect in CLI mode.
                _nvcExeName = _strInstalledPath + NortelConstants.NortelExeName_10xVer;

                if (File.Exists(destinationApiDllPath))
                {
                    _installed = true;
                }
                else
                {
                    string sourceApiDllPath = _strInstalledPath + _ApiDistFolderName + _ApiDllName;

                    // The copy is only attempted when the process bitness matches the chosen DLL:
                    // a 32-bit process with the 32-bit DLL, or a 64-bit process with the 64-bit
                    // DLL. Any other combination goes straight to the CLI check below.
                    if (((WinProgram.Is32BitApp) && (_use32BitInterop))
                        || ((WinProgram.Is64BitApp) && (!_use32BitInterop)))
                    {
                        if (File.Exists(sourceApiDllPath))
                        {
                            int iReturnCode = -1;
                            string command = SysContextHandlerName + " VPNAssistant.CopyFiles," + sourceApiDllPath + "," + destinationApiDllPath;
                            string stdOutput = string.Empty;
                            iReturnCode = EPCmdProxy.Instance.ExecuteEPCmd(command, out stdOutput);
                            // Only a return code of 0 from the helper counts as a successful copy.
                            // The helper's standard output is not examined.
                            if (iReturnCode == (int)NortelConstants.ReturnCodes.SUCCESS)
                            {
                                _installed = true;
                            }
                        }
                    }
                    
                    // Reached when the DLL was neither present nor copied. Without the executable,
                    // _installed stays false and Initialize returns false.
                    if (!_installed)
                    {
                        if (File.Exists(_nvcExeName))//fallback to using CLI if apidll could not be copied and Nvc.exe exists
                        {
                            _useCLI = true;
                            _installed = true;
                            _log.Info("Initialize(): NvcApi dll is not found, switch to using CLI in NvcApiHandler");
                        }
                    }
                }
            }

            // The PATH is only updated in API mode. The DllImport declarations name the DLL
            // without a folder, so Windows must find it through the DLL search path, which
            // includes PATH.
            if (_installed & !_useCLI)
            {
                string EnvVarPath = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine);
                // Effectively "PATH is empty or lacks the text Nortel". The test is case-sensitive
                // and matches any entry containing that text, not necessarily this install folder.
                if (string.IsNullOrEmpty(EnvVarPath) || (!string.IsNullOrEmpty(EnvVarPath) && !EnvVarPath.Contains("Nortel")))
                {
                    if (!string.IsNullOrEmpty(EnvVarPath))
                    {
                        // Appends a separator before the folder, so "C:\Windows" becomes
                        // "C:\Windows;C:\VPN\". An empty PATH becomes just the folder.
                        EnvVarPath +=  ";";
                    }
                    EnvVarPath += this._strInstalledPath;

                    int iReturnCode = -1;
                    // The whole new PATH value is passed as the single argument after the comma.
                    string command = SysContextHandlerName + " VPNAssistant.SetSystemEnvVarPath," + EnvVarPath;
                    string stdOutput = string.Empty;
                    iReturnCode = EPCmdProxy.Instance.ExecuteEPCmd(command, out stdOutput);
                    if (iReturnCode == (int)NortelConstants.ReturnCodes.SUCCESS)
                    {
                        _log.Info("Initialize(): set env. path to {0}", EnvVarPath);
                    }
                    else
                    {
                        // If the PATH cannot be set, the handler falls back to CLI mode when the
                        // executable exists. Otherwise it reports not installed.
                        _log.Info(" FAILED to set env. path to {0}", EnvVarPath);
                        _log.Info(" switching to use CLI");

                        //fallback to using CLI if it exists, if it doesn't then set installed to false
                        if (File.Exists(this._nvcExeName))
                        {
                            _useCLI = true;
                        }
                        else
                        {
                            this._installed = false;
                        }
                    }
                }
                else
                {
                    _log.Info("Initialize(): Nortel exists in env. path ");
                }
            }

            return _installed;
        }

        /// <summary>
        /// Fills _strInstalledPath, _ApiDllName and _ApiDistFolderName from the registry value.
        /// Returns false, and leaves the DLL fields untouched, when no install path is found.
        /// </summary>
        private bool GetNortelPathFolderBinary()
        {
            bool retVal = true;

            _strInstalledPath = Utils.GetNortelInstallPathFromRegistry(NortelConstants.RegKey_10xVer);
            if (!string.IsNullOrEmpty(_strInstalledPath))
            {
                _log.Info("Nortel Registry key : {0}", NortelConstants.RegKey_10xVer);

                this.AddTrailingSlash();

                // The 64-bit DLL is chosen only on a 64-bit OS when the install path lacks "(x86)"
                // (case-sensitive). For example, "C:\Program Files (x86)\VPN\" on a 64-bit OS
                // still gets the 32-bit DLL.
                if ((WinProgram.Is64BitOS) && (!_strInstalledPath.Contains("(x86)")))
                {
                    _ApiDllName = NortelConstants.Nvc64BitApiWrapperDll;//point to 64 bit dll path
                    _ApiDistFolderName = NortelConstants.Nortel64API_Dist_Folder;
                    _use32BitInterop = false;
                }
                else //Let it be no matter what, even if path does not have a x86 and OS is not 64bit (because of no environment variables
                {
                    _ApiDllName = NortelConstants.Nvc32BitApiWrapperDll;//point to 32 bit dll path
                    _ApiDistFolderName = NortelConstants.Nortel32API_Dist_Folder;
                }
            }
            else
            {
                _log.Info("Nortel is not installed.");
                retVal = false;
            }

            if (retVal)
            {
                _log.Info("Nortel installation path : {0}", _strInstalledPath);
                _log.Info("Nortel dllname : {0}", _ApiDllName);
                _log.Info("Nortel strAPIDistFolder : {0}", _ApiDistFolderName);
            }
            return retVal;
        }

        private void AddTrailingSlash()
        {
            // An empty path is left empty, so a missing install never becomes a bare backslash.
            if (!string.IsNullOrEmpty(_strInstalledPath) && !_strInstalledPath.EndsWith("\\"))
            {
                _strInstalledPath += "\\";
            }
        }

        public string GetProcessName()
        {          
            return NortelConstants.NortelExeShortName_10xVer;
        }

        /// <summary>
        /// Returns 1 only for null parameters or a CLI launch exception. In API mode it returns 0
        /// once the worker thread is started, and the real result arrives later in
        /// m_VPNConnectionStatus.
        /// </summary>
        public int Connect()
        {
            _log.Info("Connect() ****  start ****");
            
            int retVal = 0;

            IntPtr hNortel = IntPtr.Zero;

            if (connectionParams == null)
            {
                _log.Info("NortelApiHandler:: Connect(): connectionParams null reference, no action");
                retVal = 1;
                ManagedNortelVPNWrapper.m_VPNConnectionStatus = (uint)CommonWrapper.VPNConnectionStatus.VPN_ERROR_INVALID_PARAMETERS;
                return retVal;
            }

            string destination = "";
            // SelectedDestination wins. DefaultDestination is used when the selected one is absent
            // or empty.
            connectionParams.TryGetValue("SelectedDestination", out destination);
            if (string.IsNullOrEmpty(destination))
            {
                connectionParams.TryGetValue("DefaultDestination", out destination);
            }
            bool isGlobalDest = false;
            if (_globalProfilesList != null)
            {
                isGlobalDest = _globalProfilesList.Contains(destination);
            }

            bool oneAndHalfClick;
            // Builds the client argument string. The global flag comes from the cached profile
            // list, and the out flag is published to the shared wrapper field before either launch
            // route runs.
            string arguments = Utils.CommandGenerator.CreateCommandLine(connectionParams, true, isGlobalDest, out oneAndHalfClick, _log);
            ManagedNortelVPNWrapper.m_OneAndHalfClick = oneAndHalfClick;
            if (oneAndHalfClick)
            {
                _log.Info("Connect request for 1.5-click connection");
            }
            if (_useCLI)
            {
                try
                {
                    _log.Info("Using CLI");
                    // In CLI mode the executable receives the arguments directly. Only exceptions
                    // from starting it or finding its window are turned into a failure status.
                    Process GatewayManager = Process.Start(_nvcExeName, arguments);
                    if (GatewayManager != null)
                    {
                        EnableWindowTop wnd = new EnableWindowTop();
                        hNortel = wnd.FindWindowHandle(GatewayManager);

                        if (hNortel != System.IntPtr.Zero)
                        {
                            wnd.BringWindowTop(hNortel);
                        }
                        else
                        {
                            _log.Info("Nortel Handle is null");
                        }
                    }
                }
                catch (Exception e)
                {
                    _log.Error("Connect(): Exception using CLI {0} {1}", e.Message, e.InnerException);
                    ManagedNortelVPNWrapper.m_VPNConnectionStatus = (uint)CommonWrapper.VPNConnectionStatus.VPN_ERROR_CONNECTION_FAILED;
                    retVal = 1;
                }
            }
            else
            {
                _log.Info("Using API");

                //To run the NortelConnectThread.
                ParameterizedThreadStart threadStart = new ParameterizedThreadStart((p) =>
                {
                    // The thread argument is a one-element object array holding the command line.
                    // The lambda unpacks element 0.
                    string cmd = ((object[])p as object[])[0] as string;
                    PerformAsyncConnect(cmd);
                });

                _log.Info("Connect() starting connectThread");
                _connectThread = ManagedThread.CreateThread("Nortel Connect Thread", threadStart);
                // The thread is started before BringNortelWindowTop. NVCStart therefore runs while
                // this thread waits for the client process and raises its window.
                _connectThread.Start(new object[] { arguments });

                this.BringNortelWindowTop();
            }

            _log.Info("Connect() ****  end ****");

            return retVal;
        }

        /// <summary>
        /// Waits for a process with the client's short name, then brings its window to the front.
        /// It only logs when the process never appears or has no window handle.
        /// </summary>
        private void BringNortelWindowTop()
        {
            _log.Info("**********Bring VPN Window Top is Called**********");
            Process NortelProcess = null;
            IntPtr hVPN = IntPtr.Zero;

            bool NortelLaunched = Utils.WaitForNortelProcess(NortelConstants.NortelExeShortName_10xVer);
            if (NortelLaunched)
            {
                NortelProcess = Utils.GetNortelProcess(NortelConstants.NortelExeShortName_10xVer);
                if (NortelProcess != null)
                {
                    //Bring the window on top
                    EnableWindowTop enableWindowTop = new EnableWindowTop();
                    hVPN = enableWindowTop.FindWindowHandle(NortelProcess);

                    if (hVPN != System.IntPtr.Zero)
                    {
                        enableWindowTop.BringWindowTop(hVPN);
                    }
                    else
                    {
                        _log.Info("Nortel Window Handle is null");
                    }
                }
            }
            else
            {
                _log.Info("Nortel Exe fail to launch");
            }
        }

        /// <summary>
        /// Always returns 0. CLI launch errors are only logged, and in API mode the outcome of
        /// NVCStop is only logged by the worker thread.
        /// </summary>
        public int Disconnect()
        {
            if (_useCLI)
            {
                try
                {
                    string arguments = NortelConstants.DisconnectArg;
                    Process gatewayManager = Process.Start(_nvcExeName, arguments);
                }
                catch (Exception e)
                {
                    _log.Error("Disconnect(): Exception using CLI {0} {1}", e.Message, e.InnerException);
                }
            }
            else
            {
                // NVCStop runs on its own thread because PerformAsyncDisconnect may launch the
                // client and then waits for it to exit.
                _disconnectThread = ManagedThread.CreateThread("Managed Nortel PerformAsyncDisconnect Thread", new ThreadStart(PerformAsyncDisconnect));
                _disconnectThread.Start();
            }
            return 0;
        }

        /// <summary>
        /// Returns the raw user file text followed by the raw global file text, or empty when
        /// neither exists. Each file is also parsed into its destination list. A list is replaced
        /// only when its file exists, so an earlier list survives a later missing file. If an
        /// exception occurs, the result is empty even when one file was already read.
        /// </summary>
        public string GetGatewaysList()
        {
            string global = "";
            string user = "";
            string all = "";

            try
            {
                // The user profile file lives under the per-user local application data folder.
                // The global file below lives under the common application data folder.
                string userProfileFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Nortel\\Nortel VPN Client\\NvcProfiles_U.dat";
                if (File.Exists(userProfileFile))
                {
                    StreamReader reader = new StreamReader(userProfileFile);
                    user = reader.ReadToEnd();
                    reader.Close();
                    _log.Info("Got gateway info from user profile: {0}", user);

                    //Get the user profile destinations
                    Utils.ParseProfileInfo(user, out _userProfilesList);
                }

                string globalProfileFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Nortel\\Nortel VPN Client\\" + NortelConstants.NvcGlobalProfileDatFile;
                if (File.Exists(globalProfileFile))
                {

                    StreamReader reader = new StreamReader(globalProfileFile);
                    global = reader.ReadToEnd();
                    reader.Close();
                    _log.Info("Got gateway info from global profile: {0}", global);

                    //Get the global profile destinations
                    Utils.ParseProfileInfo(global, out _globalProfilesList);
                }

                //No user, no global, all string will be empty, that is, no profile info
                all = user;
                all += global;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            
            return all;
        }

        public string GetErrorString()
        {
            return string.Empty;
        }

        /// <summary>
        /// An empty command line launches the client from the install folder without the API. Any
        /// other command line goes to NVCStart, where 0 sets VPN_CONNECTED and anything else sets
        /// VPN_ERROR_CONNECTION_FAILED. Exceptions, such as a DllNotFoundException when the DLL
        /// cannot be loaded, also set the failed status.
        /// </summary>
        private void PerformAsyncConnect(string commandLine)
        {
            bool NortelLaunched = false;

            try
            {
                if (commandLine.Equals(""))
                {
                    NortelLaunched = true;
                }

                if (!NortelLaunched)
                {
                    //Connect using command line arguments.
                    _log.Info("NortelApiHandler:: Connect(): calling NVCStart() with command line.");
                    int returnValue = -1;
                    if (_use32BitInterop)
                    {
                        returnValue = NvcApi32Interop.NVCStart(commandLine);
                    }
                    else
                    {
                        returnValue = NvcApi64Interop.NVCStart(commandLine);
                    }

                    if (returnValue == 0)
                    {
                        ManagedNortelVPNWrapper.m_VPNConnectionStatus = (uint)CommonWrapper.VPNConnectionStatus.VPN_CONNECTED;
                    }
                    else
                    {
                        ManagedNortelVPNWrapper.m_VPNConnectionStatus = (uint)CommonWrapper.VPNConnectionStatus.VPN_ERROR_CONNECTION_FAILED;
                    }
                }
                else
                {
                    _log.Info("NortelApiHandler:: Connect(): no command line, just launching NVC.");

                    Process GatewayManager = new Process();
                    GatewayManager.StartInfo.FileName = NortelConstants.NortelExeName_10xVer;
                    GatewayManager.StartInfo.WorkingDirectory = _strInstalledPath;
                    GatewayManager.Start();
                }
            }
            catch (Exception e)
            {
                ManagedNortelVPNWrapper.m_VPNConnectionStatus = (uint)CommonWrapper.VPNConnectionStatus.VPN_ERROR_CONNECTION_FAILED;
                _log.Error(e);
            }
        }

        /// <summary>
        /// Ensures a client process exists, starting it hidden if needed. It then calls NVCStop and
        /// blocks until that process exits. The connection status field is not updated here.
        /// </summary>
        private void PerformAsyncDisconnect()
        {
            Process GatewayManager = null;

            try
            {
                if (!Utils.IsNortelProcessRunning(NortelConstants.NortelExeShortName_10xVer))
                {
                    _log.Info("nvc.exe is not running. Launching Nortel app to disconnect.");
                    GatewayManager = new Process();
                    GatewayManager.StartInfo.FileName = NortelConstants.NortelExeName_10xVer;
                    GatewayManager.StartInfo.CreateNoWindow = true;
                    GatewayManager.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    GatewayManager.StartInfo.WorkingDirectory = _strInstalledPath;
                    GatewayManager.Start();

                    //Wait for for Nvc to launch.
                    Thread.Sleep(1000);
                }
                else
                {
                    // The lookup may return null. The check before WaitForExit covers that case.
                    GatewayManager = Utils.GetNortelProcess(NortelConstants.NortelExeShortName_10xVer);
                }

                _log.Info("NortelApiHandler:: Disconnect():Calling NVCStop()");
                int returnValue = -1;
                if (_use32BitInterop)
                {
                    returnValue = NvcApi32Interop.NVCStop();
                }
                else
                {
                    returnValue = NvcApi64Interop.NVCStop();
                }

                if (GatewayManager != null && !GatewayManager.HasExited)
                {
                    // WaitForExit has no timeout, so this thread stays blocked until the client
                    // process ends.
                    GatewayManager.WaitForExit();
                }

                _log.Info("Tunnel disconnected, NVC exited.");

                _log.Info("NVCStop() returned: {0}", returnValue);

                _log.Info("PerformAsyncDisconnect() *****  end *****");
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }
    }
}
