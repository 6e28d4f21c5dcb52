/*
 * Drives a Windows Forms WebBrowser that lives on its own dispatcher thread, so callers on other
 * threads can load a page, read its URL or markup, and run script in it. One ManualResetEvent,
 * kept as the only element of _navigationCompletedEvents, works as a shared gate. Each call waits
 * for it to be set, resets it, and queues its work on the dispatcher. That work, or the
 * DocumentCompleted handler for a navigation, sets it again, and the caller then waits once more
 * for the result. The constructor runs Initialize, which creates the control, and only a completed
 * top-level document sets _navigated, which PerformAction requires. After a script runs, the gate
 * and _navigated are cleared, so the next call blocks until a new document completes or its
 * timeout expires.
 */
using sydeTix.Logger;
using sydeTix.Presentation.Threading;
using sydeTix.Presentation;
using sydeTix.galroLor;
using System.Runtime.CompilerServices;
using System.IO;
using System;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Reflection;




namespace sydeTix.FHIS
{
    public class FHWebView : IFHWebView
    {
        /// <summary>
        /// 120000 ms; bounds the wait in Initialize and both waits inside Navigate.
        /// </summary>
        private const int _navigationWaitTime = 2 * 60 * 1000;//2minutes
        /// <summary>
        /// 75000 ms; bounds the waits in GetPageURL, GetPageContent and PerformAction.
        /// </summary>
        private const int _executionTime = 75 * 1000;//75 seconds
        private const string JqueryFile = "jquery-1.11.2.min.js";
        private IAppLog _log;
        private WebBrowser _webControl;
        private bool _initialized;
        private DispatcherEx _webViewDispatcher;
        private ManualResetEvent _navigationEvent;
        /// <summary>
        /// _navigationEvent is also element 0 of this array; WaitAny over a one-element array
        /// behaves like WaitOne on that event.
        /// </summary>
        private ManualResetEvent[] _navigationCompletedEvents;
        /// <summary>
        /// True only after a top-level document completed its jQuery setup, until the next
        /// PerformAction or the next document load.
        /// </summary>
        private bool _navigated;
        private static readonly object _lock = new object();
        public FHWebView()
        {
            _initialized = false;
            _navigated = false;
            _navigationEvent = null;
            _navigationCompletedEvents = null;
            _log = new AppLog("`FH: ", true);
            // The control is created and used only on this dispatcher's thread, so every access
            // below is queued through BeginInvoke.
            _webViewDispatcher = DispatcherEx.Create("FHWebView", false);
            Initialize();
        }
        public void Initialize()
        {
            try
            {
                // On a repeat call the existing event is reused and reset, so code already holding
                // the array keeps waiting on the same handle; on the first call a new event is
                // created unset.
                if ((_navigationEvent != null) && (_navigationCompletedEvents != null) && _navigationCompletedEvents.Count() > 0 && _navigationCompletedEvents[0] != null)
                {
                    _navigationCompletedEvents[0].Reset();
                }
                else
                {
                    _navigationEvent = new ManualResetEvent(false);
                    _navigationCompletedEvents = new ManualResetEvent[] { _navigationEvent };
                }
                _webViewDispatcher.BeginInvoke(new System.Action(InitializeInternal));
                // InitializeInternal sets the event; if that does not happen within two minutes,
                // _initialized stays false and Navigate refuses to run.
                if (WaitHandle.WaitAny(_navigationCompletedEvents, _navigationWaitTime) == WaitHandle.WaitTimeout)
                {
                    _log.Error("FHWebView could not be initialized. FH auth method may not work");
                    _initialized = false;
                }
            }
            catch (System.Exception e)
            {
                _log.Error(e);
            }
        }
        public bool Navigate(string url)
        {
            bool success = false;
            bool navigateFailed = false;
            if (!_initialized)
            {
                _log.Error("Could not navigate to: {0} as WebBrowser not inititialized.", url);
                return success;
            }
            // First wait: the gate must be set, meaning no earlier navigation, read or script left
            // it cleared.
            if (WaitHandle.WaitAny(_navigationCompletedEvents, _navigationWaitTime) != WaitHandle.WaitTimeout)
            {
                _navigationCompletedEvents[0].Reset();
                _webViewDispatcher.BeginInvoke(new System.Action(() =>
                {
                    // The event is set again by WebBrowserDocumentCompleted, or below when Navigate
                    // throws, which navigateFailed then reports as a failure.
                    try
                    {
                        _webControl.Navigate(new System.Uri(url), null, null, "User-Agent:" + this.UserAgent);
                    }
                    catch (Exception e)
                    {
                        _log.Error(e);
                        navigateFailed = true;
                        _navigationCompletedEvents[0].Set();
                    }
                }));
            }
            else
            {
                _log.Error("Could not navigate to: {0} as WebBrowser initialization wait timed out.", url);
                return success;
            }
            // Second wait: success needs the gate set again within two minutes and no exception
            // from the queued Navigate call.
            if (WaitHandle.WaitAny(_navigationCompletedEvents, _navigationWaitTime) != WaitHandle.WaitTimeout && !navigateFailed)
            {
                _log.Info("Navigated to: {0}", url);
                success = true;
            }
            return success;
        }

        public void Refresh()
        {
            if (_webControl != null)
            {
                _webControl.Refresh();
            }
        }

        public string GetPageURL()
        {
            string url = "";
            try
            {
                if (_webControl == null)
                {
                    _log.Error("Webbrowser control is not loaded-> invalid call");
                    return url;
                }
                // Same two-step wait as Navigate with the 75-second limit; the queued lambda sets
                // the gate even when reading the URL throws, so that failure returns an empty
                // string rather than a timeout.
                if (WaitHandle.WaitAny(_navigationCompletedEvents, _executionTime) != WaitHandle.WaitTimeout)
                {
                    _navigationCompletedEvents[0].Reset();
                    _webViewDispatcher.BeginInvoke(new System.Action(() =>
                    {
                        try
                        {
                            url = _webControl.Document.Url.AbsoluteUri;
                        }
                        catch (Exception e)
                        {
                            _log.Error(e);
                        }
                        _navigationCompletedEvents[0].Set();
                    }));
                }
                else
                {
                    _log.Error("Could not retrieve page URL as method timed out.");
                    return url;
                }
                if (WaitHandle.WaitAny(_navigationCompletedEvents, _executionTime) != WaitHandle.WaitTimeout)
                {
                    _log.Info("The page url is: " + url);
                    return url;
                }
                else
                {
                    _log.Error("The page url could not be retrieved as method timed out");
                    return url;
                }
            }
            catch (System.Exception e)
            {
                _log.Error(e);
            }
            return url;
        }
        public string GetPageContent()
        {
            string page = "";
            if (_webControl == null)
            {
                _log.Error("Webbrowser control is not loaded->invalid call");
                return page;
            }
            if (WaitHandle.WaitAny(_navigationCompletedEvents, _executionTime) != WaitHandle.WaitTimeout)
            {
                _navigationCompletedEvents[0].Reset();
                _webViewDispatcher.BeginInvoke(new System.Action(() =>
                {
                    // Any exception is swallowed, leaving page empty, but the gate is still set
                    // afterwards.
                    try
                    {
                        page = _webControl.DocumentText;
                    }
                    catch { }
                    _navigationCompletedEvents[0].Set();
                }));
            }
            else
            {
                _log.Info("The body of page could not be retrieved as method timed out");
                return page;
            }
            if (WaitHandle.WaitAny(_navigationCompletedEvents, _executionTime) != WaitHandle.WaitTimeout)
            {
                _log.Verbose("The body of page is: " + page);
                return page;
            }
            else
            {
                _log.Info("The body of page could not be retrieved as method timed out");
                return page;
            }
        }
        public PerformActionResult PerformAction(string action)
        {
            // A private event, so the caller's wait does not depend on the shared gate, which this
            // action leaves cleared.
            ManualResetEvent synchronizer = new ManualResetEvent(false);
            try
            {
                // After one script runs, _navigated is false, so a second PerformAction fails
                // until another document completes.
                if (_webControl == null || !_navigated)
                {
                    _log.Error("failed: invalid call");
                    return PerformActionResult.FAILED;
                }
                _log.Verbose("Executing script {0}", action);
                _webViewDispatcher.BeginInvoke(new System.Action(() =>
                {
                    // If eval throws, synchronizer is never set and the caller returns
                    // TIMED_OUT_FAILED after 75 seconds.
                    _webControl.Document.InvokeScript("eval", new string[] { action });
                    try
                    {
                        // The caller may already have timed out and closed synchronizer in
                        // finally, hence the ObjectDisposedException catch.
                        synchronizer.Set();
                    }
                    catch (ObjectDisposedException) { }
                    //Reset, as passing control to DSe. if required may invoke method exclusively.
                    _navigationCompletedEvents[0].Reset();
                    _navigated = false;
                }));
                // Success means only that eval returned in time, not that the script changed the
                // page.
                if (synchronizer.WaitOne(_executionTime))
                {
                    return PerformActionResult.SUCCEEDED;
                }
                else
                {
                    _log.Error("Script {0} could not be executed in {1} milsec", action, _executionTime);
                    return PerformActionResult.TIMED_OUT_FAILED;
                }
            }
            catch (Exception e)
            {
                _log.Error("Exception {0}", e.Message);
            }
            finally
            {
                synchronizer.Close();
            }
            // Reached only when an exception is caught above.
            return PerformActionResult.EXCEPTION_FAILED;

        }
        public String UserAgent { get; set; }

        public bool IsNavigated
        {
            get { return _navigated; }
        }
        public bool IsInitialized { get { return _initialized; } }

        /// <summary>
        /// Runs on the dispatcher thread for every completed document, frames included; only a
        /// fully loaded top-level document that is not a meta refresh sets the gate.
        /// </summary>
        private void WebBrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                String url = e.Url.ToString();
                WebBrowser browser = sender as WebBrowser;
                // Cleared first so IsNavigated stays false for any document that returns early or
                // fails below.
                _navigated = false;
                if (e.Url != null)
                {
                    url = e.Url.AbsoluteUri;
                }
                // Only logged; such documents still go through the checks below.
                if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                {
                    _log.Verbose("Document navigation triggered by AJAX");
                }
                // When the completed path differs from the browser's own, as for a frame, the
                // handler returns without setting the gate and the caller keeps waiting for the
                // main page.
                if (e.Url.AbsolutePath != browser.Url.AbsolutePath)
                {
                    _log.Verbose("Document navigation triggered by IFRAME");
                    return;
                }
                if (browser.ReadyState != WebBrowserReadyState.Complete)
                {
                    _log.Info("webview loading is not Complete");
                    return;
                }
                if (e.Url.AbsolutePath != browser.Url.AbsolutePath)
                {
                    _log.Info("Page is loaded partially");
                    return;
                }
                try
                {
                    // A refresh page loads another document, so the gate stays cleared and the
                    // wait continues until that page completes.
                    if (IsMetaRefreshRedirect(browser.DocumentText.ToString()))
                    {
                        return;
                    }
                    // Hooked on each completed document so its script errors are marked handled.
                    browser.Document.Window.Error += Window_Error;
                    // A null result is taken to mean the page has no jQuery, which triggers
                    // inlining the local copy.
                    bool ret = (browser.Document.InvokeScript("jQuery") != null);
                    if (!ret)
                    {
                      HtmlElementCollection elements = browser.Document.GetElementsByTagName("head");
                      if (elements != null)
                      {
                        HtmlElement scriptEl = browser.Document.CreateElement("script");
                        scriptEl.SetAttribute("type", "text/javascript");
                        // If no file exists at the returned path, ReadAllText throws and the catch
                        // below leaves _navigated false.
                        string content = File.ReadAllText(GetJQueryPath());
                        scriptEl.SetAttribute("text", content);
                        elements[0].AppendChild(scriptEl);
                      }
                    }
                    else
                    {
                        _log.Info("Web page contains jquery library.");
                    }
                    _navigated = true;
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
                // Also reached after a failed injection, so Navigate can return true while
                // PerformAction still refuses.
                _navigationCompletedEvents[0].Set(); // navigated
                _log.Info("Navigated document is: {0} ", url);
            }
            catch (System.Exception ex)
            {
                _log.Error(ex);
            }
        }
        /// <summary>
        /// Matches a meta tag whose http-equiv attribute is refresh.
        /// </summary>
        bool IsMetaRefreshRedirect(string body)
        {
            bool refreshing = false;
            // Matches, for example, <meta http-equiv="refresh" content="5"> and <META
            // HTTP-EQUIV=Refresh>, quoted or not, with spaces allowed around the equals sign.
            if (Regex.IsMatch(body, @"<meta[^>]*http-equiv\s*=\s*[""']?\s*refresh", RegexOptions.IgnoreCase))
            {
                _log.Info("found meta refresh url");
                refreshing = true;
            }
            return refreshing;
        }
        /// <summary>
        /// This method runs on the web view dispatcher thread.
        /// </summary>
        private void InitializeInternal()
        {

            // A new control is created on each call; its DocumentCompleted handler drives all
            // later navigation signalling.
            _webControl = new WebBrowser();
            // if document loaded event
            _webControl.DocumentCompleted += WebBrowserDocumentCompleted;
            _webControl.ScriptErrorsSuppressed = true;
            _initialized = true;
            // Releases the wait in Initialize.
            _navigationCompletedEvents[0].Set();
            _log.Info("WebView initialized.");
        }

        private void Window_Error(object sender, HtmlElementErrorEventArgs e)
        {
            // Ignore the error and suppress the error dialog box. 
            e.Handled = true;
        }

        /// <summary>
        /// Tries the active profile's Custom folder, then the profile folder, then this assembly's
        /// folder. If none holds the file, it still returns the last path tried, so the caller's
        /// read fails.
        /// </summary>
        private string GetJQueryPath()
        {
            string jqueryPath = "";

            string configPath = ActivePath.GetActiveProfilePath();
            string customConfigPath = Path.Combine(configPath, "Custom");
            jqueryPath = Path.Combine(customConfigPath, JqueryFile);
            if (!File.Exists(jqueryPath))
            {
                jqueryPath = Path.Combine(ActivePath.GetActiveProfilePath(), JqueryFile);
                if (!File.Exists(jqueryPath))
                {
                    string assemblyPath = null;
                    //Get the path of the executing assembly.
                    assemblyPath = Assembly.GetExecutingAssembly().Location;
                    // An empty Location leaves the profile-folder path as the result.
                    if (!string.IsNullOrEmpty(assemblyPath))
                    {
                        //Use the directory that contains the assembly.
                        assemblyPath = Path.GetDirectoryName(assemblyPath);
                        jqueryPath = Path.Combine(assemblyPath, JqueryFile);
                    }
                }
            }

            _log.Verbose("jquery file path is: {0}", jqueryPath);
            if (!File.Exists(jqueryPath))
            {
                _log.Error("jquery libary does not exists at: {0}, FH may not work.", jqueryPath);
            }
            return jqueryPath;
        }

    }
}
