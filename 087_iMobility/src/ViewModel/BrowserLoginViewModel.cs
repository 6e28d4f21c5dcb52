/*
 * Holds the status text and tooltip shown in the browser-login window, along with a remember-login
 * flag. Changing ShouldRemember posts the plugin's remember or forget command to the SDK
 * dispatcher at Send priority.
 */
namespace iMobility.ViewModel
{
    using System;
    using iMobility.Util;
    using sydeTix.Presentation.Threading;

    using System.Windows.Threading;

    internal class BrowserLoginViewModel : BaseWindowViewModel
    {
        #region Fields
        private string _statusMessageText;
        private string _statusMessageTooltip;
        private bool _shouldRemember;
        #endregion // Fields

        #region Properties

        public string StatusMessageText
        {
            get { return this._statusMessageText; }
            set { this.SetValue(ref this._statusMessageText, value, "StatusMessageText"); }
        }

        public string StatusMessageTooltip
        {
            get { return this._statusMessageTooltip; }
            set { this.SetValue(ref this._statusMessageTooltip, value, "StatusMessageTooltip"); }
        }

        public bool ShouldRemember
        {
            get { return this._shouldRemember; }
            set
            {
                // Only a real change, signalled by SetValue returning true, sends a command. The
                // lambda reads the field when it runs, not the value passed to the setter, and its
                // int result is not used.
                if (this.SetValue(ref this._shouldRemember, value, "ShouldRemember"))
                {
                    App.SdkDispatcher.BeginInvoke(
                        DispatcherPriority.Send,
                        new Func<int>(() => Utils.ExecuteEPCmd(
                            this._shouldRemember ? "sydeTix.BrowserAssistantPlugin.RememberLogin" : "sydeTix.BrowserAssistantPlugin.ForgetLogin")));
                }
            }
        }
        #endregion // Properties

        #region Cleanup

        protected override void CleanUp()
        { }

        #endregion // Cleanup

    }
}
