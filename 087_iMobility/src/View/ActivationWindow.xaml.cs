using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using iMobility.Resources;
using iMobility.Util;
using iMobility.WPFExtensions;
using iMobility.ViewModel;
using sydeTix.ClientUtilitySDK;
using sydeTix.Logger;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for ActivationWindow.xaml
    /// </summary>
    partial class ActivationWindow : GlassWindow
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public ActivationWindow()
        {
            // The icon is set before the XAML is loaded.
            SetIcon();
            InitializeComponent();
        }
        #endregion

        #region Assorted Methods

        /// <summary>
        /// Shows welcome screen.
        /// </summary>
        public void ShowWelcomeScreen()
        {
            _log.Info("Showing welcome screen...");
            ShowContent("WelcomeScreen");
        }

        /// <summary>
        /// Shows the web wizard.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="value">The value.</param>
        public void ShowWebWizard (WebWizardMode mode, string value = null)
        {
            ShowWebWizard(new WebWizardParams {Mode = mode, Value = value});
        }

        /// <summary>
        /// Shows the web wizard.
        /// </summary>
        /// <param name="wizardParams">The wizard parameters.</param>
        private void ShowWebWizard(WebWizardParams wizardParams)
        {
            _log.Info("Showing web wizard mode {0}...", wizardParams.Mode);
            ShowContent("WebWizard", wizardParams);
        }

        /// <summary>
        /// Shows ACA email input screen.
        /// </summary>
        public void ShowAcaEmailInput(IList<string> domainList)
        {
            _log.Info("Showing ACA email input...");
            // The view model is a shared instance, so Init must run before it is set as content;
            // the accounts update screen reuses the same instance and its state.
            AcaEmailInputVM.Instance.Init(domainList);
            ShowContent("AcaEmailInput", AcaEmailInputVM.Instance);
        }

        /// <summary>
        /// Shows the ACA email verified screen.
        /// </summary>
        public void ShowAcaEmailVerified()
        {
            _log.Info("Showing ACA email verified...");
            ShowContent("AcaEmailVerified");
        }

        /// <summary>
        /// Shows the ACA deactivation screen.
        /// </summary>
        public void ShowAcaDeactivation()
        {
            _log.Info("Showing ACA deactivation...");
            ShowContent("AcaDeactivation");
        }

        /// <summary>
        /// Shows the ACA succeeded screen.
        /// </summary>
        public void ShowAcaSucceeded()
        {
            _log.Info("Showing ACA succeeded...");
            ShowContent("AcaSucceeded");
        }

        /// <summary>
        /// Shows the ACA accounts update screen.
        /// </summary>
        public void ShowAcaAccountsUpdate(IList<string> domainList)
        {
            _log.Info("Showing ACA accounts update...");
            AcaEmailInputVM.Instance.Init(domainList);
            ShowContent("AcaAccountsUpdate", AcaEmailInputVM.Instance);
        }

        /// <summary>
        /// Shows error message.
        /// </summary>
        public void ShowErrorMessage(bool processActivationFailure, string message)
        {
            ShowErrorMessage(new ActivationMessageBoardParams { Message = message, ProcessActivationFailure = processActivationFailure});
        }

        /// <summary>
        /// Shows error message.
        /// </summary>
        /// <param name="msgBoardParams">The MSG board parameters.</param>
        private void ShowErrorMessage (ActivationMessageBoardParams msgBoardParams)
        {
            _log.Info("Showing message {0}...", msgBoardParams.Message);
            ShowContent("ErrorMessageTemplate", msgBoardParams);
        }

        /// <summary>
        /// Shows specified content.
        /// </summary>
        /// <param name="templateKey">The template key.</param>
        /// <param name="content">The content.</param>
        private void ShowContent (string templateKey, object content = null)
        {
            // Content is assigned before the template so the template never binds against the
            // previous screen's content; screens shown with no content get null as their data.
            this.content.Content = content;
            // The cast throws if the key is missing from the window resources or is not a
            // DataTemplate, so every key passed here must exist in the XAML resources.
            this.content.ContentTemplate = (DataTemplate)Resources[templateKey];
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles "contact help" command to determine if the command can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void ContactHelp_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Handles "contact help" command to execute it if it can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void ContactHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _log.Info("Contacting help...");
            // The window closes right after the mail client is launched.
            Process.Start("mailto://help@vendor.example");
            Close();
        }

        /// <summary>
        /// Handles "privacy policy" command to determine if the command can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void PrivacyPolicy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Handles "privacy policy" command to execute it if it can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void PrivacyPolicy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _log.Info("Launching privacy policy...");

            // The privacy policy URL is fetched on the SDK dispatcher, not on the UI thread; the
            // browser is also launched from there, so this handler returns at once.
            App.SdkDispatcher.BeginInvoke(new Action(delegate ()
            {
                ClientUtilityMgr clientUtilityMgr = new ClientUtilityMgr();
                string URL = clientUtilityMgr.GetPrivacyPolicyURL();
                // A null or empty URL from the SDK falls back to the built-in default, so a
                // browser is always opened.
                if (String.IsNullOrEmpty(URL))
                {
                    URL = DefaultPrivacyPolicyURL;
                }

                Process.Start(URL);
            }));
        }

        /// <summary>
        /// Handles "welcome screen" command to determine if the command can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void WelcomeScreen_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Handles "welcome screen" command to execute it if it can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void WelcomeScreen_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowWelcomeScreen();
        }

        /// <summary>
        /// Handles "web wizard" command to determine if the command can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void WebWizard_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Either a bare mode or a full parameter object is accepted; any other parameter,
            // including null, disables the command, which protects the cast in the execute
            // handler.
            e.CanExecute = e.Parameter is WebWizardMode || e.Parameter is WebWizardParams;
        }

        /// <summary>
        /// Handles "web wizard" command to execute it if it can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void WebWizard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A bare mode arrives boxed as the enum, so "as" yields null and a parameter object
            // with no value is built from the mode instead.
            var wizardParams = e.Parameter as WebWizardParams;
            if (wizardParams == null)
                wizardParams = new WebWizardParams { Mode = (WebWizardMode)e.Parameter };
            ShowWebWizard(wizardParams);
        }

        /// <summary>
        /// Handles "web wizard" command to determine if the command can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void WebWizardEx_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The same parameter rule as the plain web wizard command applies here, because the
            // deferred callback casts the parameter the same way.
            e.CanExecute = e.Parameter is WebWizardMode || e.Parameter is WebWizardParams;
        }

        /// <summary>
        /// Handles "web wizard" command to execute it if it can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void WebWizardEx_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The wizard is shown only through the callback given to the token activation helper;
            // the callback switches back to the UI dispatcher because it may run on another
            // thread. Whether it runs at all depends on the helper.
            new TokenActivationHelper(_log).TryTokenActivation(() => App.UiDispatcher.BeginInvoke(new Action(
                delegate ()
                    {
                        var wizardParams = e.Parameter as WebWizardParams;
                        if (wizardParams == null)
                        {
                            wizardParams = new WebWizardParams
                            {
                                Mode = (WebWizardMode) e.Parameter
                            };
                        }
                        ShowWebWizard(wizardParams);
                    }
                    )));
        }

        /// <summary>
        /// Handles "help me acitvate" command to determine if the command can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void HelpMeActivate_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Handles "help me acitvate" command to execute it if it can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void HelpMeActivate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The ACA state reset is queued on the SDK dispatcher while the welcome screen is
            // shown at once, so the screen can appear before the reset has finished.
            App.SdkDispatcher.BeginInvoke(new Action(delegate ()
                {
                    ClientUtilityMgr clientUtilityMgr = new ClientUtilityMgr();
                    clientUtilityMgr.ResetACAState();
                }));

            ShowWelcomeScreen();
        }

        /// <summary>
        /// Handles "ACA email input" command to determine if the command can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void AcaEmailInput_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Handles "ACA email input" command to execute it if it can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void AcaEmailInput_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The domain list is read on the SDK dispatcher, then handed to the UI thread to
            // initialise the shared view model and show the input screen.
            App.SdkDispatcher.BeginInvoke(new Action(delegate()
                {
                    ClientUtilityMgr clientUtilityMgr = new ClientUtilityMgr();
                    IList<string> domainList = clientUtilityMgr.GetAcaActivationDomainList();
                    // Invoke blocks the SDK dispatcher until the screen is shown, so no later SDK
                    // work queued there runs before the view model has been initialised with this
                    // list.
                    App.UiDispatcher.Invoke(new Action(delegate() // Note: Invoke(), not BeginInvoke()
                    {
                        ShowAcaEmailInput(domainList);
                    }));
                }));
        }

        /// <summary>
        /// Handles "ACA email verified" command to determine if the command can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void AcaEmailVerified_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Handles "ACA email verified" command to execute it if it can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void AcaEmailVerified_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowAcaEmailVerified();
        }

        /// <summary>
        /// Handles "ACA deactivation" command to determine if the command can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void AcaDeactivation_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Handles "ACA deactivation" command to execute it if it can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void AcaDeactivation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowAcaDeactivation();
        }


        /// <summary>
        /// Handles "ACA succeeded" command to determine if the command can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void AcaSucceeded_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Handles "ACA succeeded" command to execute it if it can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void AcaSucceeded_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowAcaSucceeded();
        }

        /// <summary>
        /// Handles "ACA accounts update" command to determine if the command can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void AcaAccountsUpdate_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only a string list parameter enables the command, which keeps the cast in the
            // execute handler from failing.
            e.CanExecute = e.Parameter is IList<string>;
        }

        /// <summary>
        /// Handles "ACA accounts update" command to execute it if it can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void AcaAccountsUpdate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowAcaAccountsUpdate((IList<string>)e.Parameter);
        }

        /// <summary>
        /// Handles "activate later" command to determine if the command can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void ActivateLater_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Handles "activate later" command to execute it if it can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void ActivateLater_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The hosting window is closed before the toast appears, so the message is shown with
            // the window already gone.
            Window.GetWindow(this).Close();
            MessageBoxToast.ShowDialog(StringTable.TryGet(SRID.ActivateLaterClientMinimized),Utils.EntityName,null,MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Handles "test" command to determine if the command can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void Test_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The test command is always disabled, so its execute handler is never reached through
            // command routing.
            e.CanExecute = false;
        }

        /// <summary>
        /// Handles "test" command to execute it if it can be executed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void Test_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handles selection change for test drop-down list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Test_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        #endregion

        #region Class Data

        /// <summary>
        /// Default privacy policy URL which is shown in case client utility SDK fails to provide such URL.
        /// </summary>
        private const string DefaultPrivacyPolicyURL = "http://www.vendor.example/privacy-policy/";

        /// <summary>
        /// Logger for the activation window.
        /// </summary>
        private static readonly AppLog _log = new AppLog("`Activation: ", true);

        #endregion

    }
}
