using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using iMobility.Util;
using iMobility.ViewModel;
using iMobility.WPFExtensions;
using sydeTix.Logger;

namespace iMobility
{
    /// <summary>
    /// The client's main window: the available networks, the connection status and the prompts
    /// of the main view model. Closing it only hides it; the application ends through
    /// CloseApplication. It notes the last resume from sleep, so engine events stamped before it
    /// count as stale.
    /// </summary>
    public partial class MainWindow : GlassWindow
    {
        const int WM_POWERBROADCAST = 0x0218;
        const int PBT_APMRESUMEAUTOMATIC = 0x0012;
        const int PBT_APMRESUMESUSPEND = 0x0007;

        public static readonly RoutedEvent ShowFullNetworksEvent = EventManager.RegisterRoutedEvent(
            "ShowFullNetworks", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent ShowDialEvent = EventManager.RegisterRoutedEvent(
            "ShowDial", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent ShowDSLEvent = EventManager.RegisterRoutedEvent(
            "ShowDSL", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainWindow));

        static readonly IAppLog _log = new AppLog("MW:", true);

        DateTime? _resumeTime;
        bool _isClosingForReload;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = MainWindowViewModel.Instance;
            MainWindowViewModel.Instance.Init(this);
            SourceInitialized += (sender, e) => HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
            Loaded += (sender, e) =>
            {
                if (MinimizeOnStartup || HideWindowCompletely)
                {
                    Hide();
                }
            };
        }

        /// <summary>
        /// True once the application has started to end; windows then close without animations.
        /// </summary>
        public static bool IsAppExiting { get; private set; }

        public bool MinimizeOnStartup { get; set; }

        public bool HideWindowCompletely { get; set; }

        public bool ShowInSystemTray { get; set; }

        public bool SetShowInTaskbar
        {
            get { return ShowInTaskbar; }
            set { ShowInTaskbar = value; }
        }

        public event RoutedEventHandler ShowFullNetworks
        {
            add { AddHandler(ShowFullNetworksEvent, value); }
            remove { RemoveHandler(ShowFullNetworksEvent, value); }
        }

        public event RoutedEventHandler ShowDial
        {
            add { AddHandler(ShowDialEvent, value); }
            remove { RemoveHandler(ShowDialEvent, value); }
        }

        public event RoutedEventHandler ShowDSL
        {
            add { AddHandler(ShowDSLEvent, value); }
            remove { RemoveHandler(ShowDSLEvent, value); }
        }

        public void ShowWindow()
        {
            if (HideWindowCompletely)
            {
                return;
            }
            Show();
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        /// <summary>
        /// Ends the client: the window closes for good and the application shuts down.
        /// </summary>
        public void CloseApplication()
        {
            _log.Info("Closing application");
            IsAppExiting = true;
            Close();
            App.Current.Shutdown();
        }

        /// <summary>
        /// Before the updater replaces the client: remembers how to come back (the same flags,
        /// hidden if the window is) and ends the application. False: nothing refused it.
        /// </summary>
        public bool ShutdownForUpdate()
        {
            var settings = UISettings.Instance;
            settings.ShutdownForUpdate = true;
            settings.RestartFlags = string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(o => o.Contains(" ") ? "\"" + o + "\"" : o));
            settings.MinimizeOnceOnStartup = !IsVisible;
            CloseApplication();
            return false;
        }

        /// <summary>
        /// Closes this window for a new one (skin or branding change); the application stays.
        /// </summary>
        public void CloseForReload()
        {
            _isClosingForReload = true;
            Close();
        }

        /// <summary>
        /// Dialogs use the main window as their owner, so it must have been loaded on the UI
        /// thread.
        /// </summary>
        public void VerifyLoaded()
        {
            Dispatcher.VerifyAccess();
            Logic.Assert(IsLoaded, "MainWindow is not loaded");
        }

        public bool HasResumeOccurred()
        {
            return _resumeTime.HasValue;
        }

        /// <summary>
        /// An engine event from before the last resume from sleep.
        /// </summary>
        public bool IsStaleTimeStamp(DateTime timeStamp)
        {
            return _resumeTime.HasValue && timeStamp.ToUniversalTime() < _resumeTime.Value;
        }

        public void RaiseShowFullNetworksEvent()
        {
            MainWindowViewModel.Instance.ShowDial = false;
            RaiseEvent(new RoutedEventArgs(ShowFullNetworksEvent));
        }

        public void RaiseShowDialEvent()
        {
            MainWindowViewModel.Instance.ShowDial = true;
            RaiseEvent(new RoutedEventArgs(ShowDialEvent));
        }

        public void RaiseShowDSLEvent()
        {
            RaiseEvent(new RoutedEventArgs(ShowDSLEvent));
        }

        /// <summary>
        /// Applies the window's template again, so the branding items it shows are read anew.
        /// </summary>
        public void ReSetBrandingTemplateItems()
        {
            var template = Template;
            Template = null;
            Template = template;
        }

        public void Help_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindowViewModel.Instance.ShowHelpTopics(e.Parameter);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing by the user only hides the window; the client keeps running in the tray.
            if (!IsAppExiting && !_isClosingForReload)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnClosing(e);
        }

        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_POWERBROADCAST && (wParam.ToInt32() == PBT_APMRESUMEAUTOMATIC || wParam.ToInt32() == PBT_APMRESUMESUSPEND))
            {
                _resumeTime = DateTime.UtcNow;
                _log.Info("Resume from sleep at {0}", _resumeTime);
            }
            return IntPtr.Zero;
        }
    }
}
