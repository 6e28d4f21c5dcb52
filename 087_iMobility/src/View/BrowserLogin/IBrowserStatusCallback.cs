using System;
using System.Windows.Forms;

namespace iMobility.View.BrowserLogin
{
    public interface IBrowserStatusCallback
    {
        #region Properties

        /// <summary>
        /// Both flags can be set from outside the browser window, so callers must keep them up to
        /// date with the window state.
        /// </summary>
        bool CanCloseWindow
        {
            get;
            set;
        }

        bool IsOperationInProgress
        {
            get;
            set;
        }

        /// <summary>
        /// Notifies the user that the document has been loaded [and an SSO page has been pushed].
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnWebPageLoaded(Object sender, WebBrowserDocumentCompletedEventArgs e);

        #endregion
    }
}
