using SHDocVw;

namespace sydeTix.IEBHO
{
    public partial class BHO
    {
        /// <summary>
        /// Implementation of IObjectWithSite: Internet Explorer hands in its browser when it loads
        /// the helper, and null when it unloads it; each completed document is then serviced.
        /// </summary>
        public int SetSite(object site)
        {
            if (site != null)
            {
                webBrowser = (WebBrowser)site;
                webBrowser.DocumentComplete += new DWebBrowserEvents2_DocumentCompleteEventHandler(OnDocumentComplete);
            }
            else if (webBrowser != null)
            {
                webBrowser.DocumentComplete -= new DWebBrowserEvents2_DocumentCompleteEventHandler(OnDocumentComplete);
                webBrowser = null;
            }
            return 0;
        }
    }
}
