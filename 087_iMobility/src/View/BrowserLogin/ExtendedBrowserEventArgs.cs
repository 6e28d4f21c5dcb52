/*
 * Cancelable event data for a browser navigation or new tab. It carries the target URI, frame
 * name, numeric navigation context and a settable automation object; FrameBrowser receives it from
 * NewBrowserTabCreated.
 */
using System;
using System.ComponentModel;

namespace iMobility.View.BrowserLogin
{
    public class ExtendedBrowserEventArgs : CancelEventArgs
    {
        public ExtendedBrowserEventArgs(Object automation, Uri uri, String frame, UInt32 navigationContext)
        {
            Uri = uri;
            Frame = frame;
            NavigationContext = navigationContext;
            AutomationObject = automation;
        }

        public Uri Uri { get; private set; }

        public String Frame { get; private set; }

        public UInt32 NavigationContext { get; private set; }

        public object AutomationObject { get; set; }
    }
}
