/*
 * Reacts to configuration-update, provisioning-progress and activation-progress events by queuing
 * each one onto App.UiDispatcher, then updating SystemMode, caches and the activation window from
 * there. The same partial class also keeps the window mode and network-list toggles, the tray
 * icon, the connect/disconnect button state, the command wiring, the options panel and browser
 * login window lifecycles, and connection cancellation. Work that calls _utilityMgr or
 * _connectivityMgr is queued on App.SdkDispatcher, and any result that changes view state is
 * queued back onto App.UiDispatcher. _window, _activationWindow, _optionsPanelWindow and
 * _browserLoginHelper are shared fields that several methods test for null. The options panel and
 * browser login helper are set back to null when their windows close, so the next call builds a
 * fresh one.
 */
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.galroLor;
using sydeTix.Presentation.Threading;
using iMobility.ViewModel;
using iMobility.Model;
using iMobility.Util;
using iMobility.Resources;
using System;
using System.Net;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DispatcherTimer = System.Windows.Threading.DispatcherTimer;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;
using iMobility.View;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    /// <summary>
    /// Main
    /// </summary>
    public partial class MainWindowViewModel : BaseWindowViewModel
    {
        #region Callback From SDK
        /// <summary>
        /// Touches no view state itself. It queues ProcessConfigFileUpdatedEvent at Background
        /// priority, so the reload runs after higher-priority UI work already waiting on the
        /// dispatcher.
        /// </summary>
        private void OnConfigFileUpdatedEvent(CConfigFileUpdatedEvent arg)
        {
            App.UiDispatcher.BeginInvoke(DispatcherPriority.Background, (Action<CConfigFileUpdatedEvent>)ProcessConfigFileUpdatedEvent, arg);
        }
        /// <summary>
        /// IsProfileReloading is cleared and session details are logged before UpdatedFiles is
        /// checked, so both happen even when the event carries no file list.
        /// </summary>
        private void ProcessConfigFileUpdatedEvent(CConfigFileUpdatedEvent arg)
        {
            IsProfileReloading = false;

            // Write session detail to cll.
            this.ConnectionDetailsVM.LogSessionDetails(SRID.String_ConfigChangedCaption);

            // A null list stops here, before the cache invalidations. An empty list passes the
            // loop without setting a flag but still invalidates the three caches below.
            if (arg.UpdatedFiles == null)
                return;

            // These flags gather the outcome of the whole list, so each reload runs at most once
            // however many matching names arrive. For example, a list holding both accounts.xml
            // and engine.xml calls OptionsVM.Init once.
            bool reloadAccounts = false;
            bool reloadUiconfig = false;

            _log.Info("Got {0} files updated", arg.UpdatedFiles.Count);

            foreach (string filename in arg.UpdatedFiles)
            {
                _log.Info("Updated file: {0}", filename);

                // Matching ignores case, so "Engine.XML" sets reloadAccounts. Any other name is
                // only logged, and a repeated name just sets the same flag again.
                switch (filename.ToLowerInvariant())
                {
                    case "accounts.xml":
                    case "engine.xml":
                        reloadAccounts = true;
                        break;
                    case "uiconfig.xml":
                        reloadUiconfig = true;
                        break;
                }
            }

            if (reloadAccounts)
            {
                OptionsVM.Init();
            }

            // These invalidations run for every non-null list, whatever files it names.
            AppLaunchUtil.InvalidateCache();
            ConflictMonitoring.InvalidateCache();
            VPNHelper.InvalidateCache();

            if (reloadUiconfig)
            {
                // wait half a minute before reloading UI config
                DispatcherTimer dt = new DispatcherTimer();
                // A new timer is made for each event that names uiconfig.xml. Two such events
                // within 30 seconds therefore start two timers and reload the branding twice.
                dt.Interval = TimeSpan.FromSeconds(30);
                // The handler stops its own timer through sender before doing anything else, so
                // each timer runs this body once.
                dt.Tick += ((sender, e) =>
                {
                    ((DispatcherTimer)sender).Stop();

                    bool mandatoryRestart;

                    // ReloadBrandingFile reports through mandatoryRestart whether the new branding
                    // needs a restart. The controls and branding template items below are
                    // refreshed either way.
                    App.Current.ReloadBrandingFile(out mandatoryRestart);
                    
                    /// Initial the Options again when re-download a new uiconfig.xml
                    /// Because of due a new uiconfig.xml file downloaded ,UI got new view as default
                    InitControls();

                    //re-set the template of branding template
                    if (_window != null)
                    {
                        // _window may be null when no main window has been attached, so the
                        // template reset is skipped rather than dereferenced.
                        _window.ReSetBrandingTemplateItems();
                    }

                    // if the brandingfile has been updated, prompt the user to restart
                    if (mandatoryRestart)
                    {
                        // Both strings are looked up from the string table by resource ID, with
                        // the English text passed as the second argument.
                        string msgBody = StringTable.Get(SRID.String_ConfigChangedMessage, "Your configuration has been updated, and the client must restart to apply the changes.  If you choose not to restart now, the changes will be applied the next time you start the client.  Restart now?");
                        string msgTitle = StringTable.Get(SRID.String_ConfigChangedCaption, "Configuration updated");

                        // time-out is 20sec
                        if(MessageBoxResult.Yes == MessageBoxToast.ShowDialog(msgBody, msgTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes, TimeSpan.FromSeconds(20)))
                        {
                            // MessageBoxResult.Yes is passed as the default result together with
                            // the 20-second timeout. The restart happens only when ShowDialog
                            // returns Yes.
                            App.RestartApp();
                        }
                    }
                });
                dt.Start();
            }
        }
        #endregion // Callback From SDK

        #region Provision
        /// <summary>
        /// Hands the event to UpdateProvisionEvent on the UI dispatcher without waiting, so the
        /// caller's thread never touches view state.
        /// </summary>
        void OnProvisionProgressEvent(CProvisionProgressEventArg eventArg)
        {
            App.UiDispatcher.BeginInvoke(new System.Action<CProvisionProgressEventArg>(UpdateProvisionEvent), eventArg);
        }

        /// <summary>
        /// Handles three progress values; any other value is ignored. Error first closes an open
        /// activation window, then reopens it with the default web wizard. ActivationInProgress
        /// sets the mode and opens the in-progress wizard without closing anything.
        /// </summary>
        public void UpdateProvisionEvent(CProvisionProgressEventArg eventArg)
        {
            switch (eventArg.ProvsionProgress)
            {
                case (EnumProvisionProgress.ActivationInProgress):
                    // SystemMode is set before the window is shown, so anything bound to the mode
                    // already reflects activation when the wizard appears.
                    SystemMode = EnumMobilityServiceMode.ActivationInProgress;
                    ShowActivationWindow(o =>
                    {
                        o.ShowWebWizard(WebWizardMode.ActivationInProgress);
                    }, true);
                    break;
                case (EnumProvisionProgress.TokenActivationFailed):
                    ShowActivationError(StringTable.TryGet(SRID.Activation_Failure_General));
                    break;
                case (EnumProvisionProgress.Error):

                    SystemMode = EnumMobilityServiceMode.WebWizardRequired;

                    //Close any currently-opened window
                    CloseActivationWindow();

                    ShowActivationWindow(o =>
                    {
                        o.ShowWebWizard(WebWizardMode.Default);
                    }, true);
                    break;
            }
        }

        /// <summary>
        /// Closes only a window that is still loaded. A window that is already closed, or was never
        /// shown, is left alone, and the field is not cleared here.
        /// </summary>
        void CloseActivationWindow()
        {
            if (_activationWindow != null && _activationWindow.IsLoaded)
            {
                _activationWindow.Close();
            }
        }
        #endregion

        #region ACA
        /// <summary>
        /// Marshals ACA progress onto the UI dispatcher, where UpdateACAStatus checks that it has
        /// the right thread.
        /// </summary>
        void OnAcaProgressEvent(CAcaProgressEventArg eventArg)
        {
            App.UiDispatcher.BeginInvoke(new Action<CAcaProgressEventArg>(UpdateACAStatus), eventArg);
        }
        public void UpdateACAStatus(CAcaProgressEventArg eventArg)
        {
            // Throws when called from any thread other than the UI dispatcher's, so direct callers
            // of this public method must already be on that thread.
            App.UiDispatcher.VerifyAccess();
            _log.Info("UpdateACAStatus:{0}", eventArg.ACAProgress);

            // Each case does one or more of three things: forward the value to AcaEmailInputVM,
            // change SystemMode, or replace the activation window. Values with no case are only
            // logged.
            switch (eventArg.ACAProgress)
            {
                case (EnumACAProgress.AcaMigrated):
                    {
                        ShowAcaMigrationSucceeded();
                        break;
                    }

                // The mode changes to AccountsUpdateInProgress before the accounts update view is
                // shown with the domain list that came with the event.
                case (EnumACAProgress.EmailRequired):
                    {
                        SystemMode = EnumMobilityServiceMode.AccountsUpdateInProgress;
                        ShowAcaAccountsUpdate(eventArg.DomainList);
                        break;
                    }

                // The email input view model is told first, then the mode changes.
                // Deactivate_DeviceUnregistered below changes the mode without telling it.
                case (EnumACAProgress.ACADeactivated):
                    {
                        AcaEmailInputVM.Instance.OnAcaProgressEvent(eventArg.ACAProgress);

                        SystemMode = EnumMobilityServiceMode.AcaClientDeactivated;
                        break;
                    }

                case (EnumACAProgress.Deactivate_UserSuspended):
                    {
                        AcaEmailInputVM.Instance.OnAcaProgressEvent(eventArg.ACAProgress);

                        SystemMode = EnumMobilityServiceMode.UserSuspendedDeactivated;
                        break;
                    }

                case (EnumACAProgress.Deactivate_DeviceUnregistered):
                    {
                        SystemMode = EnumMobilityServiceMode.DeviceUnregisteredDeactivated;
                        break;
                    }

                // Any open activation window is closed first, so the wizard always opens fresh
                // with this event's activation code.
                case (EnumACAProgress.ActivateByCode):
                    {
                        CloseActivationWindow();
                        ShowActivationWindow(o =>
                        {
                            o.ShowWebWizard(WebWizardMode.ActivationCode, eventArg.ActivationCode);
                        }, true);

                        break;
                    }

                // Same close-then-reopen pattern, passing the event's token to the wizard.
                case (EnumACAProgress.ActivateByToken):
                    {
                        CloseActivationWindow();
                        ShowActivationWindow(o =>
                        {
                            o.ShowWebWizard(WebWizardMode.ActivationToken, eventArg.Token);
                        }, true);

                        break;
                    }

                // Completion closes the activation window and restores the main window from
                // minimized before the restart check.
                case (EnumACAProgress.ProfileReloaded):
                    {
                        CloseActivationWindow();

                        //Always bring up iMobility whenever we get a COMPLETED message.
                        _window.WindowState = WindowState.Normal;
                        _window.Show();

                        // Restart is offered with a single OK button, OK as the default result and
                        // a 20-second timeout. When no restart is needed, or the dialog returns
                        // anything but OK, the code goes on to set the mode to Running.
                        if (UISettings.ShouldRestartAfterActivation())
                        {
                            _log.Info("Restart required after activation..");
                            // time-out is 20sec
                            if (MessageBoxResult.OK == MessageBoxToast.ShowDialog(StringTable.TryGet(SRID.ActivationDoneRestartRequired), Utils.EntityName, MessageBoxButton.OK, MessageBoxImage.Asterisk,MessageBoxResult.OK, TimeSpan.FromSeconds(20)))
                            {
                                App.RestartApp();
                            }
                        }

                        _log.Info("Setting system mode to running as profile has been loaded...");
                        SystemMode = EnumMobilityServiceMode.Running;
                        break;
                    }

                // Failure cases only show an error message and leave SystemMode as it was.
                case (EnumACAProgress.Failure_General):
                    {
                        ShowActivationError(StringTable.TryGet(SRID.Activation_Failure_General));

                        break;
                    }

                case (EnumACAProgress.Failure_ActivationDataInvalid):
                    {
                        ShowActivationError(StringTable.TryGet(SRID.Activation_DataInvalid));

                        break;
                    }

                // The mode changes between closing the old window and opening the wizard in its
                // software-update view.
                case (EnumACAProgress.SWUpdateDuringActivation):
                    {
                        CloseActivationWindow();
                        SystemMode = EnumMobilityServiceMode.SWUpdateDuringActivation;
                        ShowActivationWindow(o =>
                        {
                            o.ShowWebWizard(WebWizardMode.SWUpdateDuringActivation);
                        }, true);

                        break;
                    }

                // These outcomes only concern the email input step, so they are forwarded there
                // and change nothing else.
                case (EnumACAProgress.EmailSent):
                case (EnumACAProgress.InvalidEmail_CompanyNotFound):
                case (EnumACAProgress.ServiceNotEnabled):
                case (EnumACAProgress.FavouriteProfileNotFound):
                case (EnumACAProgress.Error):
                case (EnumACAProgress.ServerError):
                    {
                        AcaEmailInputVM.Instance.OnAcaProgressEvent(eventArg.ACAProgress);
                        break;
                    }
            }
        }

        /// <summary>
        /// Used to handle timeout while activating, CI changing failures, etc.
        /// </summary>
        public void ProcessActivationFailure()
        {
            // The status query runs on the SDK dispatcher, and only the resulting mode is queued
            // back to the UI. Any exception is logged and swallowed, so a failed query leaves
            // SystemMode unchanged.
            App.SdkDispatcher.BeginInvoke(() =>
            {
                try
                {
                    string profileStatus = _utilityMgr.GetProfileStatus();
                    EnumMobilityServiceMode systemMode = EnumMobilityServiceMode.Unknown;
                    // Matching is exact and case-sensitive. For example, "AcaDeactivated" maps to
                    // AcaClientDeactivated, while "acadeactivated" or any unlisted status stays
                    // Unknown.
                    switch (profileStatus)
                    {
                        case "AcaDeactivated":
                            systemMode = EnumMobilityServiceMode.AcaClientDeactivated;
                            break;
                        case "WebWizardRequired":
                            systemMode = EnumMobilityServiceMode.WebWizardRequired;
                            break;
                        case "DeviceUnregisteredDeactivated":
                            systemMode = EnumMobilityServiceMode.DeviceUnregisteredDeactivated;
                            break;
                        case "UserSuspendedDeactivated":
                            systemMode = EnumMobilityServiceMode.UserSuspendedDeactivated;
                            break;
                        case "ProfileCorruptOrNotFound":
                            systemMode = EnumMobilityServiceMode.ProfileCorruptOrNotFound;
                            break;
                        default:
                            break;
                    }
                    // Unknown marks "no match", so an unrecognized status never overwrites the
                    // current mode.
                    if (systemMode != EnumMobilityServiceMode.Unknown)
                    {
                        // SystemMode is a view property, so it is assigned on the UI dispatcher
                        // rather than on the SDK thread running this lambda.
                        App.UiDispatcher.BeginInvoke(o => SystemMode = o, systemMode);
                    }
                }
                catch (Exception e)
                {
                    _log.Error(e);
                }
            });
        }

        #endregion

        /// <summary>
        /// Asks the client service to look for a configuration update now.
        /// </summary>
        internal void RequestConfigUpdate()
        {
            _log.Info("Requesting a configuration update");
            // The request is only queued. This method returns at once, and no result or error from
            // the request comes back here.
            App.SdkDispatcher.BeginInvoke(() => _utilityMgr.RequestConfigUpdate());
        }

        #region UIMode


        /// <summary>
        /// Changing WindowMode raises notices for both "Networks" and "WindowMode".
        /// </summary>
        public EnumWindowMode WindowMode
        {
            get { return _windowMode; }
            set
            {
                // Only a real change adjusts ShowMoreNetworks. Mini collapses the extra networks,
                // Full expands them, and any other mode leaves the flag as it was.
                if (SetValue(ref _windowMode, value, "Networks", "WindowMode"))
                {
                    if (_windowMode == EnumWindowMode.Mini)
                    {
                        ShowMoreNetworks = false;
                    }
                    else if (_windowMode == EnumWindowMode.Full)
                    {
                        ShowMoreNetworks = true;
                    }           
                }
            }
        }

        public bool ShowMoreNetworks
        {
            get { return _showMoreNetworks; }
            set
            {
                SetValue(ref _showMoreNetworks,value,"ShowMoreNetworks");
            }
        }

        /// <summary>
        /// Acts only when the connection status dialog asks for the mini view. It always collapses
        /// the extra networks, and it switches Full to Mini and records Mini as the user-selected
        /// mode.
        /// </summary>
        public void ForceMiniView()
        {
            if (_window != null && _window.ConnectionStatusDialog != null && _window.ConnectionStatusDialog.ShouldForceMiniView)
            {
                ShowMoreNetworks = false;
                if (WindowMode == EnumWindowMode.Full)
                {
                    WindowMode = EnumWindowMode.Mini;
                    if (_userSelWindowMode != EnumWindowMode.Mini)
                    {
                        _userSelWindowMode = WindowMode;
                    }
                }
            }
        }
        #endregion

        #region System Tray
        /// <summary>
        /// The setter is private, so only this view model changes the icon.
        /// </summary>
        public EnumSysTrayIcon SysTrayIcon
        {
            get { return _sysTrayIcon; }
            private set
            {
                // The system tray is refreshed only when the value actually changed and a main
                // window exists.
                if (SetValue(ref _sysTrayIcon, value, "SysTrayIcon"))
                {
                    if (_window != null)
                    {
                        App.SystemTray.UpdateSysTrayIcon();
                    }
                }
            }
        }
        #endregion

        #region Connection state, action button
        /// <summary>
        /// Button state follows the selected network, not necessarily the one being connected. A
        /// missing or disabled selected network, or an empty network list, disables both buttons.
        /// </summary>
        void SetButtonStates()
        {
            Network network = this.SelectedNetwork;
            if (network == null || !network.EnableNetwork || _networks.Count == 0)
            {
                SetConnectDisconnectButtons(false, false);
                return;
            }

            SetConnectDisconnectButtons(network.Allowed2Connect, network.Allowed2Disconnect);
        }

        /// <summary>
        /// Connect takes priority when both flags are true. For example, (true, true) shows an
        /// enabled Connect and hides Disconnect. (false, false) keeps Connect visible but disabled,
        /// so the button area never goes empty. Hidden rather than Collapsed keeps the hidden
        /// button's layout space.
        /// </summary>
        void SetConnectDisconnectButtons(bool enableConnect, bool enableDisconnect)
        {
            if (enableConnect)
            {
                ButtonConnectVisibility = Visibility.Visible;
                ButtonDisconnectVisibility = Visibility.Hidden;
                EnableConnectButton = true;
                EnableDisconnectButton = false;
            }
            else if (enableDisconnect)
            {
                ButtonConnectVisibility = Visibility.Hidden;
                ButtonDisconnectVisibility = Visibility.Visible;
                EnableConnectButton = false;
                EnableDisconnectButton = true;
            }
            else
            {
                ButtonConnectVisibility = Visibility.Visible;
                ButtonDisconnectVisibility = Visibility.Hidden;
                EnableConnectButton = false;
                EnableDisconnectButton = false;
            }
        }

        #endregion

        #region Radio state
        public void RequestRadioStatus()
        {
            // A radio status request is queued on the mobile data dispatcher only while the
            // service is Running. In any other mode the call does nothing.
            if (SystemMode == EnumMobilityServiceMode.Running)
            {
                App.MbDispatcher.BeginInvoke(SdkCache.MobileData.RequestRadioStatus);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Builds every command exposed below. The DSL connect and disconnect commands are enabled
        /// when any DSL network allows that action. The tray disconnect command is enabled when
        /// FindNetwork finds a network that can disconnect. Commands that need the main window
        /// check _window, and the update command is disabled in prelogon mode. TestCommand's action
        /// is empty.
        /// </summary>
        private void InitCommands()
        {
            TestCommand = new RelayCommand((o) => 
            {               
            });            

            ConnectCommand = new RelayCommand(Connect, CanConnect);

            ConnectWithoutLoginCommand = new RelayCommand(ConnectWithoutLogin, CanConnectWithoutLogin);

            DisconnectCommand = new RelayCommand(Disconnect, CanDisconnect);

            CancelConnectCommand = new RelayCommand(CancelConnect, CanCancelConnect);

            DSLConnectCommand = new RelayCommand((o) => this.DSLConnect(), 
                              (o) => (_dslNetworks.FirstOrDefault(n => n.Allowed2Connect) != null));

            DSLDisconnectCommand = new RelayCommand((o) => this.DSLDisconnect(), 
                                (o) => (_dslNetworks.FirstOrDefault(n => n.Allowed2Disconnect) != null));

            // The VPN, networks, about and tutorial commands are created with no can-execute
            // predicate.
            VPNConnectCommand = new RelayCommand((o) =>
            {
                VPNHelper.VpnConnect();
            });
            VPNDisconnectCommand = new RelayCommand((o) =>
            {
                VPNHelper.VpnDisconnect();
            });

            ShowNetworksCommand = new RelayCommand((o) =>
            {
                ShowNetworks();
            });
            TrayDisconnectCommand = new RelayCommand((o) => this.TrayDisconnect(), (o) => (FindNetwork(n => n.Allowed2Disconnect) != null));

            TrayShowMoreNetworksCommand = new RelayCommand((o) => this.TrayShowMoreNetworks(), (o) => (_window != null));
            
            ShowOptionsCommand = new RelayCommand(this.ShowOptionsPanel, this.CanShowOptionsPanel);

            ShowAboutCommand = new RelayCommand((o) =>
            {
                ShowAbout();
            });

            ShowUpdateCommand = new RelayCommand((o) =>
            {
                this.RequestConfigUpdate();
            }, o => !App.PrelogonMode);

            ShowMainWindowCommand = new RelayCommand((o) => this.ShowMainWindow(), (o) => (_window != null));

            ShowTutorialCommand = new RelayCommand((o) =>
            {
                ShowTutorial();
            });

            LaunchHelpExCommand = new RelayCommand((o) =>
            {
                LaunchHelpEx();
            }, (o) => ShowHelpEx);

            GeneratePasscodeCommand = new RelayCommand((o) =>
            {
                GeneratePasscode();
            }, o => OptionsVM.IsTokenAuthenticationEnabled);

            ShareConnectionCommand = new RelayCommand(this.ShareConnection, this.CanShareConnect);

            UnshareConnectionCommand = new RelayCommand(this.UnshareConnection, this.CanUnshareConnect);
        }

        /// <summary>
        /// These properties are assigned only in InitCommands, so they are null until it has run.
        /// </summary>
        public RelayCommand ConnectCommand { get; private set; }

        public RelayCommand ConnectWithoutLoginCommand { get; private set; } 

        public RelayCommand DisconnectCommand { get; private set; }

        public RelayCommand CancelConnectCommand { get; private set; }     

        public RelayCommand DSLConnectCommand { get; private set; }

        public RelayCommand DSLDisconnectCommand { get; private set; }

        public RelayCommand VPNConnectCommand { get; private set; }

        public RelayCommand VPNDisconnectCommand { get; private set; }

        public RelayCommand TrayDisconnectCommand { get; private set; }

        public RelayCommand ShowNetworksCommand { get; private set; }

        public RelayCommand ShowOptionsCommand { get; private set; }

        public RelayCommand ShowAboutCommand { get; private set; }

        public RelayCommand ShowUpdateCommand { get; private set; }

        public RelayCommand ShowMainWindowCommand { get; private set; }

        public RelayCommand TrayShowMoreNetworksCommand { get; private set; }

        public RelayCommand ShowTutorialCommand { get; private set; }

        public RelayCommand LaunchHelpExCommand { get; private set; }

        public RelayCommand GeneratePasscodeCommand { get; private set; }

        public RelayCommand ShareConnectionCommand { get; private set; }

        public RelayCommand UnshareConnectionCommand { get; private set; }

        #endregion

        #region Options Panel (Moved from main)

        /// <summary>
        /// Fires when the options panel is opened or closed.
        /// </summary>
        public event EventHandler IsOptionsPanelOpenChanged;

        /// <summary>
        /// The first call builds the panel window; later calls while it is open only bring it
        /// forward and expand the requested section. The panel is kept topmost only when the main
        /// window hides completely. With a visible main window it opens with ShowDialog, which does
        /// not return until the panel closes. The open event fires before showing, so listeners
        /// already see IsOptionsPanelOpen as true. The Closed handler disposes the panel, clears
        /// the field and fires the event again.
        /// </summary>
        public void ShowOptionsPanel(EnumOptionsExpander selectedExpander, EnumOptionsPage selectedPage = EnumOptionsPage.Blank)
        {
            if (_optionsPanelWindow == null)
            {
                _log.Info("Showing OptionsPanel (selectedExpander={0}, selectedPage={1})", selectedExpander, selectedPage);
                
                _optionsPanelWindow = new OptionsPanelWindow();

                /// work with <c>hideWindowCompleteley</c> keyword
                _optionsPanelWindow.Topmost = (_window != null && _window.HideWindowCompletely);

                _optionsPanelWindow.SetWindowOwner(_window);
                _optionsPanelWindow.SetForegroundWindow();
                _optionsPanelWindow.ExpandOption(selectedExpander, selectedPage);
                _optionsPanelWindow.Closed += ((sender, e) =>
                {
                    _optionsPanelWindow.Dispose();
                    _optionsPanelWindow = null;
                    FireIsOptionsPanelOpenChanged();
                });

                FireIsOptionsPanelOpenChanged();

                /// in full mode, the window will be shown as dialog
                if (_window == null || _window.HideWindowCompletely)
                {
                    _optionsPanelWindow.Show();
                }
                else
                {
                    _optionsPanelWindow.ShowDialog();
                }
            }
            else
            {
                _log.Info("Activating OptionsPanel (selectedExpander={0}, selectedPage={1})", selectedExpander, selectedPage);
                _optionsPanelWindow.SetForegroundWindow();
                _optionsPanelWindow.Activate();
                _optionsPanelWindow.ExpandOption(selectedExpander, selectedPage);
            }
        }

        /// <summary>
        /// Entry point for ShowOptionsCommand. The command parameter is turned into an expander and
        /// a page, then passed to the typed overload.
        /// </summary>
        public void ShowOptionsPanel(object param = null)
        {
            EnumOptionsExpander selectedExpander;
            EnumOptionsPage selectedPage;

            ParseParam(param, out selectedExpander, out selectedPage);

            ShowOptionsPanel(selectedExpander, selectedPage);
        }

        /// <summary>
        /// With no main window the panel cannot open. A null parameter is allowed outright.
        /// Otherwise both the parsed expander and the parsed page must pass OptionsVM.CanShow. For
        /// example, a page value is also checked through the expander that PageToExpander maps it
        /// to.
        /// </summary>
        public bool CanShowOptionsPanel(object param = null)
        {
            bool allow = true;
            
            /// ensure that the options panel can only be opened the <c>_window</c> is not null
            if (_window == null)
            {
                allow = false;
            }
            else if (param != null)
            {
                EnumOptionsExpander selectedExpander;
                EnumOptionsPage selectedPage;

                ParseParam(param, out selectedExpander, out selectedPage);

                allow = (OptionsVM.CanShow(selectedExpander) && OptionsVM.CanShow(selectedPage));
            }

            return (allow);
        }

        /// <summary>
        /// Starts from Default and Blank and overrides only what the parameter names. Types are
        /// compared exactly with GetType, so only these three types are accepted. A string is tried
        /// first as an expander name and then as a page name, ignoring case. Unlike a boxed page
        /// value, a page name given as a string is not mapped through PageToExpander here.
        /// </summary>
        private void ParseParam(object param, out EnumOptionsExpander selectedExpander, out EnumOptionsPage selectedPage)
        {
            selectedExpander = EnumOptionsExpander.Default;
            selectedPage = EnumOptionsPage.Blank;

            if (param != null)
            {
                if (param.GetType() == typeof (EnumOptionsExpander))
                {
                    selectedExpander = (EnumOptionsExpander) param;
                }
                else if (param.GetType() == typeof (EnumOptionsPage))
                {
                    selectedPage = (EnumOptionsPage) param;
                    selectedExpander = OptionsVM.PageToExpander(selectedPage);
                }
                else if (param.GetType() == typeof (string))
                {
                    if (!EnumUtil.TryParse<EnumOptionsExpander>((string) param, true, out selectedExpander) &&
                        !EnumUtil.TryParse<EnumOptionsPage>((string) param, true, out selectedPage))
                    {
                        Logic.Fail("Unhandled parameter: {0} [type={1}]", param, param.GetType());
                    }
                }
                else
                {
                    Logic.Fail("Unhandled parameter: {0} [type={1}]", param, param.GetType());
                }
            }
        }

        /// <summary>
        /// True from the moment ShowOptionsPanel creates the window until its Closed handler clears
        /// the field.
        /// </summary>
        public bool IsOptionsPanelOpen
        {
            get { return (_optionsPanelWindow != null); }
        }

        private void FireIsOptionsPanelOpenChanged()
        {
            if (this.IsOptionsPanelOpenChanged != null)
                this.IsOptionsPanelOpenChanged(this, EventArgs.Empty);
        }
        #endregion

        #region Browser Login

        /// <summary>
        /// Only one browser login helper exists at a time, and a null network is ignored. The
        /// UpdateProcessed subscription comes before the helper is created, so updates are watched
        /// from the start. The connection state at opening is captured for comparison when the
        /// helper closes.
        /// </summary>
        void ShowBrowserLogin(Network network, string url = null)
        {
            if (_browserLoginHelper == null && network != null)
            {
                _log.Info("ShowBrowserLogin: Entering");
                UpdateProcessed += OnUpdateProcessed_BrowserLogin;
                _browserLoginHelper = new BrowserLoginVMHelper(_window, network, url);
                ConnectionState connectionState = network.ConnectionState;

                //how to handle the case when the network state comes to CONNECTED, then goes back to CONNECTING?
                //In this case, we will let Update do the work for us later..
                _browserLoginHelper.Closed += new EventHandler((sender, e) =>
                {
                    // If the network has not changed state since the login opened, cleanup is
                    // deferred to the next update callback for this network. Otherwise it happens
                    // right away.
                    if (network.ConnectionState == connectionState)
                    {
                        _networkUpdateCallbacks[network] = CloseBrowserLogin;
                    }
                    else
                    {
                        CloseBrowserLogin();
                    }
                });

                try
                {
                    _log.Info("ShowBrowserLogin: Show Window with URL: {0}", url ?? "<null>");
                    // If Show throws a WebException, the helper is closed, which runs the Closed
                    // handler above, and the exception is only logged.
                    _browserLoginHelper.Show();
                }
                catch (WebException ex)
                {
                    _browserLoginHelper.Close();
                    _log.Info("ShowBrowserLogin: Cannot connect through browser login due to exception");
                    _log.Info(ex);
                }
            }
        }

        /// <summary>
        /// The field is cleared before Close is called. A Closed handler that calls back into this
        /// method then finds null and returns, instead of closing the same helper twice.
        /// Unsubscribing first stops OnUpdateProcessed_BrowserLogin from acting on a helper that is
        /// going away.
        /// </summary>
        void CloseBrowserLogin()
        {
            if (_browserLoginHelper != null)
            {
                UpdateProcessed -= OnUpdateProcessed_BrowserLogin;
                try
                {
                    _log.Info("CloseBrowserLogin: Begin");
                    BrowserLoginVMHelper tmp = _browserLoginHelper;
                    _browserLoginHelper = null;
                    tmp.Close();
                    _log.Info("CloseBrowserLogin: End");
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Leaves the helper in place and lets it run its own close-on-connected handling.
        /// </summary>
        void CloseBrowserLoginOnConnected()
        {
            if (_browserLoginHelper != null)
                _browserLoginHelper.CloseOnConnected();
        }

        /// <summary>
        /// Runs after each processed update and removes the login window once its network is
        /// disconnected and no longer hot.
        /// </summary>
        private void OnUpdateProcessed_BrowserLogin(object sender, EventArgs e)
        {
            if (_browserLoginHelper != null)
            {
                Network network = _browserLoginHelper.Network;
                if (network.IsDisconnected && !network.IsHot)
                {
                    CloseBrowserLogin();
                }
            }
        }

        #endregion // Browser Login

        #region Connect/Disconnect

        private static string ConnMgrTitle
        {
            get { return StringTable.Get(SRID.Conn_Mgr_Label, "Connection Manager"); }
        }

        /// <summary>
        /// Must run on the UI dispatcher. Shows a network as connecting by setting its state and
        /// clearing both allowed flags, then re-queries every command's CanExecute. The network
        /// moves to the top of the list: for example, index 3 becomes index 0, while index 0
        /// (already first) and -1 (not in the list) are left alone. It then becomes the recommended
        /// network, is scrolled into view, sets the tray icon to Connecting, and marks mobile data
        /// active for mobile-data networks.
        /// </summary>
        internal void SetDummyConnectionState(Network network, ConnectionState connectionState)
        {
            BaseViewModel.Dispatcher.VerifyAccess();
            if (network != null)
            {
                network.ConnectionState = connectionState;
                network.Allowed2Connect = false;
                network.Allowed2Disconnect = false;

                SetButtonStates();
                CommandManager.InvalidateRequerySuggested();

                int index = _networks.IndexOf(network);
                if (index > 0)
                {
                    _networks.Move(index, 0);
                }
                RecommendedNetwork = network;
                ScrollNetworkIntoView(network);
                SysTrayIcon = EnumSysTrayIcon.Connecting;
                if (network.MediaType == EnumMediaType.MobileData)
                {
                    IsMBConnectionActive = true;
                }
            }
        }

        /// <summary>
        /// The scroll is queued at Background priority, so it runs after higher-priority work
        /// pending on the dispatcher, such as layout and render from the list move above.
        /// </summary>
        private void ScrollNetworkIntoView(Network network)
        {
            if (_window != null && _window.AvailableNetworks != null)
            {
                BaseViewModel.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new Action<Network>(_window.AvailableNetworks.ScrollIntoView), network);
            }
        }

        /// <summary>
        /// A null network does nothing. The status dialog title and its Close-only button are set
        /// synchronously on the UI dispatcher before any cancel is sent. The cancel call to the
        /// connectivity manager, carrying App.Cookie, is queued on the SDK dispatcher only when
        /// shouldSendDisconnect is true.
        /// </summary>
        internal void CancelConnection(CNetwork cNetwork, bool shouldSendDisconnect)
        {
            if (cNetwork != null)
            {
                string dialogTitle = StringTable.Get(SRID.String_CancelConnectInProgress, "Canceling Connection in progress");
                _log.Info("CancelConnection: Network='{0}', SendDisconnect='{1}'", cNetwork, shouldSendDisconnect);
                // setup the connection status UX
                BaseViewModel.Dispatcher.Invoke(new Action(() =>
                {
                    _connectionStatus.ConnectionStatusTitle = dialogTitle;
                    _connectionStatus.ButtonsEnabled = ConnectionStatusButton.Close;
                }));

                // send message to connectivity-sdk to cancel
                if (shouldSendDisconnect)
                {
                    App.SdkDispatcher.BeginInvoke<CNetwork,bool>(cn => _connectivityMgr.Cancel(cn, App.Cookie),cNetwork);
                }
            }
        }


        /// <summary>
        /// Enabled only while a hot network exists and allows cancelling.
        /// </summary>
        bool CanCancelConnect(object param = null)
        {
            return ( _hotNetwork != null && _hotNetwork.AllowCancel);
        }

        /// <summary>
        /// Repeats the CanCancelConnect test because Execute can be called without it. The hot
        /// network's ID is resolved to its Network, the cancellation is logged to the session
        /// details, and the network is converted back for the connectivity layer with a disconnect
        /// requested.
        /// </summary>
        void CancelConnect(object param = null)
        {
            _log.Info("Executing Cancel Connect command");
            if (_hotNetwork != null && _hotNetwork.AllowCancel)
            {
                Network network = GetNetwork(_hotNetwork.UniqueNetworkId);
                this.ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_ConnectionCancelled);
                CancelConnection(_networkBroker.Convert(network), true);
            }
        }

        /// <summary>
        /// Sharing is offered only for a selected network that is not shared yet, and only when
        /// Utils.IsOSXPOrLower() returns false.
        /// </summary>
        bool CanShareConnect(object param = null)
        {
            return _selectedNetwork != null && _selectedNetwork.ShareConnectionState == EnumConnectionSharingState.NotShared && !Utils.IsOSXPOrLower();
        }

        /// <summary>
        /// The reverse of CanShareConnect: unsharing needs the selected network to be Shared, with
        /// the same IsOSXPOrLower test.
        /// </summary>
        bool CanUnshareConnect(object param = null)
        {
            return _selectedNetwork != null && _selectedNetwork.ShareConnectionState == EnumConnectionSharingState.Shared && !Utils.IsOSXPOrLower();
        }
        #endregion
    }
}
