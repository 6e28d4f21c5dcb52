/*
 * Hosts the browser login window. It restores the saved size and state, and it can open hidden
 * when login details are available. When loaded, it stores a session cookie and creates a
 * FrameBrowser overlay that navigates to the selected URL. Size changes, and state changes other
 * than minimize, are written back to UISettings until closing begins. A hidden window becomes
 * visible later through ShowBrowserWindow, which may be called from any thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

using iMobility.Util;
using iMobility.Model;

using sydeTix;
using sydeTix.Logger;
using sydeTix.Presentation.Controls;
using sydeTix.Presentation.Utils;

namespace iMobility.View.BrowserLogin
{
    public partial class BrowserWindow : IBrowserStatusCallback
    {
        private const double MinInitialWindowHeight = 320;
        private const double MinInitialWindowWidth = 480;

        private readonly AppLog _log = new AppLog("BL: ", true);

        private readonly Network       _selectedNetwork;
        private readonly String        _selectedUrl;
        private readonly Boolean       _loginDetailsAvailable;
        private readonly Image         _brandLogoImage;
        private readonly BrandingImageFileHelper _brandLogoInfo;

        private FrameBrowser           _frameBrowserWindow;

        public BrowserWindow(Network network, String url, Boolean loginDetailsAvailable)
        {
            UIHelpers.SetDefaultWindowTitle(this);

            _log.Info("Initializing Visual Components...");
            InitializeComponent();
            Icon = App.Current.MainWindow.Icon;

            _brandLogoImage = PART_BrandLogo;

            // The rebrand logo replaces the XAML source only if its file exists, and the branding
            // helper is built with whichever source is then current.
            if (UIConfig.Instance.HasRebrand && File.Exists(UIConfig.Instance.ReBrand.LogoImage))
            {
                _brandLogoImage.Source = (ImageSource) ImageUtils.CreateIcon(UIConfig.Instance.ReBrand.LogoImage);
            }
            _brandLogoInfo = new BrandingImageFileHelper(App.AssemblyDir, "MainLogo", _brandLogoImage.Source, SetBrandLogo);

            _selectedNetwork = network;
            _selectedUrl = url;
            _loginDetailsAvailable = loginDetailsAvailable;

            // Hidden mode makes the window fully transparent, not activated and absent from the
            // taskbar. ShowInTaskbar later serves as the still-hidden flag in Loaded and
            // ShowInTaskbar.
            if (_loginDetailsAvailable)
            {
                _log.Info("Login Details available. Launching Window in hidden mode");
                Opacity = 0;
                ShowActivated = false;
                ShowInTaskbar = false;
            }

            // Saved sizes are raised to the minimums here and clamped to the screen working area
            // in Loaded. For example, a saved height of 200 becomes 320, then 300 on a screen
            // whose working area is 300 high.
            Height = Math.Max(UISettings.Instance.BrowserWindowHeight, MinInitialWindowHeight);
            Width = Math.Max(UISettings.Instance.BrowserWindowWidth, MinInitialWindowWidth);

            var state = UISettings.Instance.BrowserWindowState;
            // A saved minimized state opens as Normal, and StateChanged never saves Minimized.
            WindowState = (state == WindowState.Minimized) ? WindowState.Normal : state;

            Topmost = App.HideWindowCompletely;
            UIHelpers.SetForegroundWindow(this);

            Closing += BrowserWindow_Closing;

            Loaded += BrowserWindow_Loaded;
            SizeChanged += BrowserWindow_SizeChanged;
            StateChanged += BrowserWindow_StateChanged;
            _log.Info("Window Initialized");
        }

        #region Must Implement Members

        public Boolean CanCloseWindow { get; set; }

        /// <summary>
        /// There is no field behind this property: it is true only while spinWait is Visible.
        /// FrameBrowser sets it while the target page loads and reads it to decide whether to show
        /// itself.
        /// </summary>
        public Boolean IsOperationInProgress
        {
            get => spinWait.Visibility == Visibility.Visible;
            set => spinWait.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        public void OnWebPageLoaded(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
        }

        public void ShowBrowserWindow()
        {
            // When called off the UI thread, it re-posts itself to the UI dispatcher and returns;
            // the posted call does the work.
            if (!App.UiDispatcher.CheckAccess())
            {
                App.UiDispatcher.BeginInvoke(((Action)ShowBrowserWindow));
                return;
            }

            // Only a window that started hidden and has not yet been shown is shown here. Setting
            // ShowInTaskbar first makes repeated calls no-ops.
            if (_loginDetailsAvailable && !ShowInTaskbar)
            {
                _log.Info("Browser login window is now visible");
                ShowInTaskbar = true;
                Show();
                UIHelpers.SetForegroundWindow(this);
            }
        }

        private void BrowserWindow_SizeChanged(Object sender, SizeChangedEventArgs e)
        {
            UISettings.Instance.BrowserWindowHeight = Math.Max(e.NewSize.Height, MinInitialWindowHeight);
            UISettings.Instance.BrowserWindowWidth = Math.Max(e.NewSize.Width, MinInitialWindowWidth);
        }

        private void BrowserWindow_StateChanged(Object sender, EventArgs e)
        {
            var state = WindowState;
            if (state != WindowState.Minimized)
            {
                UISettings.Instance.BrowserWindowState = state;
            }
        }

        private void BrowserWindow_Closing(Object sender, CancelEventArgs e)
        {
            // Handlers are detached first, so size and state changes made while closing are not
            // saved.
            SizeChanged -= BrowserWindow_SizeChanged;
            StateChanged -= BrowserWindow_StateChanged;

            UnloadBrushes();
        }

        private void BrowserWindow_Loaded(Object sender, RoutedEventArgs e)
        {
            var workingArea = UIHelpers.GetScreenWorkingArea(this);
            Height = Math.Min(Height, workingArea.Height);
            Width = Math.Min(Width, workingArea.Width);

            _log.Info("Initializing Frame Browser");
            // In hidden mode the window is hidden now that it has loaded, and its opacity is
            // restored so a later Show displays it normally.
            if (!ShowInTaskbar)
            {
                Hide();
                Opacity = 1;
            }

            try
            {
                _log.Info("Bypassing proxy settings if any in the Internet Explorer...");
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            // The session id from the URL is set as a cookie for its server, and the URL's cache
            // entry is removed, before the overlay is created and navigates.
            String cookieVal, serverPath;
            if (GetCookie(_selectedUrl, out cookieVal, out serverPath))
            {
                Win32.InternetSetCookie(serverPath, JSESSIONID, cookieVal);
            }

            Win32.DeleteUrlCacheEntry(_selectedUrl);

            // The overlay covers borderBrowser and reports status back to this window. It attaches
            // only once this window is visible, so in hidden mode it waits for ShowBrowserWindow.
            _frameBrowserWindow = new FrameBrowser(this, borderBrowser, true, suppressScriptErrors: IsScriptErrorsSuppressed);
            _frameBrowserWindow.Navigate(new Uri(_selectedUrl));
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(Win32.WindowProc);

            // This is subscribed only after the overlay exists, so the handler never sees a null
            // field.
            IsVisibleChanged += BrowserWindow_IsVisibleChanged;
            _log.Info("Frame Browser Initialized");
        }

        private const String JSESSIONID = "JSESSIONID";
        private static bool GetCookie(String url, out String cookieVal, out String serverPath)
        {
            var isSuccess = false;
            cookieVal = null;
            serverPath = null;

            var serverPathStart = url.IndexOf(@"//");
            if (serverPathStart >= 0)
            {
                var serverPathEnd = url.IndexOf(@"/", serverPathStart + 2);
                if (serverPathEnd >= 0)
                {
                    if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        serverPathStart = 0;
                    }

                    serverPath = url.Substring(serverPathStart, serverPathEnd - serverPathStart);

                    var index = url.IndexOf(JSESSIONID, StringComparison.OrdinalIgnoreCase);
                    if (index >= 0)
                    {
                        // The single character after the name, normally '=', is skipped whatever
                        // it is. The value ends at the first &, ?, # or ;, or at the end of the
                        // URL.
                        var valueStart = index + JSESSIONID.Length + 1;
                        if (valueStart < url.Length)
                        {
                            var valueEnd = url.IndexOfAny(new[] { '&', '?', '#', ';' }, valueStart);
                            cookieVal = valueEnd >= 0 ? url.Substring(valueStart, valueEnd - valueStart) : url.Substring(valueStart);
                        }
                        isSuccess = !String.IsNullOrEmpty(cookieVal);
                    }
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// This also serves as the branding helper's callback. Requerying lets command states
        /// re-evaluate after the logo changes.
        /// </summary>
        private void SetBrandLogo(ImageSource imageSource)
        {
            _brandLogoImage.Source = imageSource;
            CommandManager.InvalidateRequerySuggested();
        }

        private void UnloadBrushes()
        {
            if (_brandLogoInfo.ImageSet)
            {
                SetBrandLogo(null);
            }
        }

        /// <summary>
        /// The overlay is a separate window, so it is collapsed and restored along with this one.
        /// </summary>
        private void BrowserWindow_IsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            _frameBrowserWindow.Visibility = IsVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void LaunchExternalBrowser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window closes only if the shell start succeeds, since an exception skips
                // Close.
                System.Diagnostics.Process.Start(_selectedUrl);
                Close();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private Boolean IsScriptErrorsSuppressed
        {
            get
            {
                var isScriptErrorsSuppressed = UISettings.Instance.ScriptErrorsSuppressed;
                var isRenreLixScriptErrorsSuppressed = UISettings.Instance.GoGoScriptErrorsSuppressed;

                _log.Info($"IsScriptErrorsSuppressed: {isScriptErrorsSuppressed}, IsRenreLixScriptErrorsSuppressed: {isRenreLixScriptErrorsSuppressed}");

                // The GoGo setting applies when the network's AuthMethod begins with GC; a null
                // network uses the general setting.
                return (_selectedNetwork != null && _selectedNetwork.AuthMethod.StartsWith("GC")) ? isRenreLixScriptErrorsSuppressed : isScriptErrorsSuppressed;
            }
        }
    }
}
