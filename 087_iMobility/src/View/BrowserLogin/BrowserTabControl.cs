/*
 * WPF tab host for embedded WinForms web browsers. BrowserTabControl adds one BrowserTabItem per
 * page and selects it, passes each browser's Navigated and Navigating events on to its own
 * subscribers, and turns new-window requests into new tabs. Each BrowserTabItem wraps an
 * ExtendedWebBrowser in a WindowsFormsHost. When a document completes, the item may try
 * HTMLDocumentScraper.Replay on the page body and call Record when Replay returns false. It then
 * uses the page title as the tab header and reports the load to the status callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using sydeTix.Logger;
using System.Windows.Forms.Integration;

namespace iMobility.View.BrowserLogin
{
    public class BrowserTabControl
    {
        #region Fields

        readonly IAppLog _log = new AppLog("BL:", true);
        readonly System.Windows.Controls.TabControl _tabControl;
        bool _enableScrollbar = false;
        bool _recordDocument = false;
        IBrowserStatusCallback _callback;
        bool _suppressScriptErrors = false;

        #endregion

        #region Constructor

        /// <summary>
        /// The flags are only stored here and are applied to each tab that AddNewTabItem creates
        /// afterwards.
        /// </summary>
        public BrowserTabControl(System.Windows.Controls.TabControl tabControl, IBrowserStatusCallback callback, bool enableScrollbar, bool recordDocument, bool suppressScriptErrors = false)
        {
            _tabControl = tabControl;
            _enableScrollbar = enableScrollbar;
            _recordDocument = recordDocument;
            _callback = callback;
            _suppressScriptErrors = suppressScriptErrors;
        }

        #endregion

        
        #region Events

        public event WebBrowserNavigatedEventHandler Navigated;
        public event WebBrowserNavigatingEventHandler Navigating;
        /// <summary>
        /// Raised with the request's event args before the tab for a new-window request is created.
        /// </summary>
        public event EventHandler<ExtendedBrowserEventArgs> NewBrowserTabCreated;

        #endregion

        #region Methods

        /// <summary>
        /// The header starts as the URL and is replaced by the page title on load. Handlers are
        /// attached before the browser is returned, so the caller's first Navigate is already
        /// forwarded.
        /// </summary>
        public ExtendedWebBrowser AddNewTabItem(string url)
        {
            BrowserTabItem tab = new BrowserTabItem(_callback, _suppressScriptErrors) { Header = url };
            _tabControl.Items.Add(tab);
            _tabControl.SelectedValue = tab;
            tab.WebBrowser.Navigated += Browser_Navigated;
            tab.WebBrowser.Navigating += Browser_Navigating;
            tab.WebBrowser.StartNewWindow += Browser_StartNewWindow;
            // These settings override the BrowserTabItem defaults, which are scrollbars on and
            // recording on.
            tab.WebBrowser.ScrollBarsEnabled = _enableScrollbar;
            tab.RecordDocument = _recordDocument;
            _log.Info("Created new browser tab to url '{0}'", url);
            return tab.WebBrowser;
        }

        public void Open(System.Uri uri)
        {
            // The overloads differ only in whether target frame, POST data and extra headers go to
            // Navigate.
            ExtendedWebBrowser wb = AddNewTabItem(uri.ToString());
            wb.Navigate(uri);
        }

        public void Open(System.Uri uri, string targetFrameName, byte[] postData, string additionalHeaders)
        {
            ExtendedWebBrowser wb = AddNewTabItem(uri.ToString());
            wb.Navigate(uri, targetFrameName, postData, additionalHeaders);
        }

        #endregion

        #region Event Handlers

        //Callback when a new window is about to be opened by Internet Explorer component.
        private void Browser_StartNewWindow(object sender, ExtendedBrowserEventArgs e)
        {
                // Subscribers hear about the request first. A tab is then created, and its
                // browser's Application object is put in e.AutomationObject for the requesting
                // browser.
                _log.Info("Handling StartNewWindow Event");
                NewBrowserTabCreated(this, e);
                ExtendedWebBrowser wb = AddNewTabItem(e.Uri.ToString());
                e.AutomationObject = wb.Application;
        }

        private void Browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // The originating browser stays the sender, so subscribers can tell which tab
            // navigated.
            if (Navigated != null)
            {
                Navigated(sender, e);
            }
        }

        private void Browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (Navigating != null)
            {
                Navigating(sender, e);
            }
        }

        #endregion
    }


    public class BrowserTabItem : TabItem
    {
        #region Fields

        bool _suppressScriptErrors = false;
        ExtendedWebBrowser _browser;
        IBrowserStatusCallback _callback;
        /// <summary>
        /// Each tab has its own scraper, so recorded state is not shared between tabs.
        /// </summary>
        HTMLDocumentScraper ds = new HTMLDocumentScraper();
        /// <summary>
        /// Defaults to true; AddNewTabItem sets it from the owning BrowserTabControl right after
        /// construction.
        /// </summary>
        bool _recordDocument = true;

        #endregion

        #region Constructor

        public BrowserTabItem(IBrowserStatusCallback callback, bool suppressScriptErrors = false)
        {
            _browser = new ExtendedWebBrowser();
            _browser.Dock = System.Windows.Forms.DockStyle.Fill;
            _browser.ScrollBarsEnabled = true;
            _suppressScriptErrors = suppressScriptErrors;
            _browser.ScriptErrorsSuppressed = _suppressScriptErrors;
            _browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(Browser_DocumentCompleted);
            _callback = callback;
            // The WinForms browser sits in a WindowsFormsHost that becomes the tab's content, so
            // it can live inside the WPF TabControl.
            WindowsFormsHost host = new WindowsFormsHost();
            host.Child = _browser;
            this.AddChild(host);
        }

        #endregion

        #region Event Handlers

        private void Window_Error(object sender, System.Windows.Forms.HtmlElementErrorEventArgs e)
        {
            // A handled script error is not shown to the user by the browser.
            e.Handled = true;
        }

        /// <summary>
        /// WebBrowser raises DocumentCompleted for frames as well as for the top page, so this can
        /// run more than once per navigation.
        /// </summary>
        private void Browser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            if (WebBrowser.Document != null)
            {
                // Replay and Record run only when recording is on and the page has a body; Record
                // runs only when Replay returns false.
                if (WebBrowser.Document.Body != null && _recordDocument && !ds.Replay(WebBrowser.Document.Body, e.Url))
                {
                    ds.Record(WebBrowser.Document.Body, e.Url);
                }
                // When the browser does not suppress script errors itself, Window_Error is
                // attached so errors from the page's window are marked handled.
                if (!_suppressScriptErrors)
                {
                    WebBrowser.Document.Window.Error += new HtmlElementErrorEventHandler(Window_Error);
                }
                if (!String.IsNullOrEmpty(WebBrowser.Document.Title))
                {
                    Header = WebBrowser.Document.Title;
                }
            }

            // The callback runs even when the document is null, so it is told about every
            // completion.
            if (_callback != null)
            {
                _callback.OnWebPageLoaded(sender, e);
            }
        }

        #endregion

        #region Properties

        public ExtendedWebBrowser WebBrowser
        {
            get { return _browser; }
        }

        /// <summary>
        /// Write-only; BrowserTabControl sets it after construction, before any navigation starts.
        /// </summary>
        internal bool RecordDocument
        {
            set { _recordDocument = value; }
        }

        #endregion
    }
}
