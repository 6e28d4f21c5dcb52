/*
 * A separate window that lies over a placement element of its owner window and hosts a
 * BrowserTabControl. Moving the owner or resizing the element hides the overlay and restarts a
 * half-second timer. The timer's tick copies the element's position and size, then shows the
 * overlay unless an operation is in progress. When the browser starts navigating to the exact
 * target URL, the overlay hides and the owner's spinner shows. The first Navigated event then
 * clears the spinner, repositions the overlay and lets the owner close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;

using iMobility.Util;

using sydeTix;
using sydeTix.Logger;

namespace iMobility.View.BrowserLogin
{
    public partial class FrameBrowser
    {
        private readonly IBrowserStatusCallback _ownerWindow;
        private readonly FrameworkElement       _placementTarget;
        /// <summary>
        /// Each change restarts this timer, so the overlay repositions only 0.5 s after the last
        /// move or resize.
        /// </summary>
        private readonly DispatcherTimer        _delaySizeLocationTimer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(0.5)};
        private readonly BrowserTabControl      _webBrowserTabControl;
        private readonly IAppLog                _log = new AppLog("BL:", true);

        /// <summary>
        /// This is set once a new tab appears and is never cleared; after that, no navigation
        /// counts as the target.
        /// </summary>
        private Boolean _isNewTabCreated;
        private Boolean _enableScrollbar;
        private Uri     _targetUrl;

        public FrameBrowser(IBrowserStatusCallback ownerWindow, FrameworkElement placementTarget, Boolean enableScrollbar, Boolean recordDocument = true, Boolean suppressScriptErrors = false)
        {
            _enableScrollbar = enableScrollbar;

            UIHelpers.SetDefaultWindowTitle(this);

            _ownerWindow = ownerWindow;
            _placementTarget = placementTarget;

            _delaySizeLocationTimer.Tick += UpdateSizeAndLocation;

            InitializeComponent();

            var ownerWindowObj = Window.GetWindow(placementTarget);
            ownerWindowObj.LocationChanged += OnSizeLocationChanged;
            _placementTarget.SizeChanged += OnSizeLocationChanged;

            Loaded += FrameBrowser_Loaded;

            // An already visible owner is attached at once through a synthetic false-to-true
            // change; otherwise the overlay waits for the owner to become visible.
            if (ownerWindowObj.IsVisible)
            {
                OnOwnerVisible(ownerWindowObj, new DependencyPropertyChangedEventArgs(IsVisibleProperty, false, true));
            }
            else
            {
                ownerWindowObj.IsVisibleChanged += OnOwnerVisible;
            }

            _webBrowserTabControl = new BrowserTabControl(BrowserTabControl, _ownerWindow, _enableScrollbar, recordDocument, suppressScriptErrors);
        }

        public void Navigate(Uri url)
        {
            try
            {
                Init(url);
                _webBrowserTabControl.Open(url);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        public void Navigate(Uri url, String targetFrameName, Byte[] postData, String additionalHeaders)
        {
            try
            {
                Init(url);
                _webBrowserTabControl.Open(url, targetFrameName, postData, additionalHeaders);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private void Init(Uri url)
        {
            _log.Info("Navigating to url: {0}", url);

            _targetUrl = url;

            // Removing before adding keeps a single subscription however often Navigate is called.
            _webBrowserTabControl.Navigating -= FrameWebBrowser_Navigating;
            _webBrowserTabControl.Navigating += FrameWebBrowser_Navigating;

            _webBrowserTabControl.NewBrowserTabCreated -= FrameWebBrowser_NewWindow;
            _webBrowserTabControl.NewBrowserTabCreated += FrameWebBrowser_NewWindow;
        }

        private void FrameBrowser_Loaded(Object sender, EventArgs e)
        {
            if (Owner != null && Owner.IsVisible)
            {
                UpdateSizeAndLocation();
            }
        }

        /// <summary>
        /// Once Owner is set, later calls do nothing; the first call also unsubscribes itself.
        /// </summary>
        private void OnOwnerVisible(Object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Owner == null)
            {
                var placementTargetWindow = (Window)sender;
                placementTargetWindow.IsVisibleChanged -= OnOwnerVisible;
                Owner = placementTargetWindow;
                Show();
            }
        }

        private void FrameWebBrowser_NewWindow(Object sender, ExtendedBrowserEventArgs e)
        {
            _webBrowserTabControl.NewBrowserTabCreated -= FrameWebBrowser_NewWindow;
            _isNewTabCreated = true;
        }

        /// <summary>
        /// This handler detaches itself, so only the first completed navigation after a target
        /// Navigating ends the in-progress state.
        /// </summary>
        private void FrameWebBrowser_Navigated(Object sender, WebBrowserNavigatedEventArgs e)
        {
            _log.Info("Navigated to: {0}", e.Url);

            _webBrowserTabControl.Navigated -= FrameWebBrowser_Navigated;
            _ownerWindow.IsOperationInProgress = false;
            UpdateSizeAndLocation();
            _ownerWindow.CanCloseWindow = true;
        }

        private void FrameWebBrowser_Navigating(Object sender, WebBrowserNavigatingEventArgs e)
        {
            _log.Info("Navigating to: {0}", e.Url);

            if (IsTargetUrl(e.Url))
            {
                _delaySizeLocationTimer.Stop();
                Visibility = Visibility.Collapsed;
                _ownerWindow.IsOperationInProgress = true;

                _webBrowserTabControl.Navigated -= FrameWebBrowser_Navigated;
                _webBrowserTabControl.Navigated += FrameWebBrowser_Navigated;
            }
        }

        /// <summary>
        /// Uri.Equals ignores the fragment, so it is compared separately: a target ending #a does
        /// not match the same URL ending #b.
        /// </summary>
        private Boolean IsTargetUrl(Uri url)
        {
            return !_isNewTabCreated && url.Equals(_targetUrl) && url.Fragment == _targetUrl.Fragment;
        }

        private void OnSizeLocationChanged(Object sender, Object e)
        {
            _delaySizeLocationTimer.Stop();
            Visibility = Visibility.Collapsed;

            _delaySizeLocationTimer.Start();
        }

        /// <summary>
        /// Default parameters let this method act both as the Tick handler and as a direct call.
        /// Stopping the timer also cancels a pending tick.
        /// </summary>
        private void UpdateSizeAndLocation(Object sender = null, EventArgs e = null)
        {
            _delaySizeLocationTimer.Stop();

            var ownerWindow = Owner;
            if (ownerWindow != null)
            {
                // With the owner at Left 100, Top 50 and the element at offset (10, 40), the
                // overlay lands at Left 110, Top 90.
                var location = _placementTarget.TranslatePoint(new Point(), ownerWindow);

                Top = ownerWindow.Top + location.Y;
                Left = ownerWindow.Left + location.X;
                Width = _placementTarget.ActualWidth;
                Height = _placementTarget.ActualHeight;
            }

            Visibility = _ownerWindow.IsOperationInProgress ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
