/*
 * Runs a hidden, single-instance WPF process that tries to load an integration library from a
 * folder named in the local-machine registry. On success it starts iMobility.exe hidden; otherwise
 * it starts iMobility.exe normally. Main builds App, whose constructor sets up logging and the
 * unhandled-exception hook and honours a ShutdownForUpdate flag. OnStartup checks a named mutex,
 * then StartApplication watches the integration registry key and calls StartPulseIntegration,
 * which arms a 60-second retry timer whenever it fails. Registry changes and the static
 * PulseShutdown switch between integrated and standalone mode, and _inPulseMode records which mode
 * is active.
 */
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.galroLor;
using iMobility.Util;
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Reflection;
using System.Windows.Threading;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Shell;


namespace iMobilityPulse
{
    public class App : Application
    {
        #region Constants
        /// <summary>
        /// Retry period in milliseconds: 60000.0 ms gives 60 seconds between integration attempts.
        /// </summary>
        const double DEFAULT_PULSE_REFRESH_INTERVAL = 60000.0;
        const string _regPulseIntegration = @"SOFTWARE\\Juniper Networks\\Common Files";
        const string _regIntegrationKey = @"Integration";
        const string CurrentUser_iMobilityPreferences = "Software\\OM\\iMobility\\Preferences";
        const string KEY_DISPLAY_MESSAGEBOX_TOAST = "DisplayMessageBoxToast";
        const string _regAppDataPath = @"AppDataPath";
        const string _mobility_exe_name = "iMobility.exe";
        const string _mobility_process = "iMobility";
        /// <summary>
        /// Passed to iMobility.exe only when it is started alongside a working integration;
        /// standalone launches omit it.
        /// </summary>
        const string HiddenSwitch = "-hidden";
        #endregion

        #region Member Variables
        /// <summary>
        /// Set by InitializeJuno and cleared by UnInitializeJuno; a non-null value means the
        /// context was obtained and still needs UnInitialize.
        /// </summary>
        iJunoContext myJunoContext = null;
        Window _mainWindow;
        private DispatcherTimer _refreshPulseTimer = null;
        private readonly AppLog _log;
        /// <summary>
        /// True only after iJunoContext.Initialize has succeeded and until UnInitializeJuno runs.
        /// PulseRegistryChanged reads it to pick the direction of a mode switch.
        /// </summary>
        bool _inPulseMode = false;
        /// <summary>
        /// Assigned in the constructor so static entry points such as GetAPPWindow and
        /// PulseShutdown can reach the running instance; it is null before that.
        /// </summary>
        private static App me = null;
        private static bool _shutdownForUpdate = false;
        private RegistryWatcher _pulseWatcher = null;
        /// <summary>
        /// Kept in a static field so the named mutex, and the ownership IsFirstInstance takes, last
        /// for the whole process.
        /// </summary>
        private static Mutex _mutex;
        #endregion

        #region Private methods
        /// <summary>
        /// Reads the Integration value under HKLM and strips the last path element to get a folder;
        /// for example, C:\A\b.dll becomes C:\A. A missing key or value gives null. A value with no
        /// separator makes Remove(-1) throw, which is logged and also gives null.
        /// </summary>
        private string GetPulseDllPathName()
        {
            string strPulseDllPath = null;
            try
            {
                RegistryKey pulseIntegrationKey = Registry.LocalMachine.OpenSubKey(_regPulseIntegration);
                if (pulseIntegrationKey != null)
                {
                    object valPulseDll = pulseIntegrationKey.GetValue(_regIntegrationKey);
                    if (valPulseDll != null)
                    {
                        string dllPathName = (string)valPulseDll;
                        strPulseDllPath = dllPathName.Remove(dllPathName.LastIndexOf(Path.DirectorySeparatorChar));
                    }
                    pulseIntegrationKey.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex);
            }
            return strPulseDllPath;
        }

        /// <summary>
        /// Returns true only when the folder is known and SetDllDirectory accepts it, so native
        /// libraries loaded afterwards are also searched for in that folder.
        /// </summary>
        private bool InJunoIntegrationMode()
        {            
            string strPulseDllPath = GetPulseDllPathName();
            if (strPulseDllPath == null)
            {
                return false;
            }

            _log.Info("Juno Pulse path:{0}", strPulseDllPath);

            //Must call SetDllDirectory if Juno path is not in the system path.
            return NativeMethods.SetDllDirectory(strPulseDllPath);
        }

        /// <summary>
        /// Reads AppDataPath under the HKLM key from Consts; gives null if the key or value is
        /// missing or the read throws.
        /// </summary>
        private string GetiMobilityPath()
        {
            string regiMobilityPath = Consts.LocalMachine_MobilityClientRegistryPath;
            string strMobilityPath = null;

            try
            {
                RegistryKey iMobilityKey = Registry.LocalMachine.OpenSubKey(regiMobilityPath);
                if (iMobilityKey != null)
                {
                    object val = iMobilityKey.GetValue(_regAppDataPath);
                    if (val != null)
                    {
                        strMobilityPath = (string)val;
                    }
                    iMobilityKey.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex);
            }
            return strMobilityPath;
        }

        /// <summary>
        /// Full path of iMobility.exe inside that folder, or null when the folder is unknown.
        /// </summary>
        private string GetiMobilityPathExe()
        {
            string strMobilityExe = null;
            string strMobilityPath = GetiMobilityPath();
            if (strMobilityPath != null)
            {
                strMobilityExe = Path.Combine(strMobilityPath, _mobility_exe_name);
            }

            return strMobilityExe;
        }

        /// <summary>
        /// Matches by process name only, so any process named iMobility counts. Lookup errors are
        /// logged and treated as not running.
        /// </summary>
        private bool iMobilityRunning()
        {
            bool retval = false;

            try
            {
                Process[] procs = System.Diagnostics.Process.GetProcessesByName(_mobility_process);

                if (procs != null && procs.Length > 0)
                {
                    retval = true;
                    _log.Info("<{0}> is already running", _mobility_process);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to look for iMobliity application. Error - {0} ", ex.Message);
            }

            return retval;
        }

        /// <summary>
        /// Launches only when no such process exists; if one is already running it returns true and
        /// args is ignored.
        /// </summary>
        private bool LaunchiMobility(string args = null)
        {
            bool retval = true;

            if (!iMobilityRunning())
            {
                retval = LaunchiMobilityProcess(args);
            }
            return retval;
        }

        /// <summary>
        /// Returns false only when Process.Start throws. With an unknown exe path nothing is
        /// started and the result is still true. The registry folder becomes the working directory.
        /// </summary>
        private bool LaunchiMobilityProcess(string args = null)
        {
            string strArgs = args;
            string strMobilityExe = GetiMobilityPathExe();
            string strWorkingDir = GetiMobilityPath();
            bool retval = true;

            if (strMobilityExe != null)
            {
                try
                {
                    ProcessStartInfo si = new ProcessStartInfo();
                    si.WorkingDirectory = strWorkingDir;
                    si.FileName = strMobilityExe;
                    si.Arguments = strArgs;
                    si.UseShellExecute = true;

                    System.Diagnostics.Process.Start(si);
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to launch iMobliity application. Error - {0} exe:{1}", ex.Message, strMobilityExe);
                    retval = false;
                }
            }
            
            return retval;
        }

        /// <summary>
        /// Releases any existing context first, then takes the iJunoContext singleton; the flag and
        /// the result become true only if Initialize succeeds.
        /// </summary>
        private bool InitializeJuno()
        {
            if (myJunoContext != null)
            {
                UnInitializeJuno();
            }

            myJunoContext = iJunoContext.Instance;
            if (myJunoContext != null)
            {
                if (myJunoContext.Initialize())
                {
                    _inPulseMode = true;
                }
            }
          
            return _inPulseMode;
        }

        /// <summary>
        /// Can be called repeatedly: the context is released once and the field cleared, and the
        /// mode flag is reset either way.
        /// </summary>
        private void UnInitializeJuno()
        {
            if (myJunoContext != null)
            {                
                myJunoContext.UnInitialize();
                myJunoContext = null;
            }
            _inPulseMode = false;
        }
        
        /// <summary>
        /// Tears down in order: integration context, registry watcher, retry timer, log, then WPF
        /// shutdown. OnExit repeats this cleanup, and the null checks let it run twice.
        /// </summary>
        private void ExitApplication()
        {
            UnInitializeJuno();
            if (_pulseWatcher != null)
            {
                _pulseWatcher.Stop();
                _pulseWatcher = null;
            }
            if (_refreshPulseTimer != null)
            {
                _refreshPulseTimer.Stop();
                _refreshPulseTimer = null;
            }
            _log.Finish();
            Current.Shutdown();
        }

        /// <summary>
        /// Releases the integration and starts iMobility with no arguments if it is not running; it
        /// does not arm the retry timer itself.
        /// </summary>
        private void SwitchToStandaloneMode()
        {
            UnInitializeJuno();
            LaunchiMobility();
        }

        /// <summary>
        /// Every change to the watched key toggles the mode: when not integrated it tries to
        /// integrate, otherwise it drops to standalone.
        /// </summary>
        private void PulseRegistryChanged(object sender, EventArgs e)
        {
            _log.Info("PulseRegistry Changed!");
            if (_inPulseMode == false)
            {
                StartPulseIntegration();
            }
            else
            {
                SwitchToStandaloneMode();
            }
        }

        /// <summary>
        /// Any change under the integration key raises PulseRegistryChanged; failures are only
        /// logged.
        /// </summary>
        private void RegisterForPulseRegistryChange()
        {
            try
            {
                _pulseWatcher = new RegistryWatcher(RegistryHive.LocalMachine, _regPulseIntegration);
                _pulseWatcher.RegChanged += new EventHandler(PulseRegistryChanged);
                if (_pulseWatcher != null)
                {
                    _pulseWatcher.Start();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Stores the preference as the string True or False under the current-user Preferences
        /// key. The key is opened for writing but never created, so a missing key is only logged.
        /// </summary>
        private void SwitchToastPreference(bool preference)
        {
            string keyPath = CurrentUser_iMobilityPreferences;
            string key = KEY_DISPLAY_MESSAGEBOX_TOAST;

            try
            {
                RegistryKey MyReg = Registry.CurrentUser.OpenSubKey(keyPath, true);

                if (MyReg != null)
                {
                    MyReg.SetValue(key, preference.ToString());
                    MyReg.Close();
                }
                else
                {
                    _log.Info("Could not open registry for:{0}", keyPath);
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex);
            }
        }
        #endregion //Private Methods

        #region Protected methods        
        /// <summary>
        /// Matching is exact and case-sensitive; every other flag is ignored.
        /// </summary>
        protected void ProcessCommandFlag(string flag)
        {
            switch (flag)
            {
                case "ShutdownForUpdate":
                    _shutdownForUpdate = true;
                    break;
            };
        }

        /// <summary>
        /// An argument is a flag when it starts with - or /; for example, /ShutdownForUpdate yields
        /// ShutdownForUpdate. The first element is the executable path. An argument that is empty
        /// after trimming makes trimmedarg[0] throw, which the constructor's catch handles.
        /// </summary>
        protected void ProcessCommandLineParameters(string[] Args)
        {
            foreach (string s in Args)
            {
                string trimmedarg = s.Trim();

                if (trimmedarg[0] == '-' || trimmedarg[0] == '/')
                {
                    string flag = trimmedarg.Substring(1);
                    ProcessCommandFlag(flag);
                }
            }
        }

        /// <summary>
        /// Recurses into the window's children first and then sends WM_CLOSE to the window itself,
        /// so children get the message before their parent. Returning true keeps the enumeration
        /// going.
        /// </summary>
        public static bool EnumWindowCallBack(IntPtr hWnd, IntPtr lParam)
        {
            NativeMethods.EnumChildWindows(hWnd, new NativeMethods.Win32Callback(EnumWindowCallBack), IntPtr.Zero);
            NativeMethods.SendMessage(hWnd, NativeMethods.WM_CLOSE, 0, 0);

            return true;
        }

        /// <summary>
        /// Asks other processes with this assembly's name to close. One with a main window gets
        /// CloseMainWindow; otherwise EnumWindowCallBack walks the windows of each of its threads.
        /// process.Close only frees the Process object. An error stops the loop and is logged.
        /// </summary>
        private void RaiseShutdownEvent()
        {
            Process[] active_processes = Process.GetProcessesByName(typeof(App).Assembly.GetName().Name);
            Process current_process = Process.GetCurrentProcess();
            try
            {
                foreach (Process process in active_processes)
                {
                    _log.Info("Found the other process id: {0}", process.Id);
                    if (current_process.Equals(process) == false)
                    {
                        // Close if it has a UI, otherwise use SendMessage to all the threads to get it closed.
                        if (process.MainWindowHandle != IntPtr.Zero)
                        {
                            process.CloseMainWindow();
                        }
                        else
                        {
                            for (int i = 0; i < process.Threads.Count; i++)
                            {
                                NativeMethods.EnumThreadWindows(process.Threads[i].Id, new NativeMethods.Win32Callback(EnumWindowCallBack), IntPtr.Zero);
                            }
                        }
                        process.Close();
                    }
                }
            }
            catch (Exception e)
            {
                _log.Info(e);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Log setup comes before the AppLog instance, and the handler is hooked before parsing so
        /// that startup failures get logged. With ShutdownForUpdate, other instances are asked to
        /// close and this one shuts down without touching the integration.
        /// </summary>
        public App()
        {
            me = this;
            AppLog.Initialize(@"sydeTixPulseIntegration.log");
            _log = new AppLog();
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);
            try
            {
                ProcessCommandLineParameters(Environment.GetCommandLineArgs());
                if (_shutdownForUpdate)
                {
                    RaiseShutdownEvent();
                    App.Current.Shutdown();
                    _log.Finish();
                    return;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                this.ExitApplication();
            }
        }

        /// <summary>
        /// Registers the watcher before the first attempt, so a key change during startup still
        /// triggers a switch.
        /// </summary>
        private bool StartApplication()
        {
            bool retval = true;
            try
            {
                RegisterForPulseRegistryChange();

                //Initialize APP
                retval = InitializePulseIntegration();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Failed integration is not fatal: iMobility is then launched normally with an empty
        /// argument string. The result is false only if that launch fails or an exception escapes.
        /// </summary>
        private bool InitializePulseIntegration()
        {
            bool retval = true;

            try
            {
                bool isPulseIntegrated = StartPulseIntegration();

                if (isPulseIntegrated == false)
                {
                    // we get here if iMobility isn't integrated with Juniper.
                    // say - when iMobility isn't installed yet.
                    if (LaunchiMobility(string.Empty) == false)
                    {
                        _log.Error("Exiting with Failure: Failed to launch iMobility========================!");
                        retval = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Returns true only when the folder is set and the context initializes; the hidden launch
        /// is best effort and its failure is only logged. A false result starts the retry timer, so
        /// the next tick comes back here.
        /// </summary>
        private bool StartPulseIntegration()
        {
            bool retval = false;
            try
            {
                if (InJunoIntegrationMode())
                {
                    if (InitializeJuno())
                    {
                        _log.Info("Initialization successful!");
                     
                        //No need to check for failure, this is best effort.                        
                        if (LaunchiMobility(HiddenSwitch) == false)
                        {
                            _log.Error("Exiting with Failure: Failed to launch iMobility========================!");
                        }

                        retval = true;
                    }
                    else
                    {
                        _log.Error("InitializeJuno Failed. Uninitializing Juno ====================================!");
                        UnInitializeJuno();
                    }
                }

                if (retval == false)
                {
                    StartRefreshPulseTimer();
                }

            }
            catch (Exception ex)
            {
                _log.Error(ex);
                retval = false;
            }

            return retval;
        }

        public Window GetParentWindow()
        {
            return _mainWindow;
        }

        /// <summary>
        /// Gives null before construction; after that it gives _mainWindow, which stays null until
        /// OnStartup creates the window.
        /// </summary>
        public static Window GetAPPWindow()
        {
            if (me != null)
            {
                return me.GetParentWindow();
            }
            return null;
        }

        /// <summary>
        /// Drops to standalone mode and arms the retry timer so integration is retried every 60
        /// seconds; does nothing before an App exists.
        /// </summary>
        public static void PulseShutdown()
        {
            if (me != null)
            {
                me.SwitchToStandaloneMode();
                me.StartRefreshPulseTimer();
            }
        }

        #region Application Overrides        
        /// <summary>
        /// A second instance only starts integration when no iMobility process is running, then
        /// exits. The first instance starts integration and creates the main window minimized,
        /// hidden, not activated and out of the taskbar.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                if (!IsFirstInstance())
                {
                    _log.Info("Another iMobilityPulse process is already running");
                    if (iMobilityRunning() == false)
                    {
                        InitializePulseIntegration();
                    }
                    this.ExitApplication();
                }
                else
                {
                    if (StartApplication() == false)
                    {
                        this.ExitApplication();
                    }

                    base.OnStartup(e);

                    // Create UI
                    Window mainWindow = new MainWindow();
                    _mainWindow = mainWindow;
                    mainWindow.WindowState = WindowState.Minimized;
                    mainWindow.Visibility = Visibility.Hidden;
                    mainWindow.ShowActivated = false;
                    mainWindow.ShowInTaskbar = false;
                    mainWindow.Show();
                }
            }
            catch (Exception ex)
            {
                // A startup failure releases the integration and finishes the log but does not
                // call Shutdown.
                _log.Error(ex);
                UnInitializeJuno();
                _log.Finish();
            }
        }

        /// <summary>
        /// Value of the assembly's GuidAttribute, or an empty string when it has none.
        /// </summary>
        public static string AssemblyGuid
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false);

                if (attributes.Length == 0)
                {
                    return string.Empty;
                }

                return ((GuidAttribute)attributes[0]).Value;
            }
        }

        /// <summary>
        /// Tries to take a mutex named from the assembly name and GUID without waiting; not getting
        /// it means another process holds it. An exception, such as an abandoned mutex, is logged
        /// and this instance counts as first.
        /// </summary>
        private bool IsFirstInstance()
        {
            string applicationIdentifier = Assembly.GetExecutingAssembly().GetName().Name + "_" + AssemblyGuid;
            bool isNew = true;

            try
            {
                _mutex = new Mutex(false, applicationIdentifier);
                // A zero timeout makes WaitOne return at once instead of blocking.
                if (!_mutex.WaitOne(TimeSpan.Zero, true))
                {
                     isNew = false;
                }
            }
            catch (Exception ex)
            {
                _log.Info("Mutex exception : {0}", ex);
            }

            return isNew;
        }


        /// <summary>
        /// Repeats ExitApplication's cleanup without calling Shutdown, because the application is
        /// already exiting.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            _log.Info("Exiting in OnExit ====================================!");
            UnInitializeJuno();
            if (_pulseWatcher != null)
            {
                _pulseWatcher.Stop();
                _pulseWatcher = null;
            }
            if (_refreshPulseTimer != null)
            {
                _refreshPulseTimer.Stop();
                _refreshPulseTimer = null;
            }
            _log.Finish();
        }

        /// <summary>
        /// Stops the timer before retrying so it cannot tick again mid-attempt;
        /// StartPulseIntegration restarts it if this attempt also fails.
        /// </summary>
        void OnRefreshPulseTimer_Tick(object sender, EventArgs e)
        {
            StopRefreshPulseTimer();
            StartPulseIntegration();
        }

        private void StopRefreshPulseTimer()
        {
            if (_refreshPulseTimer != null)
            {
                _refreshPulseTimer.Stop();
            }
        }

        /// <summary>
        /// Creates the timer and attaches its handler only once, so later calls restart the same
        /// timer without stacking handlers.
        /// </summary>
        private void StartRefreshPulseTimer()
        {
            if (_refreshPulseTimer == null)
            {
                _refreshPulseTimer = new DispatcherTimer();
                _refreshPulseTimer.Interval = TimeSpan.FromMilliseconds(DEFAULT_PULSE_REFRESH_INTERVAL);
                _refreshPulseTimer.Tick += new EventHandler(OnRefreshPulseTimer_Tick);
            }

            _refreshPulseTimer.Start();
        }

        // Top-Level Errors
        public static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // Logs a summary and the full exception dump. The finally block then disposes the main
            // window if it is a MainWindow, finishes the log and calls Environment.Exit(-1), so
            // the process ends after any unhandled exception.
            AppLog _log = new AppLog();
            try
            {
                Exception theException = (Exception)e.ExceptionObject;
                string msg = "An application error occurred. Please contact the help desk with the following information:\\n\\n";

                // The Message for nested exceptions seems to have been lost somewhere before it makes it to me,
                // so for now we're dumping out the InnerException message, which is not null if this was a nested
                // exception (rather than a top-level one).
                if (theException.InnerException != null)
                    msg += theException.InnerException.Message + "\\\\r\\nStack Trace:\\r\\n";
                else
                    msg += theException.Message + "\\r\\nStack Trace:\\r\\n";

                msg += theException.StackTrace; // this info can be more useful when debugging than the title preface

                if (_log != null)
                    _log.Error(msg);
                if (_log != null)
                    _log.Error("EXCEPTION DUMP:\r\n" + e.ExceptionObject.ToString());

                // verify we're not throwing a secondary, nested exception trying the log-events (below)
                AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

            }
            catch (Exception ex)
            {
                string msg = "FataliMobilityService error.  Reason: \\n\\n";
                if (ex.InnerException != null)
                    msg += ex.InnerException.Message;
                else
                    msg += ex.Message;

                if (_log != null)
                    _log.Error(msg);
            }
            finally
            {
                MainWindow displayWindow = (Application.Current.MainWindow as MainWindow);
                if (displayWindow != null)
                {
                    displayWindow.Dispose();
                }
                _log.Finish();
                Environment.Exit(-1);
            }
        }
        #endregion // Application Overrides

        #endregion //Public Methods

        #region Application Entry Point

        /// <summary>
        /// WPF requires an STA thread for its windows. Constructing App runs the flag handling
        /// before Run calls OnStartup.
        /// </summary>
        [STAThread]
        [DebuggerNonUserCode]
        public static void Main()
        {
            App app = new App();
            app.Run();
        }
        #endregion //Application Entry Point
    }
}
