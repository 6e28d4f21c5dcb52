using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace iMobility.View.BrowserLogin
{
    /// <summary>
    /// The browser control with the browser's automation object (Application) and the new
    /// window request (StartNewWindow, from the browser's NewWindow3 event), so a page that opens
    /// a window gets a new tab instead.
    /// </summary>
    public class ExtendedWebBrowser : WebBrowser
    {
        AxHost.ConnectionPointCookie _cookie;

        public event EventHandler<ExtendedBrowserEventArgs> StartNewWindow;

        /// <summary>
        /// The automation object a new window request hands back to the browser.
        /// </summary>
        public object Application
        {
            get { return ActiveXInstance; }
        }

        protected override void CreateSink()
        {
            base.CreateSink();
            _cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new WebBrowserEventSink(this), typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            if (_cookie != null)
            {
                _cookie.Disconnect();
                _cookie = null;
            }
            base.DetachSink();
        }

        void OnStartNewWindow(ref object ppDisp, ref bool cancel, uint flags, string url)
        {
            var handler = StartNewWindow;
            if (handler != null)
            {
                var args = new ExtendedBrowserEventArgs(ppDisp, new Uri(url), null, flags);
                handler(this, args);
                ppDisp = args.AutomationObject;
                cancel = args.Cancel;
            }
        }

        [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        interface DWebBrowserEvents2
        {
            [DispId(273)]
            void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool cancel,
                uint dwFlags, [MarshalAs(UnmanagedType.BStr)] string bstrUrlContext, [MarshalAs(UnmanagedType.BStr)] string bstrUrl);
        }

        [ClassInterface(ClassInterfaceType.None)]
        class WebBrowserEventSink : DWebBrowserEvents2
        {
            readonly ExtendedWebBrowser _browser;

            public WebBrowserEventSink(ExtendedWebBrowser browser)
            {
                _browser = browser;
            }

            public void NewWindow3(ref object ppDisp, ref bool cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
            {
                _browser.OnStartNewWindow(ref ppDisp, ref cancel, dwFlags, bstrUrl);
            }
        }
    }
}
