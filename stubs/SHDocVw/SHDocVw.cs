// Stand-in for the SHDocVw COM interop assembly (Internet Explorer's web browser control,
// shdocvw.dll), which no package registry serves. Only the members the browser helper (051) calls;
// Internet Explorer, the helper's host, hands the browser in through IObjectWithSite.SetSite, and
// nothing here implements it.
namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);

    public interface WebBrowser
    {
        object Document { get; }

        void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);

        event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
    }
}
