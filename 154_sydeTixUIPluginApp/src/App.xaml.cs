/*
 * Starts a single-instance WPF UI process and registers it as the default GUI. The static
 * constructor sets up assembly loading and caches the process id. The instance constructor starts
 * logging, switches to explicit shutdown and hooks unhandled exceptions. App_Startup then runs in
 * order: it parses switches, uses a named mutex so a second copy forwards its arguments to the
 * first and quits, and sets the thread culture. It then loads branding, which must come before
 * GetAppIcon and AssemblyTitle because both read UIConfig. Finally it checks the icon, and starts
 * MainWindow with a presentation server that runs any remaining command line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using Microsoft.Win32;

using sydeTix;
using sydeTix.UIPluginApp.Util;

using sydeTix.Logger;
using sydeTix.galroLor;
using sydeTix.Presentation.Server;
using sydeTix.EPcmdHelper;

namespace sydeTix.UIPluginApp
{ 
	/// <summary>
	/// Interaction logic for App
	/// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// The file name of the application.
        /// </summary>
        private const string ExeName = "UIPluginApp.exe";

		/// <summary>
		/// Mutex that keeps a single instance of the application running.
		/// </summary>
		static Mutex _mutex = null;

        /// <summary>
        /// Logging Interface
        /// </summary>
        private readonly AppLog _log;

        /// <summary>
        /// True if /Persistent is on the command line
        /// </summary>
        private bool _isPersistent;

        /// <summary>
        /// Created near the end of App_Startup and closed from Window_Closed; it stays null if
        /// startup stops before then.
        /// </summary>
        private MainWindow _mainWindow;

        /// <summary>
        /// Returns the built-in default title unless UIConfig has a rebrand with non-empty
        /// TitleText. Any exception while reading the config also yields the default, so this can
        /// be read before branding is loaded.
        /// </summary>
        public static string AssemblyTitle
        {
            get
            {
                string title = "Open Mobile";
                
                try
                {
                    if ((UIConfig.Instance.HasRebrand) && (!string.IsNullOrEmpty(UIConfig.Instance.ReBrand.TitleText)))
                    {
                        title = UIConfig.Instance.ReBrand.TitleText;
                    }   
                }
                catch
                {
                    //this is normal till loaded.
                }

                return title;
            }
        }

		/// <summary>
		/// Gets the assembly GUID.
		/// </summary>
		private static string AssemblyGuid
		{
			get
			{
				// Get all Guid attributes on this assembly
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false);

				// If there aren't any Guid attributes, return an empty string
				if (attributes.Length == 0) return String.Empty;

				// Take the first Guid attribute found
				return ((GuidAttribute)attributes[0]).Value;
			}
		}

        /// <summary>
		/// Gets the current process ID, in a non-blocking call
		/// </summary>
		static public int ProcessId { get; private set; }

		/// <summary>
		/// Initializes static members of the <see cref="App"/> class.
		/// </summary>
		static App()
		{
			AssemblyLoader.Init("..\\Common");
			using (var process = Process.GetCurrentProcess())
			{
				// Read once so ProcessId is a plain cached value; the Process object is disposed
				// right after. It is later sent when registering as the default GUI.
				ProcessId = process.Id;
			}
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        public App()
            : base()
        {
            AppLog.Initialize("UIPluginApp.log");
            _log = new AppLog();
            _log.Info("UIPluginApp Initializing");

            // With explicit shutdown, closing windows never ends the process; this includes the
            // hidden icon probe window below. The process ends only through Shutdown calls, such
            // as those in App_Startup or MainWindow's close timer, or through the unhandled
            // exception handler.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Hooked before startup work begins, so failures anywhere in startup are logged before
            // the process exits.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

            CurrentUserUtils.TrySetTaskbarGrouping();
        }

        /// <summary>
        /// Receives startup notification from the system. Command-line parameters, if any, can be found in <code>e.Args</code>.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            string cmdLine = string.Empty;
            var cmdSwitches = ProcessCmdSwitches(e.Args);
            foreach (string cs in cmdSwitches)
            {
                // Each kept argument is quoted and appended with a leading space, e.g. ["run", "a
                // b"] becomes ` "run" "a b"`.
                cmdLine += string.Format(" \"{0}\"", cs);
            }


            //
			// Use a Mutex so only a single instance of UIPluginApp is running
            //
            string appGuid = Assembly.GetExecutingAssembly().GetName().Name + "_" + AssemblyGuid;
			try
			{
				// The name joins the assembly name and its GUID attribute, so every copy of this
				// executable contends for the same system-wide mutex. WaitOne with a zero timeout
				// tries to take ownership without blocking. False means another instance owns it,
				// so this one forwards its arguments over the pipe and quits.
				_mutex = new Mutex(false, appGuid);

                if (!_mutex.WaitOne(TimeSpan.Zero, true))
				{
                    if (!string.IsNullOrEmpty(cmdLine))
                    {
                        _log.Info("UIPluginApp UIPipeClientHelper executing command line: {0}", cmdLine);
                        UIPipeClientHelper.ExecuteCommand(cmdLine);
                    }

                    _log.Info("UIPluginApp shutting down");
                    // Shutdown does not stop this handler, so the return keeps the rest of startup
                    // from running.
                    Shutdown();
					return;
				}
			}
			catch (Exception ex)
			{
                // Any failure creating or waiting on the mutex ends this instance.
                _log.Error(ex);
                Shutdown();
                return;
			}

            //
            // Load UIPluginApp's locale
            //
            string locale = CurrentUserUtils.GetUserLocale();
            _log.Info("Selected Language locale : '{0}'", locale);
            CultureInfo culture;

            try
            {
                culture = CultureInfo.GetCultureInfo(locale);
            }
            catch (Exception ex)
            {
                _log.Error(ex); //during initial, this can fail if the bus isn't ready
                culture = CultureInfo.GetCultureInfo("en-US");
            }
            
            // CurrentCulture drives formatting and CurrentUICulture drives resource lookup. Both
            // are set before any window is created.
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            //
            // Load the correct Branding file
            //
            LoadBrandingFile();

            //
            // Set the application icon
            //
            ImageSource icon = GetAppIcon();
            // A hidden zero-width window is shown and closed with the icon so WPF decodes it now.
            // An undecodable icon fails here as a FileFormatException, possibly wrapped, and is
            // dropped. Any other exception is rethrown and reaches the unhandled exception
            // handler.
            try
            {
                var w = new Window
                {
                    WindowStyle = WindowStyle.None,
                    Visibility = Visibility.Hidden,
                    ResizeMode = ResizeMode.NoResize,
                    Width = 0,
                    ShowInTaskbar = false,
                    Background = null,
                    Icon = icon
                };
                w.Show();
                w.Close();
            }

            catch (Exception ex)
            {
                if (ex is System.IO.FileFormatException || ex.InnerException is System.IO.FileFormatException)
                {
                    _log.Error("FileFormatException during UIPluginApp startup, please check that the WindowIcon is valid. Compressed ICO's are not valid on all systems.");
                    _log.Error(ex);
                    icon = null;
                }
                else
                {
                    throw;
                }

            }

            // Without a usable icon, the AppIcon resource keeps whatever value it already had.
            if (icon != null)
                Resources["AppIcon"] = icon;


            //
            // Start UIPluginApp and register as the GUI
            //
            try
            {
                _mainWindow = new MainWindow(_isPersistent);
                UIPresentationServer server = new UIPresentationServer(_mainWindow);
                // Subscribed before Start so the server is stopped on every normal application
                // exit.
                this.Exit += (sender2, e2) =>
                {
                    server.Stop();
                };
                server.Start();

                // Registers this process as the default GUI through EPCmdProxy, passing the
                // ProcessId cached in the static constructor.
                EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.UI.RegisterDefaultGUI {0}", ProcessId);

                if (!string.IsNullOrEmpty(cmdLine))
                {
                    _log.Info("UIPresentationServer executing command line: {0}", cmdLine);
                    // The first instance runs its own command line through the server directly, in
                    // the same quoted form that later instances send over the pipe.
                    server.ExecuteCommand(cmdLine);
                }
            }
            catch(Exception ex2)
            {
                // Errors here are only logged; with explicit shutdown, the process keeps running.
                _log.Error(ex2);
            }

        }

        /// <summary>
        /// Uses the rebrand WindowIcon path when set, otherwise the embedded sydeTix.ico. If the
        /// rebrand icon cannot be created, null is returned with no fallback to the embedded one.
        /// </summary>
        private ImageSource GetAppIcon()
        {
            ImageSource icon = null;

            string windowIcon = UIConfig.Instance.HasRebrand ? UIConfig.Instance.ReBrand.WindowIcon : null;
            if (!string.IsNullOrEmpty(windowIcon))
            {
                icon = Presentation.Utils.ImageUtils.CreateIcon(windowIcon);
                if (icon == null)
                    _log.Error("Failed to create icon: '{0}'", windowIcon);
            }
            else
            {
                icon = UIHelpers.GetEmbeddedImage("sydeTix.ico");
            }

            return icon;
        }

        /// <summary>
		/// Processes the cmd switches.
		/// </summary>
		/// <param name="args">The args.</param>
		/// <returns></returns>
        private List<string> ProcessCmdSwitches(string[] args)
		{
            // Only /persistent, in any case, has an effect; other leading switches are dropped.
            // The first non-switch or blank argument ends scanning, and it and every later
            // argument are kept untrimmed. For example, ["/Persistent", "run", "/x"] sets
            // _isPersistent and returns ["run", "/x"].
            bool firstArg = true;
            List<string> cmdLineArgs = new List<string>();
            foreach (var arg in args)
            {
                string trimArg = arg.Trim();
                //important: we only want to recognize /Persistent as the first arg, to preserve our commandlines to auxiliary processes
                if (firstArg && trimArg.Length > 0 && (trimArg[0] == '/'))
                {
                    string cmdUp = trimArg.ToLowerInvariant();
                    switch (cmdUp)
                    {
                        case "/persistent":
                            _isPersistent = true;
                            break;
                        default:
                            break;
                   
                    }
                }
                else
                {
                    firstArg = false;
                    cmdLineArgs.Add(arg);
                }
            }
			return cmdLineArgs;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Window w = (Window)sender;
            // Closing this window then closes _mainWindow through Window_Closed.
            w.Closed += Window_Closed;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // MainWindow's Closing handler cancels the close. When not persistent and no other
            // windows remain, it restarts its close timer, which later shuts the application down.
            if (_mainWindow != null)
                _mainWindow.Close();
        }

        private void SystemTrayWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Window w = (Window)sender;
            // The window is placed by hand below, so it is expected to use Manual startup
            // location.
            Logic.Assert(w.WindowStartupLocation == WindowStartupLocation.Manual, "WindowStartupLocation is {0}, should be Manual", w.WindowStartupLocation);
            // Measuring against the work area fills DesiredSize, which the tray bounds computation
            // needs.
            w.Measure(SystemParameters.WorkArea.Size);

            Rect bounds = Presentation.Utils.TaskBarUtils.ComputeSysTrayWindowBounds(w.DesiredSize);
            w.Top = bounds.Top;
            w.Left = bounds.Left;
        }

        #region Exception Handling (UnhandledExceptionHandler())

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            IAppLog log = new AppLog();
            try
            {
                // The inner exception's message is used in place of the outer one when present,
                // but the stack trace is always the outer exception's.
                Exception ex = (Exception)e.ExceptionObject;

                string msg = "An application error occurred. Please contact the help desk with the following information:\\n\\n";
                if (ex.InnerException != null)
                    msg += ex.InnerException.Message + "\\\\r\\nStack Trace:\\r\\n";
                else
                    msg += ex.Message + "\\r\\nStack Trace:\\r\\n";
                msg += ex.StackTrace;

                //
                // Log the exception info
                //
                if (log != null)
                    log.Error(msg);

                if (log != null)
                    log.Error("EXCEPTION DUMP:\r\n" + e.ExceptionObject.ToString());

                //
                // Remove the event handler during normal shutdown
                //
                AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionHandler;
            }
            catch (Exception ex2)
            {
                string msg = "Fatal UIPluginApp.exe error.  Reason: \\n\\n";
                if (ex2.InnerException != null)
                    msg += ex2.InnerException.Message;
                else
                    msg += ex2.Message;

                if (log != null)
                    log.Error(msg);
            }

            finally
            {
                // Whatever happens above, the log is finished and the process exits with code -1,
                // so an unhandled exception always ends the app.
                Debug.Assert(log != null);
                log.Finish();
                Environment.Exit(-1);
            }
        }

        #endregion Exception Handling (UnhandledExceptionHandler())

        #region Branding


        /// <summary>
        /// Loads the branding file from the active profile directory.
        /// </summary>
        protected void LoadBrandingFileTheHardWay()
        {
            try
            {
                // Reads UIConfig.xml from the active profile folder only if it exists. Any error
                // is logged and not rethrown; without a loaded rebrand, AssemblyTitle and
                // GetAppIcon use their defaults.
                var path = ActivePath.GetActiveProfilePath();

                var file = Path.Combine(path, "UIConfig.xml");
                if (File.Exists(file))
                {
                    UIConfig.Instance.LoadFromFile(file);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Loads the branding file, trying once more if the first attempt fails.
        /// </summary>
        protected void LoadBrandingFile()
        {
            try
            {
                LoadBrandingFileTheHardWay();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                LoadBrandingFileTheHardWay();
            }
        }

        #endregion Branding

    }
}

