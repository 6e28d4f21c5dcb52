/*
 * Builds and shows a browser-login window for a network. The constructor stores the owner, network
 * and URL, then asks the browser assistant plugin on the SDK dispatcher whether saved login
 * details exist. FinishInit on the UI dispatcher creates the view model and window, and with saved
 * details it starts a thread that polls connection status. A Show call made before that point is
 * deferred, and a Show after it starts a background check of the login URL that fills in the
 * status message. The window reference going null marks the window as closed, both for callers and
 * for the polling thread.
 */
using iMobility.Model;
using iMobility.Resources;
using iMobility.Util;
using iMobility.View.BrowserLogin;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.Presentation.Threading;

using System;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace iMobility.ViewModel
{
    /// <summary>
    /// A helper class to work with Browser Login UI.
    /// </summary>
    internal class BrowserLoginVMHelper
    {
        private readonly IAppLog _log = new AppLog("BL: ", true);
        private readonly Window _owner;
        private readonly string _url;
        /// <summary>
        /// Set at the end of FinishInit, and Show uses it to decide between showing now and
        /// deferring.
        /// </summary>
        private bool _isInitialized;
        private bool _loginDetailsAvailable;
        /// <summary>
        /// Records a Show call that arrived before the window existed; Close and CloseOnConnected
        /// clear it.
        /// </summary>
        private bool _shouldShowOnInit;
        private BrowserLoginViewModel _browserLoginVM;
        /// <summary>
        /// Null before FinishInit and after the window closes; the polling thread reads null as a
        /// cancel.
        /// </summary>
        private BrowserWindow _browserWindow;

        public BrowserLoginVMHelper(
            Window owner,
            Network network,
            string url)
        {
            this._log.Info("Initializing VM Helper ...");

            this._owner = owner;
            this.Network = network;

            // A null or empty URL is replaced by a fixed default page.
            if (string.IsNullOrEmpty(url))
            {
                this._log.Info("URL is empty. This may be used launch browser login window");
                this._url = "http://portal.example/hotspotlogin.html";
            }
            else
            {
                this._url = url;
            }

            this._log.Info("URL for browser login: {0}", this._url);

            // Initialization continues on the SDK dispatcher and then on the UI dispatcher.
            App.SdkDispatcher.BeginInvoke(this.BeginInit);
        }

        public event EventHandler Closed;

        public Network Network { get; private set; }

        /// <summary>
        /// Saved details count as available only if the plugin command returns 0 and its result is
        /// "True" compared ignoring case; otherwise the flag stays false.
        /// </summary>
        private void BeginInit()
        {
            string resultString;
            if ((Utils.ExecuteEPCmd(
                    "sydeTix.BrowserAssistantPlugin.IsLoginDetailsAvailable",
                    out resultString) == 0) && // execute successfully and...
                    string.Equals(resultString, bool.TrueString, StringComparison.OrdinalIgnoreCase)) // return true
            {
                this._loginDetailsAvailable = true;
            }

            App.UiDispatcher.BeginInvoke(this.FinishInit);
        }

        private void FinishInit()
        {
            if (this._loginDetailsAvailable)
            {
                // Polling starts before the window is created, but its first check waits 5
                // seconds.
                ManagedThread.CreateThread("PollConnectionStatus", this.PollForConnectionSuccess).Start();
            }

            this._browserLoginVM = new BrowserLoginViewModel();
            this._browserWindow = new BrowserWindow(this.Network, this._url, this._loginDetailsAvailable);
            this._browserLoginVM.AddWindowToClose(this._browserWindow, true);
            this._browserWindow.DataContext = this._browserLoginVM;

            this._browserWindow.Closed += this.OnBrowserWindowClosed;
            UIHelpers.SetWindowOwner(this._browserWindow, this._owner);
            this._isInitialized = true;
            // Honors a Show that was requested during initialization.
            if (this._shouldShowOnInit)
            {
                this.Show();
            }
        }

        private void OnBrowserWindowClosed(object sender, EventArgs e)
        {
            // Clearing the reference stops the polling and makes Show, Close and CloseOnConnected
            // skip the window. The event is forwarded with the window as sender.
            this._browserWindow = null;
            if (this.Closed != null)
            {
                this.Closed(sender, e);
            }
        }

        /// <summary>
        /// Checks every 5 seconds, for up to seven checks (i = 0, 5000, …, 30000), about 35 seconds
        /// in all. It stops early on a connection or when the window closes.
        /// </summary>
        private void PollForConnectionSuccess()
        {
            bool isConnected = false;
            for (int i = 0; !isConnected && i <= 30000; i += 5000)
            {
                // Add a delay before checking connection status
                Thread.Sleep(5000);

                // check if user has cancelled login.
                if (this._browserWindow == null)
                {
                    break;
                }

                var connectionState = Utils.GetBusVariableValue("internetConnStatus", false);
                isConnected = string.Equals(connectionState, "Connected", StringComparison.OrdinalIgnoreCase);
            }

            // If the saved details did not bring the connection up, they are forgotten and the
            // browser window is shown for a manual login.
            if ((this._browserWindow != null) && !isConnected) // this check will give chance for cancel too
            {
                Utils.ExecuteEPCmd("sydeTix.BrowserAssistantPlugin.ForgetLogin");
                this._browserWindow.ShowBrowserWindow();
            }
        }

        /// <summary>
        /// Runs on its own thread and probes the login URL with no proxy set on the request. It
        /// sets the view model's status message from the outcome.
        /// </summary>
        private void CheckBrowserLogin()
        {
            try
            {
                var request = WebRequest.Create(this._url);
                request.Proxy = null;
                
                // A failed proxy change is only logged; the request still goes ahead.
                try
                {
                    Win32Interops.ChangeProxy(this._url);
                }
                catch (Exception x1)
                {
                    this._log.Error(x1);
                }

                // GetResponse throws on failure, so reaching the next line means a response
                // arrived and the status is cleared.
                request.GetResponse();
                this._browserLoginVM.StatusMessageText = string.Empty;
                this._browserLoginVM.StatusMessageTooltip = string.Empty;
            }
            catch (WebException webEx)
            {
                this._log.Error(webEx);
                // A certificate trust failure gets its own message and tooltip. Every other
                // failure shows the generic message with no tooltip.
                if (webEx.Status == WebExceptionStatus.TrustFailure)
                {
                    this._browserLoginVM.StatusMessageText = StringTable.Get(
                        SRID.BL_Msg_CertificateError,
                        "There is a problem with this website's security certificate.");
                    this._browserLoginVM.StatusMessageTooltip = StringTable.Get(
                        SRID.BL_Msg_CertificateTooltip,
                        "The security certificate presented by this website was not issued by a trusted certificate authority.\nSecurity certificate problems may indicate an attempt to fool you or intercept any data you send to the server.");
                }
                else
                {
                    this._browserLoginVM.StatusMessageText = StringTable.Get(
                        SRID.BL_Msg_UnknownError,
                        "Unknown error occured, Please try external browser");
                    this._browserLoginVM.StatusMessageTooltip = string.Empty;
                }
            }
            catch (Exception x)
            {
                this._log.Error(x);
                this._browserLoginVM.StatusMessageText = StringTable.Get(
                    SRID.BL_Msg_UnknownError,
                    "Unknown error occured, Please try external browser");
                this._browserLoginVM.StatusMessageTooltip = string.Empty;
            }
        }

        public void Show()
        {
            if (this._isInitialized)
            {
                // Each call after initialization starts a new check thread.
                ManagedThread.CreateThread("BLTest", this.CheckBrowserLogin).Start();
                if (this._browserWindow != null)
                {
                    this._browserWindow.Show();
                }
            }
            else
            {
                // Deferred until FinishInit, which calls Show again.
                this._shouldShowOnInit = true;
            }
        }

        public void Close()
        {
            // Clearing the deferred flag keeps a pending initialization from showing the window.
            this._shouldShowOnInit = false;

            if (this._browserWindow != null)
            {
                this._browserWindow.Close();
            }
        }

        public void CloseOnConnected()
        {
            this._shouldShowOnInit = false;

            // Closes only if the window reports that it can be closed.
            if (this._browserWindow != null && this._browserWindow.CanCloseWindow)
            {
                this._browserWindow.Close();
            }
        }
    }
}
