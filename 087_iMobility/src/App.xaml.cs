/*
 * Hosts the WPF application object that starts, configures, restarts and shuts down the desktop
 * client. OnStartup turns command-line flags into static mode fields and uses a named mutex to
 * allow one running instance; a second launch forwards its command to the running instance over a
 * pipe client and exits. The first instance then loads settings, language, the branding
 * configuration, the skin assembly and custom resources before it shows the main window. Static
 * state set by the flags and by LoadSkin (display modes, opacity, branding option, crash count) is
 * read later by LaunchMainWindow and by RestartApp, which builds a command line that carries those
 * modes to the relaunched process. An unhandled-exception handler logs the failure and may
 * relaunch the executable, counting crash restarts so that a process started with a count of five
 * exits at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Text;
using System.Windows.Media;
using System.Windows.Threading;
using System.ServiceModel;
using Microsoft.Win32;

using iMobility.Util;
using iMobility.Resources;

using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Presentation.Threading;
using sydeTix.Presentation.Utils;
using sydeTix.Presentation.Server;

using sydeTix.ClientDefinitions;
using System.Security;
using System.Linq;

namespace iMobility
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        #region Private Data

        /// <summary>
        /// Kept for the process lifetime once acquired in OnStartup. A later process that fails its
        /// non-blocking wait on this mutex forwards its command to the running instance and shuts
        /// down.
        /// </summary>
        static Mutex _mutex = null;

        /// <summary>
        /// Directory of this assembly. Skin, migrator and restart paths are resolved against it;
        /// only the /skin argument is resolved against the current directory.
        /// </summary>
        public static readonly string AssemblyDir = Path.GetDirectoryName(typeof(App).Assembly.Location);

        /// <summary>
        /// Set once in the static constructor. ClientVersion comes from Utils.ProductVersion, and
        /// FrameworkVersion from the product version of the assembly that defines Application.
        /// </summary>
        public static readonly Version ClientVersion;
        public static readonly Version FrameworkVersion;
        public static readonly int ProcessId;
        public static readonly string ProcessName;

        /// <summary>
        /// The instance constructor creates a cookie only when none was assigned before, so an
        /// earlier assignment survives.
        /// </summary>
        public static CCookieInfo Cookie = null;
        /// <summary>
        /// Read in UnhandledExceptionHandler to decide whether the executable is relaunched.
        /// OnStartup sets it to true once the crash-count check passes. The handler clears it in
        /// pre-logon mode, for an ExternalException, or when the NoRestart setting is on.
        /// </summary>
        static bool _restartUI = true;

        /// <summary>
        /// Opacity for MainWindowBackgroundBrush. SetBackgroundOpacity replaces it with 1, 0.45 or
        /// 0.95, depending on whether the skin allows transparency and on the user setting.
        /// </summary>
        static double _mainWindowBackgroundOpacity = 0.45;
        /// <summary>
        /// Written by LoadSkin from the loaded skin assembly. When it is false,
        /// SetBackgroundOpacity forces a fully opaque main window.
        /// </summary>
        static bool _allowBackgroundTransparency = true;

        /// <summary>
        /// Written by LoadSkin. Classic selects the full branding path in SetCustomResources; any
        /// other value applies only the title-bar brushes.
        /// </summary>
        static BrandingResourceOptions _useBrandingResources = BrandingResourceOptions.Classic;
        /// <summary>
        /// One dictionary holds all runtime overrides, both brushes and rebuilt styles.
        /// SetCustomResources merges it after the skin dictionary, and WPF gives later merged
        /// dictionaries precedence, so its keys win lookups. ReloadMainWindow removes and clears
        /// this same instance, which is then reused.
        /// </summary>
        static readonly ResourceDictionary _customResources = new ResourceDictionary();
        /// <summary>
        /// Dictionary loaded from the current skin assembly, kept so ReloadMainWindow can unmerge
        /// it before a skin is loaded again.
        /// </summary>
        static ResourceDictionary _skinResources = null;

        static SystemTray _systemTray = null;

        /// <summary>
        /// Parsed from /crashcount:N and incremented by the crash handler before a relaunch, which
        /// passes it on. OnStartup exits the process when it reaches 5.
        /// </summary>
        private static int _restartCountAfterCrash = 0;

        #region Nested class AppSkin

        /// <summary>
        /// Works out which skin assembly to load and how skin types map to skin file names. Both
        /// are cached until Reset is called before a main-window reload.
        /// </summary>
        internal static class AppSkin
        {
            /// <summary>
            /// Used when no other source yields an existing skin. It is combined with the Skins
            /// directory without checking that the file exists.
            /// </summary>
            private const string DefaultSkinFileName = "sydeTix.OM2.Skin.Enterprise.dll";
            private const string SkinDictionaryFileName = "SkinDictionary.xml";
            private static string _skinFilename;
            private static UISkinDictionary _skinMapping = null;

            #region Public Properties

            /// <summary>
            /// The first non-null source wins, in this order: the cached value; the path validated
            /// from a /skin argument; the user's skin setting when skin selection is enabled; the
            /// file mapped from the configured SkinType; the default. GetSkinDefault never returns
            /// null, so this property always yields a path. After the first read it keeps returning
            /// the cached path until Reset.
            /// </summary>
            public static string SkinFilename
            {
                get
                {
                    string skinFilename = _skinFilename ?? _skinFilePath ?? GetSkinFromGUIRegistry() ?? GetSkinFromSkinType() ?? GetSkinDefault();
                    _skinFilename = skinFilename;
                    return skinFilename;
                }
            }

            /// <summary>
            /// Loaded lazily from the dictionary file in the Skins directory, with the assembly
            /// directory as fallback. A non-empty dictionary in the active profile folder is
            /// appended after those items, or used alone when neither base file loads. If none of
            /// the three loads, the field stays null and the files are read again on the next
            /// access.
            /// </summary>
            public static UISkinDictionary SkinMapping
            {
                get
                {
                    if (_skinMapping == null)
                    {
                        _skinMapping = UISkinDictionary.FromFile(Path.Combine(SkinsDir, SkinDictionaryFileName)) ?? UISkinDictionary.FromFile(Path.Combine(AssemblyDir, SkinDictionaryFileName));

                        var profilePath = Utils.GetActiveProfilePath();
                        var skinDictPath = Path.Combine(profilePath, SkinDictionaryFileName);
                        // UISkinDictionary of Profile data path must override the above original path!!!
                        var profileSkinMapping = UISkinDictionary.FromFile(skinDictPath);
                        if (profileSkinMapping != null)
                        {
                            if (_skinMapping == null)
                            {
                                _skinMapping = profileSkinMapping;
                            }
                            else if ((profileSkinMapping.Items != null) && (profileSkinMapping.Items.Count > 0))
                            {
                                // Profile entries are appended after the base entries; they are
                                // not merged by key.
                                _skinMapping.Items.AddRange(profileSkinMapping.Items);
                            }
                        }                        
                    }
                    return _skinMapping;
                }
            }

            #endregion

            #region Internal Methods

            /// <summary>
            /// Clears both caches, so the next SkinFilename and SkinMapping reads run their lookups
            /// again.
            /// </summary>
            public static void Reset()
            {
                _skinFilename = null;
                _skinMapping = null;
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Looks up UIConfig's SkinType in SkinMapping and keeps the result only if that file
            /// exists in the Skins directory or the profile folder. On success the bare file name
            /// is written to UISettings.Skin, so a later settings-based lookup finds the same skin.
            /// The branding configuration must already be loaded, since SkinType is read from it.
            /// </summary>
            private static string GetSkinFromSkinType()
            {
                string result = null;
                var skinType = UIConfig.Instance.SkinType;
                if (!String.IsNullOrEmpty(skinType) && SkinMapping != null)
                {
                    result = GetSkinIfExists(SkinMapping[skinType]);                    
                }

                if (result != null)
                {
                    _log.Info("Using Skin from SkinType");
                    UISettings.Instance.Skin = System.IO.Path.GetFileName(result);
                }

                return result;
            }

            /// <summary>
            /// Returns the path of the skin named in UISettings only when skin selection is enabled
            /// and the file exists. Otherwise it returns null, so SkinFilename tries the next
            /// source.
            /// </summary>
            private static string GetSkinFromGUIRegistry()
            {
                string result = null;                
                if (UISettings.Instance.IsSkinSelectionEnabled)
                {
                    result = GetSkinIfExists(UISettings.Instance.Skin);
                }

                if (result != null)
                {
                    _log.Info("Using Skin from GUI Registry");
                }

                return result;
            }

            /// <summary>
            /// Last fallback, and it also records the default file name in UISettings.Skin. The
            /// path is always the default name under the Skins directory.
            /// </summary>
            private static string GetSkinDefault()
            {
                _log.Info("Using Skin Default");
                string skinFilename = Path.Combine(SkinsDir, DefaultSkinFileName);
                UISettings.Instance.Skin = DefaultSkinFileName;

                return skinFilename;
            }

            /// <summary>
            /// Checks the Skins directory first and then the active profile folder, returning the
            /// first full path that exists. Null or empty input, or a file found in neither place,
            /// yields null. For example, "Blue.dll" present only in the profile folder returns the
            /// profile path. The assignment inside each log call is what sets the result.
            /// </summary>
            private static string GetSkinIfExists(string skinFileName)
            {
                string result = null;

                if (!String.IsNullOrEmpty(skinFileName))
                {
                    string skinsDirSkinPath = Path.Combine(SkinsDir, skinFileName);
                    if (File.Exists(skinsDirSkinPath))
                    {
                        _log.Info("Using skin path: {0}", result = skinsDirSkinPath);
                    }
                    else
                    {
                        string profileSkinPath = Path.Combine(Utils.GetActiveProfilePath(), skinFileName);
                        if (File.Exists(profileSkinPath))
                        {
                            _log.Info("Using skin path: {0}", result = profileSkinPath);
                        }
                        else
                        {
                            _log.Info("Skin not found in either '{0}' or '{1}'", skinsDirSkinPath, profileSkinPath);
                        }
                    }
                }

                return result;
            }

            #endregion

            /// <summary>
            /// Declared after the methods that use it, but as a static initializer it is set before
            /// any AppSkin member runs.
            /// </summary>
            private static readonly string SkinsDir = Path.Combine(AssemblyDir, "Skins");

            public static class Utilities
            {
                public static string GetAppDataFilename(string filename)
                {
                    return GetSpecialFolderFilename(filename, Environment.SpecialFolder.ApplicationData, @"sydeTix\OMSkins");
                }

                public static string GetCommonAppDataFilename(string filename)
                {
                    return GetSpecialFolderFilename(filename, Environment.SpecialFolder.CommonApplicationData, "NGC");
                }

                /// <summary>
                /// Combines the file name with the special folder's subfolder when that subfolder
                /// exists. Otherwise the file name is returned unchanged and stays relative to the
                /// current directory; for example, "a.xml" with a missing subfolder returns
                /// "a.xml".
                /// </summary>
                private static string GetSpecialFolderFilename(string filename, Environment.SpecialFolder sfl, string subFolder)
                {
                    string finalFileName = filename;
                    string specialFolderPath = Path.Combine(Environment.GetFolderPath(sfl), subFolder);
                    if (Directory.Exists(specialFolderPath))
                    {
                        finalFileName = Path.Combine(specialFolderPath, filename);
                    }

                    return finalFileName;
                }
            }
        }
        #endregion

        /// <summary>
        /// Created in the static constructor after the optional log-file initialization, so every
        /// static and instance member can log.
        /// </summary>
        static readonly AppLog _log;

        /// <summary>
        /// Display-mode flags set by ProcessCommandFlag and copied onto the main window by
        /// LaunchMainWindow. RestartApp carries the hidden, lite and pre-logon modes forward to the
        /// relaunched process.
        /// </summary>
        static bool _minimizeOnStartup = false;
        static bool _hideWindowCompletely = false;
        static bool _showInSystemTray = true;
        static bool _showInTaskbar = true;
        static bool _prelogonMode = false;
        static bool _omLiteMode = false;
        /// <summary>
        /// Full path of a skin assembly given with /skin and verified to carry
        /// SkinResourcesAttribute. It takes precedence over every other skin source.
        /// </summary>
        static string _skinFilePath = null;
        /// <summary>
        /// Collects every trimmed flag token seen, separated by single spaces. This includes flags
        /// replayed from persisted restart flags.
        /// </summary>
        static readonly StringBuilder _startupFlags = new StringBuilder();

        /// <summary>
        /// Timer created by the /throw debug flags. AppendDebugArgs reads its interval.
        /// </summary>
        static DispatcherTimer _throwTimer = null;
        static bool _shouldThrow = false;

        /// <summary>
        /// Flag names as they appear after the leading '-' or '/' is removed. ProcessCommandFlag
        /// lower-cases a flag before its switch, so only the lowercase constants can match there.
        /// The mixed-case ones are matched elsewhere with case-insensitive comparisons.
        /// </summary>
        static class CLF // Command Line Flags
        {
            public const string MinimizeOnStartup = "s";
            public const string CBL = "cbl";
            public const string Hidden = "hidden";
            public const string RestartedUI = "RestartedUI";
            public const string OMLite = "omlite";
            public const string ShutdownForUpdate = "ShutdownForUpdate";
            public const string SendGUICommand = "SendGUICommand";
            public const string Skin = "skin";
            public const string CrashCount = "crashcount";
        };
        #endregion

        #region Constructors

        /// <summary>
        /// Runs before the first App member is used, and the order matters. Versions and process
        /// identity come first, then the shared log file (only for the main client process), then
        /// _log, the TLS protocol setting, and one named DispatcherEx for each of the device, dial,
        /// EP, MB and SDK areas.
        /// </summary>
        static App()
        {
            ClientVersion = Utils.ProductVersion;
            FrameworkVersion = new Version(FileVersionInfo.GetVersionInfo(typeof(Application).Assembly.Location).ProductVersion);
            ProcessId = Defines.ProcessId;
            ProcessName = Defines.ProcessName;

            // Only the process whose name matches here initializes the client log file, with
            // process info and the thread watcher turned off.
            if (string.Equals(App.ProcessName, "iMobility", StringComparison.OrdinalIgnoreCase))
            {
                var overrides = new LogWriterParamOverrides { ShowProcessInfo = false, EnableThreadsWatcher = false };
                AppLog.Initialize("iMobilityClient.log", overrides);
            }

            _log = new AppLog(String.Empty, true);
            _log.Info("Starting {0}...", ProcessName);

            EnableTlsStrictMode();

            // Taken from the thread running the static constructor, and the cast requires that
            // dispatcher to be a DispatcherEx. The instance constructor reassigns it from the
            // application's own dispatcher.
            UiDispatcher = (DispatcherEx)System.Windows.Threading.Dispatcher.CurrentDispatcher;
            DeviceDispatcher = DispatcherEx.Create("Device Dispatcher", false);
            DialDispatcher = DispatcherEx.Create("Dial Dispatcher", false);
            EpDispatcher = DispatcherEx.Create("EP Dispatcher", false);
            MbDispatcher = DispatcherEx.Create("MB Dispatcher", false);
            SdkDispatcher = DispatcherEx.Create("SDK Dispatcher", false);
        }

        public App()
        {
            Cookie = Cookie ?? new CCookieInfo();

            // When initialized on the main UI thread, this
            // property is set to the currently-executing dispatcher.
            UiDispatcher = Dispatcher;

            // The process is terminated only by an explicit call to Shutdown.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // Registers the UI thread and hooks the process-wide unhandled-exception handler
            // before any startup work. Exceptions that escape later code then reach the crash and
            // restart path.
            ManagedThread.RegisterCurrentThread("iMobility Main Thread");
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Typed accessor; the cast requires Application.Current to be this App type.
        /// </summary>
        public static new App Current
        {
            get
            {
                return (App)Application.Current;
            }
        }

        /// <summary>
        /// Returns null when the base MainWindow is not this project's MainWindow type, for example
        /// before one is assigned.
        /// </summary>
        public new MainWindow MainWindow
        {
            get
            {
                return base.MainWindow as MainWindow;
            }
            set
            {
                base.MainWindow = value;
            }
        }

        /// <summary>
        /// Requires the application's dispatcher to be a DispatcherEx, as the static constructor's
        /// cast also does.
        /// </summary>
        public new DispatcherEx Dispatcher
        {
            get
            {
                return (DispatcherEx)base.Dispatcher;
            }
        }

        internal static DispatcherEx DeviceDispatcher { get; private set; }

        internal static DispatcherEx DialDispatcher { get; private set; }

        internal static DispatcherEx EpDispatcher { get; private set; }

        internal static DispatcherEx MbDispatcher { get; private set; }

        internal static DispatcherEx SdkDispatcher { get; private set; }

        internal static DispatcherEx UiDispatcher { get; private set; }

        /// <summary>
        /// Reads the assembly's GuidAttribute. An assembly without one gives an empty string, so
        /// the mutex name becomes the assembly name followed by an underscore.
        /// </summary>
        private static string AssemblyGuid
        {
            get
            {
                object[] guidAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false);
                if (guidAttributes.Length != 0)
                {
                    return ((GuidAttribute)guidAttributes[0]).Value;
                }
                return string.Empty;
            }
        }

        internal static double MainWindowBackgroundOpacity
        {
            get { return _mainWindowBackgroundOpacity; }
        }

        internal static bool AllowBackgroundTransparency
        {
            get { return _allowBackgroundTransparency; }
        }

        internal static bool HideWindowCompletely
        {
            get { return _hideWindowCompletely; }
        }

        internal static SystemTray SystemTray
        {
            get { return _systemTray; }
        }

        internal static bool ShowInSystemTray
        {
            get { return _showInSystemTray; }
        }

        internal static bool PrelogonMode
        {
            get { return _prelogonMode; }
        }

        internal static bool OMLiteMode
        {
            get { return _omLiteMode; }
        }

        /// <summary>
        /// Space-separated record of startup flags; for example, arguments /s and /skin:Blue.dll
        /// give "/s /skin:Blue.dll".
        /// </summary>
        internal static string StartupFlags
        {
            get { return _startupFlags.ToString(); }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Splits the flag at the first colon into a name and a value, lower-cases the name and
        /// sets mode fields. For example, "skin:Blue.dll" gives the name "skin" and the value
        /// "Blue.dll", and "crashcount:3" sets the restart count to 3. Unknown names are ignored,
        /// and a flag without a colon leaves subjectToParsing null.
        /// </summary>
        static void ProcessCommandFlag(string flag)
        {
            var index = flag.IndexOf(':');
            string subjectToParsing = null;
            if (index >= 0)
            {
                subjectToParsing = flag.Substring(index + 1);
                flag = flag.Substring(0, index);
            }
            switch (flag.ToLowerInvariant())            
            {
                case CLF.MinimizeOnStartup:
                    _minimizeOnStartup = true;
                    break;
                // Hidden implies minimized, with no tray icon and no taskbar button.
                case CLF.Hidden:
                    _minimizeOnStartup = true;
                    _hideWindowCompletely = true;
                    _showInSystemTray = false;
                    _showInTaskbar = false;
                    break;
                // Pre-logon mode also skips migration and blocks automatic restarts elsewhere in
                // this class.
                case CLF.CBL:
                    _showInSystemTray = false;
                    _showInTaskbar = false;
                    _prelogonMode = true;
                    break;
                case CLF.OMLite:
                    _showInSystemTray = false;
                    _omLiteMode = true;
                    break;
                case CLF.Skin: // /Skin:SkinName - Must have a SkinResourceDictionaryAttribute to work.                                        
                    ProcessSkinArg(subjectToParsing);
                    break;
                case CLF.CrashCount:                    
                    // A missing or non-numeric value makes TryParse store 0, which resets the
                    // count.
                    Int32.TryParse(subjectToParsing, out _restartCountAfterCrash);
                    break;
            }
        }

        /// <summary>
        /// Resolves the name against the current directory, where an absolute name stays as it is.
        /// It then loads the assembly to confirm it carries SkinResourcesAttribute, and only then
        /// records the path in _skinFilePath. Any failure is logged and passed to Logic.Fail, and
        /// _skinFilePath stays unchanged, so normal skin lookup applies.
        /// </summary>
        private static void ProcessSkinArg(String skinFileName)
        {            
            if (!string.IsNullOrEmpty(skinFileName))
            {
                try
                {
                    _log.Info("skinFileName: {0}", skinFileName);                                             

                    var filePath = Path.Combine(Environment.CurrentDirectory, skinFileName);
                    if (!File.Exists(filePath))
                    {
                        Logic.Fail("Skin file not found: {0}", filePath);
                    }
                    else
                    {
                        var skinAssembly = Assembly.LoadFile(filePath);
                        var customAttributes = skinAssembly.GetCustomAttributes(typeof(SkinResourcesAttribute), false);

                        if (customAttributes.Length == 0)
                        {
                            Logic.Fail("Could not find SkinResourceDictionaryAttribute in assembly: {0}", filePath);
                        }
                        else
                        {
                            _skinFilePath = filePath;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    Logic.Fail(ex.Message);
                }
            }
        }

        /// <summary>
        /// Splits the arguments at the first -SendGUICommand or /SendGUICommand, in any case.
        /// Arguments before the marker go to nonCmdArgs, those after it go to cmdArgs, and the
        /// marker itself goes to neither. For example, ["/s","/SendGUICommand","connect","home"]
        /// yields nonCmdArgs ["/s"], cmdArgs ["connect","home"] and true. When the marker is the
        /// last argument, the result is false and cmdArgs is null. Each argument before the marker
        /// must be non-empty, since its first character is read.
        /// </summary>
        private static bool GetIsSendGUICommand(string[] args, out string[] cmdArgs, out string[] nonCmdArgs)
        {
            bool hasSendCommand = false;
            List<string> listCmdArgs = null;
            var listNonSendGuiCmdArgs = new List<string>();

            foreach (string arg in args)
            {
                if (hasSendCommand) // All args after this one are UI command args.   
                {
                    if (listCmdArgs == null)
                    {
                        listCmdArgs = new List<string>();
                    }

                    listCmdArgs.Add(arg);
                }
                else
                {
                    if (arg[0] == '-' || arg[0] == '/')
                    {
                        if (arg.Substring(1).Equals(CLF.SendGUICommand, StringComparison.InvariantCultureIgnoreCase))
                        {
                            hasSendCommand = true;

                            continue; // Include all args after this flag!!!
                        }
                    }

                    listNonSendGuiCmdArgs.Add(arg);
                }
            }

            nonCmdArgs = listNonSendGuiCmdArgs.ToArray();
            if (hasSendCommand && (listCmdArgs != null))
            {
                cmdArgs = listCmdArgs.ToArray();
            }
            else
            {
                hasSendCommand = false;
                cmdArgs = null;
            }

            return hasSendCommand;
        }

        /// <summary>
        /// Processes any debugging-only commands passed in via the command line.
        /// </summary>
        /// <param name="args">An array of command line flags to be parsed.</param>
        [Conditional("DEBUG")]
        static void ProcessDebugCommandLineParameters(string[] args)
        {
            // The Conditional attribute removes this method and its calls from builds without
            // DEBUG. A flag's value is read from the next argument without skipping it; the loop
            // then passes over that value because it is not a flag.
            for (int i = 0; i < args.Length; ++i)
            {
                string flag = args[i].ToLowerInvariant();
                bool useCallingThread = false;

                if (flag[0] != '-' && flag[0] != '/')
                {
                    // Not a flag
                    continue;
                }

                switch (flag.Substring(1))
                {
                    // The async variant only changes the target dispatcher to SdkDispatcher before
                    // falling through to the shared setup.
                    case "ta":
                    case "throwasync":
                        useCallingThread = true;
                        goto case "t";

                    case "t":
                    case "throw":
                        // For example, "/throw 5" gives a 5-second interval. "/throw abc", or
                        // "/throw" as the last argument, keeps 10 seconds. "/throw -1" sets
                        // _shouldThrow but creates no timer.
                        double interval = 10d;
                        _shouldThrow = true;

                        if ((i + 1) < args.Length)
                        {
                            // Check if an interval has been passed as the next arg
                            if (!Double.TryParse(args[i + 1], out interval))
                            {
                                interval = 10d;
                            }
                        }

                        if (interval < 0)
                        {
                            // Flag disabled via a negative interval.
                            continue;
                        }

                        DispatcherEx target = useCallingThread ? SdkDispatcher : UiDispatcher;
                        // With Send priority, each tick runs ahead of other queued work on the
                        // chosen dispatcher's thread.
                        _throwTimer = new DispatcherTimer(DispatcherPriority.Send, target);
                        _throwTimer.Interval = TimeSpan.FromSeconds(interval);
                        _throwTimer.Tick += delegate
                        {
                        };

                        _throwTimer.Start();

                        break;

                    // "/uiconfig install" writes a test branding file to the active profile.
                    // "/uiconfig uninstall" saves the current configuration, with a fixed profile
                    // id, over that file.
                    case "uiconfig":
                        if ((i + 1) < args.Length)
                        {
                            string param = args[i + 1].ToLowerInvariant();
                            if (param == "install")
                            {
                                InstallTestUIConfig();
                            }
                            else if (param == "uninstall")
                            {
                                UnInstallTestUIConfig();
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Logs only when the log already exists, then throws. It is compiled out, along with its
        /// call sites, when DEBUG is not defined.
        /// </summary>
        [Conditional("DEBUG")]
        static void ThrowTestException()
        {
            if (_log != null)
            {
                _log.Info("***** Throwing test exception *****");
            }

            throw new Exception("Test Exception");
        }

        /// <summary>
        /// Writes the throw flag back into a relaunch command line. With no timer it writes -1,
        /// which the debug parser treats as disabled.
        /// </summary>
        [Conditional("DEBUG")]
        static void AppendDebugArgs(StringBuilder argsBuilder)
        {
            if (_shouldThrow)
            {
                argsBuilder.AppendFormat(" /throw {0}", _throwTimer == null ? -1 : _throwTimer.Interval.TotalSeconds);
            }
        }

        /// <summary>
        /// Every argument is trimmed and must be non-empty. Only arguments starting with '-' or '/'
        /// are recorded in _startupFlags and applied, so bare values such as the process id after
        /// RestartedUI are skipped. Calling this for persisted flags first and then for the real
        /// ones lets the later call override only the fields it touches.
        /// </summary>
        static void ProcessCommandFlags(string[] args)
        {
            for (int i = 0; i < args.Length; ++i)
            {
                string a = args[i].Trim();

                if ((a[0] == '-') || (a[0] == '/'))
                {
                    if (_startupFlags.Length > 0)
                    {
                        _startupFlags.Append(' ');
                    }
                    _startupFlags.Append(a);
                    
                    ProcessCommandFlag(a.Substring(1));                    
                }
            }

            // If OMLite is running, set some flags
            if (!_omLiteMode && IsOMLiteRunning())
            {
                // A running lite process has the same effect as /omlite and also cancels
                // minimizing; taskbar visibility stays as parsed.
                _minimizeOnStartup = false;
                _showInSystemTray = false;
                _omLiteMode = true;
            }
        }

        /// <summary>
        /// True when any process with the lite-mode name is running.
        /// </summary>
        private static bool IsOMLiteRunning()
        {
            Process[] omLiteProcesses = Process.GetProcessesByName("OMLite");

            return omLiteProcesses != null && omLiteProcesses.Length != 0;
        }

        /// <summary>
        /// Replays the flags persisted before an update-triggered shutdown, then applies the
        /// one-time minimize setting. That setting overwrites any minimize flag from the replay,
        /// though the real command line applied afterwards can still set it again. The persisted
        /// shutdown-for-update values are then cleared, so the replay happens only once.
        /// </summary>
        private static void ProcessResumeFromUpdate()
        {
            string restartFlags = UISettings.Instance.RestartFlags;

            if (!string.IsNullOrEmpty(restartFlags))
            {
                // Evaluate persisted restart flags
                string[] args = CommandLineParser.ParseToArray(restartFlags, true);
                ProcessCommandFlags(args);
            }

            _minimizeOnStartup = UISettings.Instance.MinimizeOnceOnStartup;
            if (_minimizeOnStartup)
            {
                UISettings.Instance.MinimizeOnceOnStartup = false; // Reset ... effectively one time use
            }

            UISettings.Instance.ClearShutdownForUpdateValues();
        }

        /// <summary>
        /// Persisted flags go first, so the current command line is applied on top of them.
        /// </summary>
        static void ProcessCommandLineParameters(string[] args)
        {
            if (UISettings.Instance.ShutdownForUpdate)
            {
                ProcessResumeFromUpdate();
            }

            ProcessCommandFlags(args);

            if (_hideWindowCompletely)
            {
                // Don't show message box toast
                UISettings.Instance.DisplayMessageBoxToast = false;
            }
        }

        /// <summary>
        /// True only for an exact -hidden or /hidden in any case; "/hidden:x" does not match.
        /// OnStartup uses it to decide whether a second launch asks the running instance to show
        /// its window.
        /// </summary>
        static bool InHiddenMode(string[] args)
        {
            bool hidden = false;
            foreach (string a in args)
            {
                string arg = a.Trim();

                if ((arg[0] == '-') || (arg[0] == '/'))
                {
                    if (arg.Substring(1).Equals(CLF.Hidden, StringComparison.OrdinalIgnoreCase))
                    {
                        hidden = true;
                        break;
                    }
                }
            }

            return hidden;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Hides Application.Shutdown, so calls from this class stop all DispatcherEx threads and
        /// finish the log before the WPF shutdown. A caller holding an Application reference
        /// reaches only the base method.
        /// </summary>
        new public void Shutdown()
        {
            _log.Info("Shutting down Dispatchers...");
            DispatcherEx.ShutdownAll();

            _log.Info("Finishing log...");
            _log.Finish();

            base.Shutdown();
        }

        /// <summary>
        /// Sets the process-wide ServicePointManager protocols to TLS 1.2, 1.1 and 1.0 and logs the
        /// result. It runs from the static constructor, so the setting is in place before instance
        /// code runs.
        /// </summary>
        static void EnableTlsStrictMode()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

            _log.Info("SecurityProtocol for this process: {0}", ServicePointManager.SecurityProtocol);
        }

        /// <summary>
        /// Rebuilds the window with a freshly resolved skin. It clears the skin caches, closes the
        /// window, unmerges and empties the custom overrides and the skin dictionary, then runs
        /// LaunchMainWindow again, which reloads the skin and merges the same custom dictionary
        /// again. ShutdownMode.OnExplicitShutdown keeps the process alive while no window is open.
        /// </summary>
        internal void ReloadMainWindow()
        {
            // Reset the currently-loaded skin so that it will be re-loaded after showing the main window again.
            AppSkin.Reset();

            MainWindow.CloseForReload();

            // Reset our custom resources
            Resources.MergedDictionaries.Remove(_customResources);
            _customResources.Clear();

            // Remove our previous skin if one is loaded
            if (_skinResources != null)
            {
                Resources.MergedDictionaries.Remove(_skinResources);
                _skinResources = null;
            }

            LaunchMainWindow(true);
        }

        /// <summary>
        /// Joins the arguments with single spaces, wrapping any argument that contains a space in
        /// double quotes, and sends the string over the UI pipe. For example, ["open","my file"]
        /// becomes: open "my file".
        /// </summary>
        void SendGUICommand(string[] cmdArgs)
        {                             
            var cmdArgsStr = new StringBuilder();
            foreach (var arg in cmdArgs)
            {
                if (cmdArgsStr.Length > 0)
                {
                    cmdArgsStr.Append(' ');
                }
                if (arg.Contains(" "))
                {
                    cmdArgsStr.AppendFormat("\"{0}\"", arg);
                }
                else
                {
                    cmdArgsStr.Append(arg);
                }
            }

            UIPipeClientHelper.ExecuteCommand(cmdArgsStr.ToString());
        }

        /// <summary>
        /// Returns isSendGUICommand unchanged; args is not consulted.
        /// </summary>
        bool GetIsSendCloseApplicationCommand(bool isSendGUICommand, string[] args)
        {
            return isSendGUICommand;             
        }

        /// <summary>
        /// The exit paths come first: the crash-restart limit, a /ShutdownForUpdate request,
        /// another instance holding the mutex, a GUI command with no instance to receive it, and a
        /// SYSTEM-context launch without /CBL. Only after those does startup load settings,
        /// language, tray, branding and migration, start the pipe server and show the main window.
        /// Any exception in that second phase is logged and shuts the process down.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            LogAppInfo(e);
            CurrentUserUtils.TrySetTaskbarGrouping();

            // Note: Check for flags that apply when we exit or are an error

            string[] sendGuiCmdArgs, nonSendGuiCmdArgs;
            bool isSendGUICommand = GetIsSendGUICommand(e.Args, out sendGuiCmdArgs, out nonSendGuiCmdArgs);
            ProcessCommandLineParameters(nonSendGuiCmdArgs);

            #region Crash restart loop handling
            // For example, the first crash relaunches with /crashcount:1. After the fifth crash
            // the relaunch carries 5 and ends here with exit code -1, so at most five automatic
            // restarts happen in a row.
            if (_restartCountAfterCrash >= 5)
            {
                _log.Info("Crash restart count reached max allowed attempt, exit the process");
                Environment.Exit(-1);
                return;
            }
            else
            {
                _restartUI = true;
            }
            #endregion
                        
            // Blocks until the process named after RestartedUI exits, so a relaunched process does
            // not reach the mutex check while its predecessor still runs.
            WaitForPrevProcessToExit(nonSendGuiCmdArgs);                        
            // The shutdown-for-update request is forwarded to the running instance over the pipe,
            // and this process exits without taking the mutex.
            if (IsShutdownForUpdate(nonSendGuiCmdArgs))
            {
                _log.Info("ShutdownForUpdate");
                UIPipeClientHelper.ExecuteCommand(CLF.ShutdownForUpdate);
                this.Shutdown();
                return;
            }

            // Combines the assembly name and its GUID, so every process of this assembly competes
            // for the same mutex.
            string mutexName = Assembly.GetExecutingAssembly().GetName().Name + "_" + AssemblyGuid;

            try
            {
                _mutex = new Mutex(false, mutexName);
                // The zero timeout makes this a non-blocking test; false means another process
                // owns the mutex.
                if (!_mutex.WaitOne(TimeSpan.Zero, true))
                {
                    // A second launch forwards its GUI command, or asks the running instance to
                    // show its window unless it was started hidden, and then exits.
                    if (isSendGUICommand)
                    {                        
                        SendGUICommand(sendGuiCmdArgs);
                    }
                    else if (!InHiddenMode(nonSendGuiCmdArgs))
                    {
                        UIPipeClientHelper.ExecuteCommand("showmainwindow");
                    }

                    _log.Info("Another UI process is already running");
                    Shutdown();

                    return;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Mutex exception :");
                _log.Error(ex);
                Shutdown();

                return;
            }

            // This returns isSendGUICommand, so a GUI command given when no other instance runs
            // ends startup here, after the mutex was taken.
            bool isSendCloseApplicationCommand = GetIsSendCloseApplicationCommand(isSendGUICommand, sendGuiCmdArgs);
            if (isSendCloseApplicationCommand)
            {
                _log.Info("Command: CloseApplication passed when no other instance running...Not starting another instance.");
                Shutdown(); // Stop executing
                return;
            }

            // We might be on the logon screen
            if (!_prelogonMode && Environment.UserName == @"SYSTEM")
            {
                // Reached when the user name is exactly SYSTEM (a case-sensitive compare) and /CBL
                // was not given.
                _log.Error("GUI launched in system context without /CBL so exiting.");
                Shutdown();
                return;
            }           

            try
            {
                _log.Info("======================= Starting Open Mobile Client ==========================");

                // Invoke waits until the settings load finishes on the EP dispatcher.
                // ApplyLanguage reads the loaded Language value right after.
                EpDispatcher.Invoke((Action)UISettings.Instance.Load);
                ApplyLanguage(UISettings.Instance.Language);
                
                _systemTray = new SystemTray();

                // Branding must load before LaunchMainWindow, because the SkinType used for skin
                // lookup and every branded resource come from UIConfig.
                LoadBrandingFile();

                SystemTray.Init();


                FireiMobilityStartedEvent();
                MigrateFromiPC();

                MemoryTrimmer.Start();

                MainWindowUIServer.StartServerThread();

                // base.OnStartup raises the Startup event before the main window is created.
                base.OnStartup(e);

                LaunchMainWindow();

                if (isSendGUICommand)
                {
                    SendGUICommand(sendGuiCmdArgs);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception during Open Mobile client startup :");
                _log.Error(ex);
                _log.Finish();
                Shutdown();
            }
        }

        /// <summary>
        /// Signals the named event when OpenEvent returns a handle. Every exception is swallowed,
        /// so startup continues regardless.
        /// </summary>
        void FireiMobilityStartedEvent()
        {
            try
            {
                using (var hEvent = NativeMethods.OpenEvent("iMobilityStartedEvent",
                                                NativeMethods.EnumEventAccess.EVENT_ALL_ACCESS, false, false))
                {
                    if (hEvent != null)
                    {
                        NativeMethods.SetEvent(hEvent);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Loads the skin first, then the custom overrides, then creates the window, so the
        /// window's resource lookups see both dictionaries in their final order. If Show throws a
        /// FileFormatException, directly or as the inner exception, the window is rebuilt with no
        /// icon and the same mode flags and shown again. Any other exception propagates to the
        /// caller.
        /// </summary>
        void LaunchMainWindow(bool setForegroundWindow = false)
        {
            LoadSkin();
            SetCustomResources();
            var mainWindow = new MainWindow();
            if (setForegroundWindow)
            {
                UIHelpers.SetForegroundWindow(mainWindow);
            }

            // Applies the user's transparency setting to the brush overrides, and to whatever
            // window MainWindow returns at this point, before MainWindow is reassigned below.
            SetBackgroundOpacity(UISettings.Instance.UseBackgroundTransparency, UISettings.Instance.BackgroundOpacity);

            MainWindow = mainWindow;
            mainWindow.MinimizeOnStartup = _minimizeOnStartup;
            mainWindow.HideWindowCompletely = _hideWindowCompletely;
            mainWindow.ShowInSystemTray = _showInSystemTray;
            mainWindow.SetShowInTaskbar = _showInTaskbar;

            _log.Info("Window: MinimizeOnStartup={0} HideWindowCompletely={1} SetShowInTaskbar={2} ShowInSystemTray={3} PrelogonMode={4}",
                               _minimizeOnStartup, _hideWindowCompletely, _showInTaskbar, _showInSystemTray, _prelogonMode);

            try
            {
                mainWindow.Show();
            }
            catch (Exception ex)
            {
                if (ex is FileFormatException || ex.InnerException is FileFormatException)
                {
                    _log.Error("FileFormatException during Open Mobile client startup, please check that the WindowIcon is valid. Compressed ICO's are not valid on all systems.");
                    _log.Error(ex);
                    // The replacement window does not go through SetBackgroundOpacity again; it
                    // relies on the brush overrides already stored.
                    mainWindow = new MainWindow();
                    mainWindow.Icon = null;
                    
                    if (setForegroundWindow)
                    {
                        UIHelpers.SetForegroundWindow(mainWindow);
                    }
                    MainWindow = mainWindow;
                    mainWindow.MinimizeOnStartup = _minimizeOnStartup;
                    mainWindow.HideWindowCompletely = _hideWindowCompletely;
                    mainWindow.ShowInSystemTray = _showInSystemTray;
                    mainWindow.SetShowInTaskbar = _showInTaskbar;

                    mainWindow.Show();
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Logs the client and framework versions and the process id, plus the raw arguments when
        /// event args are given. For example, arguments /s and /hidden add the line "  Command
        /// Line: /s /hidden".
        /// </summary>
        public static void LogAppInfo(StartupEventArgs e = null)
        {
            var args = new StringBuilder();
            args.AppendFormat("\n  Client Version: {0}\n  Framework Version: {1}\n  Process ID: {2}\n",
                              ClientVersion, FrameworkVersion, ProcessId);
            if (e != null)
            {
                args.Append("  Command Line:");
                foreach (string arg in e.Args)
                {
                    args.Append(' ');
                    args.Append(arg);
                }
                args.AppendLine();
            }
            App._log.Info(args.ToString());
        }

        /// <summary>
        /// Relaunches the executable from the assembly directory with "RestartedUI &lt;pid&gt;"
        /// followed by flags for the preserved modes. For example, hidden mode after two crashes
        /// gives "RestartedUI 1234 /hidden /crashcount:2", and the new process waits for pid 1234
        /// to exit before taking the mutex. If the executable is missing, the method returns
        /// without doing anything. Otherwise it disposes the tray and the window, finishes the log
        /// and exits with -1.
        /// </summary>
        public static void RestartApp()
        {
            // Uses its own AppLog instance rather than _log.
            IAppLog log = new AppLog(String.Empty, true);

            String restartPath = System.IO.Path.Combine(AssemblyDir, "iMobility.exe");
            var sb = new StringBuilder();
            // RestartedUI has no '-' or '/' prefix, so ProcessCommandFlags ignores it and the pid.
            // WaitForPrevProcessToExit matches it as a bare token.
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0} {1}", CLF.RestartedUI, App.ProcessId);

            if (App._hideWindowCompletely)
            {
                // Maintain the hidden mode
                sb.AppendFormat(" /{0}", CLF.Hidden);
            }

            if (App._omLiteMode)
            {
                // Maintain the /omlite mode
                sb.AppendFormat(" /{0}", CLF.OMLite);
            }

            if (_prelogonMode)
            {
                // Maintain the /CBL mode
                sb.AppendFormat(" /{0}", CLF.CBL);
            }

            // Only a non-zero count is forwarded, so a process that has not crashed relaunches
            // with no count and starts at zero.
            if (_restartCountAfterCrash > 0)
            {
                sb.AppendFormat(" /{0}:{1}", CLF.CrashCount, _restartCountAfterCrash);
            }

            ProcessStartInfo restartProcess = new ProcessStartInfo
            {
                FileName = restartPath,
                Arguments = sb.ToString()
            };
            if (File.Exists(restartProcess.FileName))
            {
                log.Info("Restarting UI ... ");
                Process.Start(restartProcess);
                log.Info("UI restarted with arguments {0}", sb);
                SystemTray.Dispose();
                var mw = Current.MainWindow;
                if (mw != null)
                {
                    mw.Dispose();
                }
                log.Finish();

                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Handles exceptions that no code caught. Pre-logon mode, an ExternalException
        /// (COMException and SEHException derive from it) or the NoRestart setting prevents a
        /// relaunch. The message and the full exception object are logged, and the handler then
        /// unhooks itself. In finally, an allowed restart increments the crash count and calls
        /// RestartApp, which exits the process when the executable exists. Otherwise the tray and
        /// window are disposed on the UI dispatcher and the process exits with -1.
        /// </summary>
        static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            IAppLog log = new AppLog(String.Empty, true);
            try
            {
                // Only logs the current state; this check does not change _restartUI.
                if (!_restartUI)
                {
                    log.Info("***** Exception thrown before initialization complete. UI will not be restarted. *****");
                }

                if (_prelogonMode)
                {
                    log.Info("***** Exception thrown in Pre-Logon mode. UI will not be restarted. *****");
                    _restartUI = false;
                }

                Exception exception = (Exception)e.ExceptionObject;

                // Failures derived from ExternalException come from native interop and are treated
                // as unrecoverable.
                if ((exception is ExternalException))
                {
                    log.Info("***** Unrecoverable Exception. UI will not be restarted. *****");
                    _restartUI = false;
                }

                if (_restartUI && UISettings.Instance.NoRestart)
                {
                    _restartUI = false;
                }

                string message = "An application error occurred. Please contact the help desk with the following information:\\n\\n";
                if (exception.InnerException != null)
                {
                    message += exception.InnerException.Message + "\\\\r\\nStack Trace:\\r\\n";
                }
                else
                {
                    message += exception.Message + "\\r\\nStack Trace:\\r\\n";
                }                

                message += exception.StackTrace;

                if (log != null)
                {
                    log.Error(message);
                }

                if (log != null)
                {
                    log.Error("EXCEPTION DUMP:\r\n" + e.ExceptionObject);
                }

                // Unhooked after logging, so another unhandled exception during teardown is not
                // routed back into this handler.
                AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionHandler;
            }
            catch (Exception ex)
            {
                string message = "FataliMobilityService error.  Reason: \\n\\n";
                if (ex.InnerException != null)
                {
                    message += ex.InnerException.Message;
                }
                else
                {
                    message += ex.Message;
                }                

                if (log != null)
                {
                    log.Error(message);
                }
            }
            finally
            {
                if (_restartUI)
                {
                    log.Info("Allowed to restart UI ");
                    // Incremented before RestartApp reads the count, so the relaunch carries the
                    // new value.
                    _restartCountAfterCrash++;
                    App.RestartApp();
                }

                // ugly but this test crashed doing a BeginInvoke instead of Invoke
                Current.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    if (SystemTray != null)
                    {
                        SystemTray.Dispose();
                    }
                    MainWindow mw = Current.MainWindow;
                    if (mw != null)
                    {
                        mw.Dispose();
                        Utils.SendEPMessage("UI.MsgUIOnShutdown");
                    }
                }));

                // Reached only when no restart happened or the executable was missing. Invoke with
                // Send priority above has already finished the teardown synchronously on the UI
                // thread.
                log.Finish();
                Environment.Exit(-1);
            } // finally
        } // UnhandledExceptionHandler()
        
        /// <summary>
        /// Finds the bare RestartedUI token and parses the integer after it with the invariant
        /// culture. For example, "RestartedUI 4321" waits, with no timeout, for process 4321, but
        /// only when that process has this process's name, so a reused pid of another program is
        /// not waited on. A missing or non-numeric value is logged and ignored. A pid that is no
        /// longer running makes GetProcessById throw ArgumentException, which is logged as already
        /// exited.
        /// </summary>
        void WaitForPrevProcessToExit(string[] args)
        {
            bool prev = false;
            int prevID = -1;
            for (int i = 0; args != null && i < args.Length; i++)
            {
                if (args[i].Equals(CLF.RestartedUI, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (i + 1 == args.Length)
                    {
                        // Error ... must have the process id for RestartUI to work
                        _log.Info("RestartUI option is missing parameter");
                    }
                    else if (!Int32.TryParse(args[i + 1], NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out prevID))
                    {
                        _log.Info("Parameter '{0}' to RestartUI option is not a valid integer.", args[i + 1]);
                        prevID = -1;
                    }
                    else
                    {
                        prev = true;
                        i++; // Skip next ... was consumed as parameter
                    }
                }
            }

            // The pid must be positive; zero or a negative value skips the wait.
            if (prev && prevID > 0)
            {
                _log.Info("Waiting for process '{0}' to exit", prevID);
                try
                {
                    using (Process prevProcess = Process.GetProcessById(prevID))
                    {
                        if (string.Equals(prevProcess.ProcessName, ProcessName, StringComparison.OrdinalIgnoreCase))
                        {
                            prevProcess.WaitForExit();
                            _log.Info("Process '{0}' has exited", prevID);
                        }
                        else
                        {
                            _log.Info("Process '{0}' has unknown ProcessName '{1}'", prevID, prevProcess.ProcessName);
                        }
                    }
                }
                catch (ArgumentException)
                {
                    _log.Info("Process '{0}' was not found, it may have already exited", prevID);
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }                
            }
        }

        /// <summary>
        /// True only for an exact -ShutdownForUpdate or /ShutdownForUpdate in any case. Every
        /// argument must be non-empty, since its first character is read.
        /// </summary>
        bool IsShutdownForUpdate(string[] args)
        {
            bool shutdownForUpdate = false;
            foreach (string a in args)
            {
                string arg = a.Trim();

                if ((arg[0] == '-') || (arg[0] == '/'))
                {
                    if (arg.Substring(1).Equals(CLF.ShutdownForUpdate, StringComparison.OrdinalIgnoreCase))
                    {
                        shutdownForUpdate = true;
                        break;
                    }
                }
            }

            return shutdownForUpdate;
        }

        /// <summary>
        /// Falls back to en-US when GetCultureInfo throws for the locale, for example an unknown
        /// name or null. It then sets the current thread's culture and UI culture. When the UI
        /// culture changes, each merged dictionary is replaced by a new one loaded from the same
        /// Source URI, so localized resources load again, and dictionaries without a Source are
        /// dropped. In OnStartup this runs before the skin and custom dictionaries are merged, so
        /// only dictionaries already in Resources at that point are affected.
        /// </summary>
        private void ApplyLanguage(string selectedLocale)
        {
            _log.Info("Selected Language locale : '{0}'", selectedLocale);
            CultureInfo language;
            try
            {
                language = CultureInfo.GetCultureInfo(selectedLocale);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                language = CultureInfo.GetCultureInfo("en-US");
            }
            Thread currentThread = Thread.CurrentThread;

            // The LCID comparisons skip the assignments, and the dictionary reload below, when
            // that culture is already active.
            if (currentThread.CurrentCulture.LCID != language.LCID)
            {
                currentThread.CurrentCulture = language;
            }
            if (currentThread.CurrentUICulture.LCID != language.LCID)
            {
                currentThread.CurrentUICulture = language;
                List<Uri> sourceList = new List<Uri>();
                // Cant update on the fly, find source URI, clear
                // mergeddictionaries, and add file with same Source URI
                foreach (ResourceDictionary rd in Resources.MergedDictionaries)
                {
                    sourceList.Add(rd.Source);
                }

                // The sources are collected first because the collection cannot be changed while
                // it is enumerated.
                Resources.MergedDictionaries.Clear();

                foreach (Uri rdSource in sourceList)
                {
                    if (rdSource != null)
                    {
                        ResourceDictionary rd = new ResourceDictionary();
                        rd.Source = rdSource;
                        Resources.MergedDictionaries.Add(rd);
                    }
                }
            }

            _log.Info("Language selection applied");
        }

        /// <summary>
        /// Looks up a brush anywhere in the application resources and, when Utils.SetBrushOpacity
        /// reports success, stores the resulting brush under the same key in _customResources. A
        /// missing key makes FindResource throw; that exception and any other failure are
        /// swallowed, and the brush stays unchanged.
        /// </summary>
        static void SetResourceBrushOpacity(string resourceName, double dOpacity)
        {
            Brush brush = null;
            try
            {
                brush = Current.FindResource(resourceName) as Brush;

                // On success, always add a new value to the custom resources,
                // event if the resultant brush may be the same instance.

                if (iMobility.Util.Utils.SetBrushOpacity(ref brush, dOpacity))
                {
                    _customResources[resourceName] = brush;
                }
            }
            catch
            {
                // We can pass along brushes which do not support the Opacity
                // property without converting to a SolidColorBrush.
            }
        }

        static void ResetMainWindowBackgroundOpacity(double dOpacity)
        {
            MainWindow mainwindow = Current.MainWindow;
            if (mainwindow != null)
#pragma warning disable 0618
                mainwindow.ResetBackgroundOpacity(dOpacity);
#pragma warning restore 0618
        }

        /// <summary>
        /// The main-window brush opacity depends only on the skin permission and the flag: 1
        /// without permission, otherwise 0.45 with transparency and 0.95 without. The middle
        /// content brush takes dOpacity as passed. For example, transparency allowed,
        /// useBackgroundTransparency false and dOpacity 0.8 give 0.95 for the main-window brush and
        /// 0.8 for the middle brush.
        /// </summary>
        public static void SetBackgroundOpacity(bool useBackgroundTransparency, double dOpacity)
        {
            if (!_allowBackgroundTransparency)
            {
                _mainWindowBackgroundOpacity = 1;
            }
            else
            {
                _mainWindowBackgroundOpacity = useBackgroundTransparency ? 0.45 : 0.95;
            }

            SetResourceBrushOpacity("MiddleContentBackgroundBrush", dOpacity);
            SetResourceBrushOpacity("MainWindowBackgroundBrush", _mainWindowBackgroundOpacity);

            // Changing the resource value doesn't seem to work, so we try to
            // do it by setting the property's value directly...  This means
            // we have to wait until the Window is loaded to call this method,
            // however.
            ResetMainWindowBackgroundOpacity(_mainWindowBackgroundOpacity);
        }

        /// <summary>
        /// Returns true without doing anything in pre-logon mode. Otherwise it opens or creates the
        /// migration-flag key under the current user. A missing MigrationRequired value, or any
        /// value other than "false" in any case, means migration is required. The migrator
        /// executable in the assembly directory is then started with localized captions and is not
        /// awaited. The result is true when it was started, and false when migration was not
        /// required, the file is missing or an error occurred.
        /// </summary>
        private static bool MigrateFromiPC()
        {
            bool retVal = false;
            bool migrationRequired = true;
            if (PrelogonMode)
            {
                _log.Verbose("No migrate in pre-login mode");
                return true;
            }
            try
            {
                using (RegistryKey hMigrationFlagKey = Registry.CurrentUser.CreateSubKey(sydeTix.Constants.Consts.MigrationFlagRegistryLocation))
                {
                    if (hMigrationFlagKey != null)
                    {
                        object migrationFlagValue = hMigrationFlagKey.GetValue("MigrationRequired");
                        if(migrationFlagValue != null)
                        {
                            migrationRequired = !migrationFlagValue.ToString().Equals("false", StringComparison.InvariantCultureIgnoreCase);
                        }
                    }

                    if (migrationRequired)
                    {
                        // Each argument is quoted whole, as "/name:value", so spaces in localized
                        // text stay inside one argument.
                        ProcessStartInfo migratorStartInfo = new ProcessStartInfo
                        {
                            FileName = System.IO.Path.Combine(AssemblyDir, "Migrator.exe"),
                            Arguments = String.Format(
                                @"""/caption:{0}"" ""/yes:{1}"" ""/no:{2}"" ""/ok:{3}"" ""/cancel:{4}"" ""/message:{5}""",
                                StringTable.Get(SRID.Migration_Title, "Migration Tool"),
                                StringTable.Get(SRID.String_YesLabel, "Yes"),
                                StringTable.Get(SRID.String_NoLabel, "No"),
                                StringTable.Get(SRID.String_OKLabel, "OK"),
                                StringTable.Get(SRID.String_CancelLabel, "Cancel"),
                                StringTable.Get(SRID.Migration_Message, "Do you want to migrate the user settings from sydeTixConnect?"))
                        };
                        if (File.Exists(migratorStartInfo.FileName))
                        {
                            _log.Info("Start Migration Tool");
                            System.Diagnostics.Process.Start(migratorStartInfo);
                            // do not wait for migration to complete as it requires user interaction that can cause deadlock
                            _log.Verbose("Not Waiting for migration to complete");
                            retVal = true;
                        }
                    }//if
                }//using
            }//try
            catch (Exception ex)
            {
                _log.Error("Migrator Tool Exception:");
                _log.Error(ex);
                retVal = false;
            }//catch
            return retVal;
        }


        /// <summary>
        /// Copies an image from the resources assembly's pack URI to a file under rootPath.
        /// </summary>
        [Conditional("DEBUG")]
        static void InstallTestResource(string rootPath, string filename)
        {
            // Test installation method ...
            string filepath = System.IO.Path.Combine(rootPath, filename);

            // local file only works for testing ... new source would be by carrier dll

            string resUri = string.Format("pack://application:,,,/iMobilityResources;Component/Images/OMBrand/{0}", filename);

            Utils.CopyResourceFile(resUri, filepath);
        }

        /// <summary>
        /// Fills UIConfig.Instance with a complete test branding set and saves it as UIConfig.xml
        /// in the active profile, where LoadBrandingFileTheHardWay reads it on the next start.
        /// </summary>
        [Conditional("DEBUG")]
        static void InstallTestUIConfig()
        {
            UIConfig.Instance.ProfileID = "470";
            UIConfig.Instance.IsCarrierLayout = true;
            UIConfig.Instance.IsAppToolbarEnabled = new AppToolbarConfig()
            {
                UserCanEdit = true,
                UserCanHide = true
            };
            UIConfig.Instance.IsAppToolbarEnabled.Value = true;
            UIConfig.Instance.IsAppToolbarEnabled.ImageSize = "20x30";
            UIConfig.Instance.RSSUri = new RSSUriConfig();
            UIConfig.Instance.RSSUri.UpdateInterval = "00:02:00";
            UIConfig.Instance.RSSUri.Value = @"http://feeds.nytimes.com/nyt/rss/US";
            UIConfig.Instance.SearchUri = "OMSearch.htm";
            UIConfig.Instance.SMSPanel = new SMSPanelConfig();
            UIConfig.Instance.SMSPanel.NotificationBarColor = new UIConfigBrush(1, "#0BFA69");
            UIConfig.Instance.SMSPanel.BackgroundColor = new UIConfigBrush(1, "#E9F4FA");
            UIConfig.Instance.SMSPanel.TextColor = new UIConfigBrush(System.Windows.Media.Colors.Black);

            ReBrandConfig reBrand = new ReBrandConfig();
            reBrand.TitlebarColor = new UIConfigBrush(0.75f, "#00FF00", 0.25f, "#0000FF");
            reBrand.TitleTextColor = new UIConfigBrush(System.Windows.Media.Colors.Black);
            reBrand.FooterColor = new UIConfigBrush(System.Windows.Media.Colors.LawnGreen);
            reBrand.ButtonColor = new UIConfigBrush(System.Windows.Media.Colors.IndianRed);
            reBrand.ButtonTextColor = new UIConfigBrush(System.Windows.Media.Colors.White);
            reBrand.SelectionColor = new UIConfigBrush(0.5f, "#FF0000");
            reBrand.ConnectButtonColor = new UIConfigBrush(System.Windows.Media.Colors.Green);
            reBrand.DisconnectButtonColor = new UIConfigBrush(System.Windows.Media.Colors.Red);
            reBrand.ConnectButtonTextColor = new UIConfigBrush(System.Windows.Media.Colors.White);
            reBrand.DisconnectButtonTextColor = new UIConfigBrush(System.Windows.Media.Colors.White);
            reBrand.AppToolbarBackgroundColor = new UIConfigBrush(System.Windows.Media.Colors.Black);
            reBrand.IsShowiPassLogo = true;
            reBrand.IsShowPoweredBy = true;
            reBrand.IsTransparencyEnabled = false;
            reBrand.LogoImage = "omLogo.png";
            reBrand.TrayIcon = "OMImageStrip.png";
            reBrand.WindowIcon = "OMIcon.ico";
            reBrand.ExtraHelpFilename = "OMExtraHelp.pdf";
            reBrand.ExtraHelpName = "OM Extra Help";
            reBrand.TitleText = "OM Test client for branding";
            
            UIConfig.Instance.ReBrand = reBrand;

            string profilePath = Utils.GetActiveProfilePath();
            string configurationFilePath = System.IO.Path.Combine(profilePath, "UIConfig.xml");
            UIConfig.Instance.SaveToFile(configurationFilePath);
        }

        /// <summary>
        /// Saves the current UIConfig.Instance, with the fixed profile id, over the profile's
        /// UIConfig.xml.
        /// </summary>
        [Conditional("DEBUG")]
        static void UnInstallTestUIConfig()
        {
            UIConfig.Instance.ProfileID = "470";

            string profilePath = Utils.GetActiveProfilePath();
            string configurationFilePath = System.IO.Path.Combine(profilePath, "UIConfig.xml");            
            UIConfig.Instance.SaveToFile(configurationFilePath);
        }

        /// <summary>
        /// Changes a style's base without editing the original. A new Style of the same target
        /// type, based on styleBasedOnName, receives every setter, trigger and resource of the
        /// existing style. Both keys must be present in Resources. Because _customResources is
        /// merged last, the FindResource that follows returns the new style, which is then sealed.
        /// Failures are logged and leave the style as it was.
        /// </summary>
        void ChangeStyleBasedOn(string styleName, string styleBasedOnName)
        {
            Style styleToChange = null;
            Style styleBasedOn = null;
            try
            {
                if (Resources.Contains(styleName) && Resources.Contains(styleBasedOnName))
                {
                    styleBasedOn = (Style)FindResource(styleBasedOnName);
                    styleToChange = (Style)FindResource(styleName);
                    if (styleBasedOn != null && styleToChange != null)
                    {
                        Style newStyle = new Style(styleToChange.TargetType, styleBasedOn);
                        foreach (SetterBase setterBase in styleToChange.Setters)
                        {
                            newStyle.Setters.Add(setterBase);
                        }
                        foreach (TriggerBase trigger in styleToChange.Triggers)
                        {
                            newStyle.Triggers.Add(trigger);
                        }
                        foreach (KeyValuePair<object, object> kvp in styleToChange.Resources)
                        {
                            newStyle.Resources.Add(kvp.Key, kvp.Value);
                        }

                        // Storing the new style under the original key shadows the original style
                        // rather than editing it, so a sealed original causes no error.
                        _customResources[styleName] = newStyle;
                        styleToChange = (Style)FindResource(styleName);
                        if (styleToChange != null)
                        {
                            styleToChange.Seal(); // one time use optimization
                        }
                        _log.Info("Style {0} now based on {1}", styleName, styleBasedOnName);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Overrides only keys already present in Resources, so branding cannot add new brushes.
        /// The configured value is converted with CreateWPFBrush; a null config, a null inner brush
        /// or a null result skips the override.
        /// </summary>
        void SetBrandedBrush(string name, UIConfigBrush uiBrush)
        {
            if (uiBrush != null && uiBrush.Brush != null)
            {
                Brush brush = uiBrush.Brush.CreateWPFBrush();
                if (brush != null)
                {
                    try
                    {
                        if (Resources.Contains(name))
                        {
                            _log.Info("Changing brush {0} to {1}", name, brush);
                            _customResources[name] = brush;
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Reads UIConfig.xml from the active profile folder. A missing or empty profile path, a
        /// missing file or any load error falls back to UIConfig.Instance.Init().
        /// </summary>
        void LoadBrandingFileTheHardWay()
        {
            bool success = false;
            try
            {
                string profilePath = Utils.GetActiveProfilePath();
                if (string.IsNullOrEmpty(profilePath))
                {
                    _log.Error("Custom branding configuration failed to load: ActiveProfilePath is null or empty");
                }
                else
                {
                    _log.Info("ActiveProfilePath: {0}", profilePath);
                    string configurationFile = System.IO.Path.Combine(profilePath, "UIConfig.xml");
                    if (File.Exists(configurationFile))
                    {
                        _log.Info("Loading custom branding configuration from: {0}", configurationFile);
                        UIConfig.Instance.LoadFromFile(configurationFile);
                        success = true;
                    }
                    else
                    {
                        _log.Info("Custom branding configuration not found: {0}", configurationFile);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            if (!success)
            {
                UIConfig.Instance.Init();
            }
        }

        /// <summary>
        /// The retry runs only if an exception escapes LoadBrandingFileTheHardWay's own handler,
        /// for example from the fallback Init. The resulting configuration is logged either way.
        /// </summary>
        void LoadBrandingFile()
        {
            _log.Info("Loading custom branding configuration");
            try
            {
                try
                {
                    LoadBrandingFileTheHardWay();
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    LoadBrandingFileTheHardWay(); // try again
                }
            }
            finally
            {
                if (UIConfig.Instance != null)
                {
                    _log.Info("Loaded Brand Info:\n{0}", UIConfig.Instance);
                }
            }
        }

        /// <summary>
        /// True only when rebranding is present and both image paths point to existing files.
        /// File.Exists returns false for null or empty paths.
        /// </summary>
        bool HasExpandContractImages()
        {
            bool bHasImages = false;
            if (UIConfig.Instance.HasRebrand)
            {
                ReBrandConfig reBrand = UIConfig.Instance.ReBrand;
                if (File.Exists(reBrand.ExpanderImage) && File.Exists(reBrand.ContracterImage))
                {
                    bHasImages = true;
                }
            }
            return bHasImages;
        }

        /// <summary>
        /// Get the luminance between 0 -> 1, with 0 being black and 1 being white.
        /// </summary>
        /// <param name="uiBrush">The brush to determine luminance for.</param>
        /// <returns>The luminance from 0 -> 1</returns>
        double GetUIConfigBrushLuminance(UIConfigBrush uiBrush)
        {
            // A null brush or a missing inner brush gives 0, treated as black, so the contrasting
            // text defaults to white.
            double luminance = 0;
            if (uiBrush != null && uiBrush.Brush != null)
            {
                luminance = sydeTix.Presentation.Utils.BrushUtils.GetBrushLuminance(uiBrush.Brush.CreateWPFBrush());
            }
            return luminance;
        }

        /// <summary>
        /// An explicit text color always wins. Otherwise the text is white when the button
        /// luminance is below 0.5 and black from 0.5 up; for example, 0.3 gives #FFFFFF.
        /// </summary>
        UIConfigBrush GetContrastingTextBrush(UIConfigBrush buttonColor, UIConfigBrush textColor)
        {
            UIConfigBrush contrastingTextBrush = textColor;
            if (contrastingTextBrush == null)
            {
                // White text with dark background, black text with light background
                bool useWhite = GetUIConfigBrushLuminance(buttonColor) < 0.5; // dark
                string buttonTextColorHex = useWhite ? "#FFFFFF" : "#000000";
                contrastingTextBrush = new UIConfigBrush(1, buttonTextColorHex);
            }

            return contrastingTextBrush;
        }

        /// <summary>
        /// Acts only when rebranding is present and a button color is set. It overrides the base
        /// and foreground brushes, then rebases MainButton and GeneralButtonStyle on
        /// BrandedButtonStyle.
        /// </summary>
        void SetBrandedButton()
        {
            if (UIConfig.Instance.HasRebrand)
            {
                ReBrandConfig reBrand = UIConfig.Instance.ReBrand;
                if (reBrand.ButtonColor != null)
                {
                    SetBrandedBrush("BrandedButtonBaseBrush", reBrand.ButtonColor);
                    UIConfigBrush contrastingTextBrush = GetContrastingTextBrush(reBrand.ButtonColor, reBrand.ButtonTextColor);
                    SetBrandedBrush("BrandedButtonForegroundBrush", contrastingTextBrush);
                    ChangeStyleBasedOn("MainButton", "BrandedButtonStyle");
                    ChangeStyleBasedOn("GeneralButtonStyle", "BrandedButtonStyle");
                }
            }
        }

        /// <summary>
        /// Same pattern as SetBrandedButton, for the connect button, keyed on ConnectButtonColor.
        /// </summary>
        void SetBrandedConnectButton()
        {
            if (UIConfig.Instance.HasRebrand)
            {
                ReBrandConfig reBrand = UIConfig.Instance.ReBrand;
                if (reBrand.ConnectButtonColor != null)
                {
                    SetBrandedBrush("BrandedConnectButtonBaseBrush", reBrand.ConnectButtonColor);
                    UIConfigBrush contrastingTextBrush = GetContrastingTextBrush(reBrand.ConnectButtonColor, reBrand.ConnectButtonTextColor);
                    SetBrandedBrush("BrandedConnectButtonForegroundBrush", contrastingTextBrush);
                    ChangeStyleBasedOn("ConnectButtonStyle", "BrandedConnectButtonStyle");
                }
            }
        }

        /// <summary>
        /// Same pattern for the disconnect button, keyed on DisconnectButtonColor.
        /// </summary>
        void SetBrandedDisconnectButton()
        {
            if (UIConfig.Instance.HasRebrand)
            {
                ReBrandConfig reBrand = UIConfig.Instance.ReBrand;
                if (reBrand.DisconnectButtonColor != null)
                {
                    SetBrandedBrush("BrandedDisconnectButtonBaseBrush", reBrand.DisconnectButtonColor);
                    UIConfigBrush contrastingTextBrush = GetContrastingTextBrush(reBrand.DisconnectButtonColor, reBrand.DisconnectButtonTextColor);
                    SetBrandedBrush("BrandedDisconnectButtonForegroundBrush", contrastingTextBrush);
                    ChangeStyleBasedOn("DisconnectButtonStyle", "BrandedDisconnectButtonStyle");
                }
            }
        }

        /// <summary>
        /// Reloads branding and reports whether a restart is needed. A change in carrier layout, in
        /// whether rebranding is present, or in whether SMS branding is present requires one. With
        /// rebranding on both sides, any change in the button, title bar, footer or selection
        /// color, or in the expander image paths (compared case-insensitively), requires one. With
        /// SMS branding on both sides, a change in either panel color requires one. For example, a
        /// changed FooterColor alone gives true. Other changes are only written to the overrides by
        /// SetCustomResources.
        /// </summary>
        public void ReloadBrandingFile(out bool isRestartRequired)
        {
            // The clone keeps the previous values for comparison, because LoadBrandingFile loads
            // into the same UIConfig.Instance.
            UIConfig oldConfig = (UIConfig)UIConfig.Instance.Clone();
            LoadBrandingFile();
            isRestartRequired = oldConfig.IsCarrierLayout != UIConfig.Instance.IsCarrierLayout || oldConfig.HasRebrand != UIConfig.Instance.HasRebrand || oldConfig.HasSMSPanelBrand != UIConfig.Instance.HasSMSPanelBrand;

            if (!isRestartRequired && oldConfig.HasRebrand && UIConfig.Instance.HasRebrand)
            {
                isRestartRequired = !UIConfigBrush.Equals(oldConfig.ReBrand.ButtonColor, UIConfig.Instance.ReBrand.ButtonColor) ||
                                   !UIConfigBrush.Equals(oldConfig.ReBrand.TitlebarColor, UIConfig.Instance.ReBrand.TitlebarColor) ||
                                   !UIConfigBrush.Equals(oldConfig.ReBrand.FooterColor, UIConfig.Instance.ReBrand.FooterColor) ||
                                   !UIConfigBrush.Equals(oldConfig.ReBrand.SelectionColor, UIConfig.Instance.ReBrand.SelectionColor) ||
                                   !String.Equals(oldConfig.ReBrand.ExpanderImage, UIConfig.Instance.ReBrand.ExpanderImage, StringComparison.OrdinalIgnoreCase) ||
                                   !String.Equals(oldConfig.ReBrand.ContracterImage, UIConfig.Instance.ReBrand.ContracterImage, StringComparison.OrdinalIgnoreCase);
            }
            if (!isRestartRequired && oldConfig.HasSMSPanelBrand && UIConfig.Instance.HasSMSPanelBrand)
            {
                isRestartRequired = !UIConfigBrush.Equals(oldConfig.SMSPanel.NotificationBarColor, UIConfig.Instance.SMSPanel.NotificationBarColor) ||
                                   !UIConfigBrush.Equals(oldConfig.SMSPanel.BackgroundColor, UIConfig.Instance.SMSPanel.BackgroundColor);
            }

            SetCustomResources();
        }

        /// <summary>
        /// Merges _customResources after whatever is already merged, then fills it. In Classic
        /// mode, expander images, a search URI, an RSS URI or SMS branding turns carrier layout on,
        /// which rebases ShowMoreButtonStyle. The button, footer, selection, toolbar, expander and
        /// SMS brushes then follow the configuration. Any other branding option gets only the
        /// title-bar brushes.
        /// </summary>
        void SetCustomResources()
        {
            Resources.MergedDictionaries.Add(_customResources);

            if (_useBrandingResources == BrandingResourceOptions.Classic)
            {
                bool bHasExpandContractImages = HasExpandContractImages();
                if (bHasExpandContractImages || UIConfig.Instance.HasSearchUri
                    || UIConfig.Instance.HasRSSUri || UIConfig.Instance.HasSMSPanelBrand)
                {
                    // This changes the shared configuration: the flag stays true, and
                    // ReloadBrandingFile later compares it.
                    UIConfig.Instance.IsCarrierLayout = true;
                }
                if (UIConfig.Instance.IsCarrierLayout)
                {
                    ChangeStyleBasedOn("ShowMoreButtonStyle", "CarrierShowMoreButtonStyle");
                }

                SetBrandedButton();
                SetBrandedConnectButton();
                SetBrandedDisconnectButton();

                if (UIConfig.Instance.HasRebrand)
                {
                    ReBrandConfig reBrand = UIConfig.Instance.ReBrand;
                    SetBrandedBrush("FooterBackgroundBrush", reBrand.FooterColor);
                    SetBrandedBrush("SelectionDottedLineStrokeBrush", reBrand.SelectionColor);
                    SetBrandedBrush("AppToolbarBackgroundBrush", reBrand.AppToolbarBackgroundColor);                    
                    SetBrandedBrush("MainWindowExpanderTextBrush", reBrand.TitleTextColor);
                    SetBrandedBrush("MainWindowExpanderFillBrush", reBrand.TitlebarColor);

                    if (bHasExpandContractImages)
                    {
                        ChangeExpanderContracterImages(reBrand.ExpanderImage, reBrand.ContracterImage);
                    }
                }

                if (UIConfig.Instance.HasSMSPanelBrand)
                {
                    SetBrandedBrush("SMSTitleBarHighlightBrush", UIConfig.Instance.SMSPanel.NotificationBarColor);
                    SetBrandedBrush("SMSMessageBackgroundBrush", UIConfig.Instance.SMSPanel.BackgroundColor);
                    SetBrandedBrush("SMSMessageForegroundBrush", UIConfig.Instance.SMSPanel.TextColor);
                }
            }

            if (_useBrandingResources != BrandingResourceOptions.Classic)
            {
                if (UIConfig.Instance.HasRebrand)
                {
                    ReBrandConfig reBrand = UIConfig.Instance.ReBrand;
                    SetBrandedBrush("TitleBarBackgroundBrush", reBrand.TitlebarColor);
                    SetBrandedBrush("TitleBarTextBrush", reBrand.TitleTextColor);
                }
            }
        }

        /// <summary>
        /// Both images must load; otherwise neither style is replaced. An error while rebuilding
        /// the styles is logged and keeps any replacement already made.
        /// </summary>
        void ChangeExpanderContracterImages(string expanderImageFile, string contracterImageFile)
        {
            BitmapImage bmpExpander = sydeTix.Presentation.Utils.ImageUtils.LoadBitmapImageFromUri(expanderImageFile);
            BitmapImage bmpContracter = sydeTix.Presentation.Utils.ImageUtils.LoadBitmapImageFromUri(contracterImageFile);
            if (bmpExpander != null && bmpContracter != null)
            {
                try
                {
                    ReplaceExpanderImageStyle("CollapsedImageStyle", bmpExpander);
                    ReplaceExpanderImageStyle("ExpandedImageStyle", bmpContracter);
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Keeps the first trigger's property and value, but its only setter shows the image
        /// returned by GetDisabledImage; the normal state shows the image itself. No other setters
        /// are copied. The resource must be a Style with a Trigger as its first trigger; otherwise
        /// a cast, index or null exception reaches the handler in ChangeExpanderContracterImages.
        /// </summary>
        void ReplaceExpanderImageStyle(object resourceKey, BitmapImage bitmapImage)
        {
            Style style = (Style)Resources[resourceKey];
            Style newStyle = new Style(style.TargetType);
            Trigger badTrigger = (Trigger)style.Triggers[0];
            Trigger newTrigger = new Trigger() { Property = badTrigger.Property, Value = badTrigger.Value };
            newTrigger.Setters.Add(new Setter(System.Windows.Controls.Image.SourceProperty, sydeTix.Presentation.Utils.ImageUtils.GetDisabledImage(bitmapImage)));
            newStyle.Setters.Add(new Setter(System.Windows.Controls.Image.SourceProperty, bitmapImage));
            newStyle.Triggers.Add(newTrigger);
            _customResources[resourceKey] = newStyle;
        }

        /// <summary>
        /// Resolves the skin path through AppSkin and loads its resource dictionary, which also
        /// sets _useBrandingResources and _allowBackgroundTransparency. The dictionary is merged
        /// when one is returned. Errors are logged, and no skin dictionary is merged.
        /// </summary>
        void LoadSkin()
        {
            try
            {
                _log.Info("About to load skin ({0})", AppSkin.SkinFilename);

                _skinResources = SkinUtil.LoadSkinAssemblyResources(
                    AppSkin.SkinFilename,
                    out _useBrandingResources,
                    out _allowBackgroundTransparency);
                
                if (_skinResources != null)
                {
                    _log.Info("Loaded skin file {0}", AppSkin.SkinFilename);
                    Resources.MergedDictionaries.Add(_skinResources);
                }
                else if (!String.IsNullOrEmpty(AppSkin.SkinFilename))
                {
                    _log.Info("Failed to load skin {0}", AppSkin.SkinFilename);
                }
                else
                {
                    _log.Info("No skin file configured");
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        #endregion
    }
}
