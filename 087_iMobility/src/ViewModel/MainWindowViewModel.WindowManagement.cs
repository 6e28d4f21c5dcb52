/*
 * Handles connect, disconnect and internet-sharing commands, authentication failover prompts, SIM
 * unlock dialogs, and the secondary windows (about, activation, dial, help) for the main view
 * model. Calls into the connectivity and utility managers are posted to App.SdkDispatcher, and
 * their results come back to App.UiDispatcher when the UI must change. Disconnect is the
 * exception: it holds the UI thread in a nested message loop until the SDK call has finished.
 * Fields such as _about, _activationWindow, _dialWindow and _helpWindow keep a single instance of
 * each window and are cleared when it closes. Failover prompts register a close callback in
 * _networkUpdateCallbacks, and whether that entry can still be removed decides if the user's
 * choice is acted on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using iMobility.Model;
using iMobility.Resources;
using iMobility.Util;
using iMobility.View;
using iMobility.WPFExtensions;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.Presentation.Threading;
using Window = System.Windows.Window;
using System.Windows.Forms;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
	public partial class MainWindowViewModel : BaseWindowViewModel
	{
		#region Methods

		/// <summary>
		/// Public entry point for connecting. It refuses a null network and does nothing while
		/// HotNetwork is non-null. It always starts without forcing a credential prompt.
		/// </summary>
		public void Connect(Network network, AuthenticationMethod authMethod = AuthenticationMethod.Any)
		{
			if (network == null)
			{
				_log.Info("Connect: network is null, connection cannot proceed");
				return;
			}

			if (HotNetwork != null)
			{
				_log.Info("Connect: HotNetwork is non-null, connection cannot proceed");
				return;
			}

			_log.Info("Connect - Network : {0} - MediaType : {1} - ConnectionState : {2}", network.NetworkName, network.MediaType, network.ConnectionState);
			Connect2Network(network, false, authMethod);
		}

		/// <summary>
		/// Connect to selected network
		/// </summary>
		/// <param name="param"></param>
		private void Connect(object param = null)
		{
			_log.Info("Executing Connect command");
			// A null parameter means the command had no explicit target, so SelectedNetwork is
			// used. A parameter that is not a Network becomes null through the as cast and is
			// rejected by the public overload.
			Connect(param == null ? SelectedNetwork : param as Network, AuthenticationMethod.Any);
		}

        /// <summary>
        /// Same target resolution as Connect, but it asks for browser login instead of any
        /// authentication method; CanConnectWithoutLogin gates it.
        /// </summary>
        private void ConnectWithoutLogin(object param = null)
        {
            _log.Info("Executing BrowserConnect command");
            Connect(param == null ? SelectedNetwork : param as Network, AuthenticationMethod.BrowserLogin);
        }

        /// <summary>
        /// Loads the stored sharing profile, converts it to the UI model and shows it in the editor
        /// in sharing mode. Only when the editor reports success is the possibly edited profile
        /// posted to the SDK dispatcher to start sharing.
        /// </summary>
        private void ShareConnection(object obj = null)
        {
            var sharedConnectionProfile = _connectivityMgr.GetSharedConnectionProfile();
            var profile = _networkBroker.Convert(sharedConnectionProfile);
            var psVM = new PersonalNetworksVM();
            psVM.ParentWindow = App.Current.MainWindow;
            var success = psVM.ShowEditPersonalNetworkWindow(profile, true, NetworkProfileMode.InternetSharingMode);
            if (success)
            {
                App.SdkDispatcher.BeginInvoke(StartSharedConnection, profile);
            }
        }

	    /// <summary>
	    /// Runs on the SDK dispatcher. It converts the profile back, saves it, then starts sharing
	    /// for SelectedNetwork as it is at run time, not as it was when the editor closed. Success
	    /// is only logged; AccessDenied and every other error code each show a localized toast,
	    /// with the English text as the fallback.
	    /// </summary>
	    private void StartSharedConnection(NetworkProfile profile)
        {
            CSharedConnectionNetworkProfile cProfile = new CSharedConnectionNetworkProfile();
            _networkBroker.Convert(profile, out cProfile);
            _connectivityMgr.SaveSharedConnectionProfile(cProfile);
            EnumSCError scResult = _connectivityMgr.CreateSharedConnection(SelectedNetwork.UniqueNetworkId);

            if (scResult == EnumSCError.Success)
                _log.Info("Internet connection sharing succeeded");
            else if (scResult == EnumSCError.AccessDenied)
            {
                const string ICSAccessDeniedDefault = "You don't have permission to share this connection, please contact your administrator.";
                var message = StringTable.Get(SRID.ICS_AccessDenied, ICSAccessDeniedDefault);
                MessageBoxToast.Show(message, StringTable.Get(SRID.ICS_Title, "Internet Connection Sharing"), null, MessageBoxImage.None, MessageBoxResult.None, null, false, null);
            }
            else
            {
                const string ICSGeneralFailureDefault = "Internet sharing operation failed, please contact your administrator.";
                var message = StringTable.Get(SRID.ICS_GeneralFailure, ICSGeneralFailureDefault);
                MessageBoxToast.Show(message, StringTable.Get(SRID.ICS_Title, "Internet Connection Sharing"), null, MessageBoxImage.None, MessageBoxResult.None, null, false, null);
            }
        }

        private void UnshareConnection(object obj = null)
        {
            // Send is the highest dispatcher priority, so the stop request runs ahead of other
            // queued SDK work. Its result is only logged.
            App.SdkDispatcher.BeginInvoke(DispatcherPriority.Send, new Action(StopSharedConnection));
        }

        private void StopSharedConnection()
        {
            EnumSCError scResult = _connectivityMgr.StopSharedConnection();
            _log.Info("StopSharedConnection returned with {0}", scResult);
        }

		/// <summary>
		/// Uses the same null-means-SelectedNetwork rule as the Connect command. Connect2Network
		/// checks Allowed2Connect again, because some callers skip this gate.
		/// </summary>
		private bool CanConnect(object param = null)
		{
			Network network = param == null ? SelectedNetwork : param as Network;
			return network != null && network.Allowed2Connect;
		}

        private bool CanConnectWithoutLogin(object param = null)
        {
            Network network = param == null ? SelectedNetwork : param as Network;
            return network != null && network.Allowed2ConnectWithoutLogin;
        }

		/// <summary>
		/// Forces a credential prompt. Unlike the public Connect, this method does no null or
		/// HotNetwork check, so the caller must pass a valid network.
		/// </summary>
		private void RequestCredentials(Network network)
		{
			_log.Info("RequestCredentials - Network : {0} - MediaType : {1} - ConnectionState : {2}", network.NetworkName, network.MediaType, network.ConnectionState);
			Connect2Network(network, true, AuthenticationMethod.Any);
		}
		
		/// <summary>
		/// Takes the same path as RequestCredentials, but without forcing the credential prompt.
		/// </summary>
		private void RequestSqmIdentity(Network network)
	    {
			_log.Info("RequestSqmIdentity - Network : {0} - MediaType : {1} - ConnectionState : {2}", network.NetworkName, network.MediaType, network.ConnectionState);
			Connect2Network(network, false, AuthenticationMethod.Any);

	    }
		
		private void Connect2Network(Network network, bool forceRequestCredentials, AuthenticationMethod authMethod = AuthenticationMethod.Any)
		{
			// VerifyAccess throws when the caller is not on this view model's dispatcher, so every
			// caller must already be on the UI thread.
			Dispatcher.VerifyAccess();

			if (!network.Allowed2Connect)
			{
				_log.Info("Not connecting - Connection to network '{0}' ({1}) is disabled", network, network.ConnectionState);
				return;
			}

			// The tray popup is closed and the status is set to ConnectionStarted before
			// CredentialsVM takes over, so the UI shows progress while credentials are gathered.
			App.SystemTray.CloseTrayPopup();
			StatusCode = EnumStatusCode.ConnectionStarted;
			CredentialsVM.Connect2Network(network, forceRequestCredentials, authMethod);
		}

		internal string GetConnectUser(CAccountData acctData)
		{
			var userTxt = new StringBuilder();

			if (acctData != null)
			{
				userTxt.Append((acctData.Username != null) ? acctData.Username.Value : string.Empty);
				userTxt.Append((acctData.Domain != null) ? "@" + acctData.Domain.Value : string.Empty);
			}

			return userTxt.ToString();
		}
		
		private void Disconnect(Network network)
		{
			// Must run on the UI thread. The tray popup is closed even when the checks below
			// return early.
			App.UiDispatcher.VerifyAccess();
			App.SystemTray.CloseTrayPopup();

			if (network == null)
			{
				_log.Info("Disconnect: network is null, disconnection cannot proceed");
				return;
			}

			if (HotNetwork != null)
			{
				_log.Info("Disconnect: HotNetwork is non-null, disconnection cannot proceed");
				return;
			}

			_log.Info("Disconnect - Network : {0} - MediaType : {1} - ConnectionState : {2}", network.NetworkName, network.MediaType, network.ConnectionState);

			// The conversion happens on the UI thread, so the SDK lambda captures a ready CNetwork
			// instead of reading the UI model.
			var cNetwork = _networkBroker.Convert(network);

			// Sets a placeholder Disconnecting state so the UI reacts at once, before the engine
			// reports anything.
			SetDummyConnectionState(network, ConnectionState.Disconnecting);

			// PushFrame runs a nested message loop, so the UI keeps painting while this method
			// does not return until the SDK call is done. The finally block ends that loop even if
			// Disconnect throws; without it the UI thread would stay in the loop.
			var frame = new DispatcherFrame();
			App.SdkDispatcher.BeginInvoke(DispatcherPriority.Send, new System.Action(() =>
			{
				try
				{
					if (_connectivityMgr.Disconnect(cNetwork, App.Cookie))
						_log.Info("Disconnect request sent to network : {0}.", cNetwork.NetworkName);
					else
					{
						_log.Info("Failed to disconnect to network : {0} ", cNetwork.NetworkName);
					}
				}
				catch (Exception ex)
				{
					_log.Error(ex);
				}
				finally
				{
					// Resume the whole UI machinery
					frame.Continue = false;
				}
			}));

			// Start the inner message loop for the business logic
			Dispatcher.PushFrame(frame);
		}

		/// <summary>
		/// Disconnect selected network
		/// </summary>
		/// <param name="param"></param>
		private void Disconnect(object param = null)
		{
			_log.Info("Executing Disconnect command");
			Disconnect(param == null ? SelectedNetwork : param as Network);
		}

		private bool CanDisconnect(object param = null)
		{
			Network network = param == null ? SelectedNetwork : param as Network;
			// Disconnecting is also blocked in prelogon mode, on top of the network's own
			// Allowed2Disconnect flag.
			return (!App.PrelogonMode) && network != null && network.Allowed2Disconnect;
		}

		/// <summary>
		/// Prefers the selected network if it can be disconnected, otherwise the first network
		/// FindNetwork returns with Allowed2Disconnect. It does nothing when neither exists.
		/// </summary>
		private void TrayDisconnect()
		{
			_log.Info("Executing TrayDisconnect command");
			Network network = SelectedNetwork;
			if (network != null && !network.Allowed2Disconnect)
			{
				network = null;
			}
			if (network == null)
			{
				network = FindNetwork(o => o.Allowed2Disconnect);
			}

			if (network != null)
			{
				Disconnect(network);
			}
		}

		/// <summary>
		/// Takes the first DSL network allowed to connect. If it is hidden, it is unhidden and
		/// moved to the front of both _networks and _topNetworks before connecting through the
		/// public Connect checks.
		/// </summary>
		private void DSLConnect()
		{
			var network = _dslNetworks.FirstOrDefault(o => o.Allowed2Connect);
			if (network != null)
			{
				if (network.IsHidden)
				{
					network.IsHidden = false;
					_hiddenNetworks.Remove(network);

					// Insert at top
					if (_networks.Count > 0)
					{
						_networks.Insert(0, network);
						_topNetworks.Insert(0, network);
					}
					else
					{
						_networks.Add(network);
						_topNetworks.Insert(0, network);
					}

					
					// Trims the top list back to three entries. For example, if it held A, B and
					// C, inserting the DSL network D gives D, A, B, C, and removing index 3 leaves
					// D, A, B.
					while (_topNetworks.Count > 3) // always keep top 3 networks;
						_topNetworks.RemoveAt(3);
				}
			}
			if (network != null)
			{
				Connect(network, AuthenticationMethod.Any);
			}
		}

		/// <summary>
		/// Disconnects the first DSL network that allows it; it does nothing if none does.
		/// </summary>
		private void DSLDisconnect()
		{
			var network = _dslNetworks.FirstOrDefault(o => o.Allowed2Disconnect);
			if (network != null)
			{
				Disconnect(network);
			}
		}


		/// <summary>
		/// Converts the network once for either UI. HasConnectionPrompt chooses an in-place prompt
		/// over the separate GISFailoverWindow.
		/// </summary>
		private void ShowAuthenticationFailover(Network network)
		{
			_log.Info("ShowAuthenticationFailoverDialog: Entering");
			
			var cNetwork = _networkBroker.Convert(network);

			if (HasConnectionPrompt)
			{
				ShowAuthenticationFailoverPrompt(network, cNetwork);
			}
			else
			{
				ShowAuthenticationFailoverWindow(network, cNetwork);
			}
		}

		private void ShowAuthenticationFailoverPrompt(Network network, CNetwork cNetwork)
		{
			var prompt = ConnectionPrompts.New(ConnectionPromptId.AuthenticationFailover, network.DisplayName);

			// One command serves every hyperlink; its parameter carries the chosen action. The
			// handler runs before prompt.Close, so the callback entry is removed first.
			var closeCommand = new RelayCommand((o) =>
				{
					OnAuthenticationFailover_Closed(network, cNetwork, (EnumFailoverAction)o);
					prompt.Close();
				});

			// The prompt must hold a hyperlink keyed by the name of each EnumFailoverAction value,
			// because each one is looked up and cast here.
			foreach (EnumFailoverAction action in Enum.GetValues(typeof(EnumFailoverAction)))
			{
				var hyperlink = (ConnectionPromptHyperlink)prompt[action.ToString()];
				hyperlink.Command = closeCommand;
				hyperlink.CommandParameter = action;
			}
			
			// Registering Close lets a later network update dismiss the prompt. Removing this
			// entry first also makes the user's choice be ignored.
			_networkUpdateCallbacks[network] = prompt.Close;

			prompt.Show();
		}

		private void ShowAuthenticationFailoverWindow(Network network, CNetwork cNetwork)
		{
			var prompt = ConnectionPrompts.New(ConnectionPromptId.AuthenticationFailover, network.DisplayName);

			var failoverWindow = new GISFailoverWindow(prompt);
			// Topmost follows the main window's HideWindowCompletely flag, so the dialog stays
			// visible when the main window is hidden.
			failoverWindow.Topmost = (_window != null) && _window.HideWindowCompletely;
			failoverWindow.SetWindowOwner(_window);
			_networkUpdateCallbacks[network] = failoverWindow.Close;

			failoverWindow.Closed += (sender, e) =>
				{
					// The chosen action is read from the window itself when it closes.
					OnAuthenticationFailover_Closed(network, cNetwork, ((GISFailoverWindow)sender).Action);
				};

			ShowDialogNonBlocking(failoverWindow);
		}

		private void OnAuthenticationFailover_Closed(
			Network network,
			CNetwork cNetwork,
			EnumFailoverAction action)
		{
			// Remove returns false when a network update already removed the entry and closed the
			// UI; in that case the user's choice is dropped.
			if (_networkUpdateCallbacks.Remove(network)) // Only if the network wasn't updated (at which case we already closed the window or message box)
			{
				App.SdkDispatcher.BeginInvoke((Action)(() =>
					{
						// The account lookup only provides the user text for the log lines below.
						var userName = cNetwork.Account;
						var acctData = _connectivityMgr.GetAccount(userName, App.Cookie);
						var domain = this.GetConnectUser(acctData);
						var authMeth = AuthenticationMethod.Any;

						// Cancel and Ignore return without connecting. Retry keeps any
						// authentication method, Manual switches to browser login, and any value
						// not listed here keeps Any.
						switch (action)
						{
							case EnumFailoverAction.Cancel:
								_log.Info("** Cancel request sent to network : {0} by user : {1}", cNetwork.NetworkName, domain);
								_connectivityMgr.CancelNewAuthenticationMethodRequest(cNetwork, App.Cookie);
								return;

							case EnumFailoverAction.Ignore:
								_connectivityMgr.RequestEngineState();
								return;

							case EnumFailoverAction.Retry:
								authMeth = AuthenticationMethod.Any;
								break;

							case EnumFailoverAction.Manual:
								authMeth = AuthenticationMethod.BrowserLogin;
								break;
						}

						// Invoke runs synchronously on the UI thread, so the LinkConnecting
						// placeholder state is set before the connect request is made.
						App.UiDispatcher.Invoke(SetDummyConnectionState, network, ConnectionState.LinkConnecting);
						if (_connectivityMgr.Connect(cNetwork, new CUserInfo { AccountName = cNetwork.Account }, App.Cookie, authMeth))
						{
							_log.Info("** Connect request sent to network : {0} by user : {1}", cNetwork.NetworkName, domain);
						}
						else
						{
							_log.Info("## Failed to Connect to : {0} by user : {1}", cNetwork.NetworkName, domain);
							// When the request cannot be sent, the connection is cancelled instead
							// of leaving the placeholder state in place.
							CancelConnection(cNetwork, false);
						}
					}));
			}
		}


		//
		// Connect SIM
		//

		private void InternalShowUnlockSIM(CDeviceInfo deviceInfo)
		{
			// The pending-detection message is shown only when the unlock dialog reports success;
			// the PUK dialog's result below is not used.
			bool showUnlockOk = SIMPinHelper.Instance.UnlockSIMDialog(_window, deviceInfo);
			if (showUnlockOk)
			{
				PopMsgMBNetworkDetectionPending();
			}
		}

		private void InternalShowUnPUKSIM(CDeviceInfo deviceInfo)
		{
			SIMPinHelper.Instance.UnPUKSIMDialog(_window, deviceInfo);
		}
		#endregion

		#region Window Management


		/// <summary>
		/// Shows the about window
		/// </summary>
		private void ShowAbout()
		{
			_log.Info("Executing ShowAbout command");
			// ShowDialog blocks, so _about is non-null only while the dialog is open. A second
			// call during that time brings the open dialog to the front instead of opening
			// another.
			if (_about == null)
			{
				_about = new About();
				_about.Owner = _window;
				_about.ShowDialog();
				_about = null;
			}
			else
			{
				UIHelpers.SetForegroundWindow(_about);
			}
		}

		internal void ShowActivationWindow()
		{
			switch (SystemMode)
			{
				case EnumMobilityServiceMode.ProfileCorruptOrNotFound:
				case EnumMobilityServiceMode.WebWizardRequired:
				case EnumMobilityServiceMode.DeviceUnregisteredDeactivated:
					ShowWelcomeScreen();
					break;
				case EnumMobilityServiceMode.UserSuspendedDeactivated:
					// The ACA progress is queried on the SDK thread, and the page is then chosen
					// back on the UI thread: EmailRequired shows the suspended page, and anything
					// else shows the welcome screen.
					App.SdkDispatcher.BeginInvoke(() =>
						{
							bool isSuspended = _utilityMgr.GetAcaProgress() == EnumACAProgress.EmailRequired;
							return App.UiDispatcher.BeginInvoke(isSuspended ? ShowUserSuspended : (Action)ShowWelcomeScreen);
						});
					break;
				case EnumMobilityServiceMode.AccountsUpdateInProgress:
					// The domain list is fetched on the SDK thread and handed to the UI thread for
					// the accounts-update page.
					App.SdkDispatcher.BeginInvoke(() =>
					{
						var domainList = _utilityMgr.GetAcaActivationDomainList();
						return App.UiDispatcher.BeginInvoke(ShowAcaAccountsUpdate, domainList);
					});
					break;

				case EnumMobilityServiceMode.AcaClientDeactivated:
					ShowAcaEmailVerified();
					break;
				case EnumMobilityServiceMode.ActivationInProgress:
					ShowWebWizard(WebWizardMode.ActivationInProgress);
					break;
				case EnumMobilityServiceMode.SWUpdateDuringActivation:
					ShowWebWizard(WebWizardMode.SWUpdateDuringActivation);
					break;
				// These modes, and any mode not listed, leave the activation window alone.
				case EnumMobilityServiceMode.Running:
				case EnumMobilityServiceMode.Resume:
				case EnumMobilityServiceMode.Suspend:
				case EnumMobilityServiceMode.SearchingForNetworks:
				case EnumMobilityServiceMode.Restarting:
					break;
			}
		}
		private void ShowWelcomeScreen()
		{
			// With useCallback false, an activation window that is already visible and not
			// minimized is only brought to the front, and its page is not changed. ShowWebWizard
			// and ShowActivationError pass true, so they always switch the page.
			ShowActivationWindow((o) => o.ShowWelcomeScreen(), useCallback: false);
		}

		private void ShowAcaMigrationSucceeded()
		{
			ShowActivationWindow((o) => o.ShowAcaSucceeded(), useCallback: false);
		}

		private void ShowAcaEmailInput(IList<String> domainList)
		{
			ShowActivationWindow((o) => o.ShowAcaEmailInput(domainList), useCallback: false);
		}

		private void ShowAcaAccountsUpdate(IList<String> domainList)
		{
			ShowActivationWindow((o) => o.ShowAcaAccountsUpdate(domainList), useCallback: false);
		}

		private void ShowAcaEmailVerified()
		{
			// The network lists are cleared before the email-verified page is shown.
			ClearNetworks(true);
			ShowActivationWindow((o) => o.ShowAcaEmailVerified(), useCallback: false);
		}

		internal void ShowWebWizard(WebWizardMode mode, string value = null)
		{
			ShowActivationWindow((o) => o.ShowWebWizard(mode, value), useCallback: true);
		}

		private void ShowUserSuspended()
		{
			ShowActivationWindow((o) => o.ShowAcaDeactivation(), useCallback: false);
		}

		private void ShowActivationError(string msg)
		{
			ShowActivationWindow((o) => o.ShowErrorMessage(true, msg), useCallback: true);
		}

		private void ShowActivationWindow(Action<ActivationWindow> callback, bool useCallback = false)
		{
			if (_activationWindow == null)
			{
				// The window is created once. Its Closed handler clears the field so the next call
				// creates a new one. The main window is hidden after the activation window is
				// shown.
				_activationWindow = new ActivationWindow();
				_activationWindow.Closed += ActivationWindow_Closed;
				_activationWindow.Topmost = (_window != null) && _window.HideWindowCompletely;
				_activationWindow.SetWindowOwner(_window);

				ShowDialogNonBlocking(_activationWindow);
				_window.Hide();
			}

			var activationWindow = _activationWindow;
			// Example: a window that is visible and in normal state with useCallback false is only
			// brought to the front; the same window minimized, or any call with useCallback true,
			// runs the callback first.
			if (activationWindow.IsVisible && activationWindow.WindowState != WindowState.Minimized && !useCallback)
			{
				_log.Info("Setting activation window to foreground");
				UIHelpers.SetForegroundWindow(activationWindow);
			}
			else
			{
				callback(activationWindow);
				UIHelpers.SetForegroundWindow(activationWindow);
			}
		}

		private void ActivationWindow_Closed(object sender, EventArgs e)
		{
			// The field is cleared only if it still refers to the window that is closing, so a
			// newer window stored in the field is kept.
			Interlocked.CompareExchange(ref _activationWindow, null, (ActivationWindow)sender);
		}		

		public void ShowMainWindow()
		{
			// In activation mode the request is sent to the activation flow, and the main window
			// is not shown.
			if (IsActivationMode)
			{
				ShowActivationWindow();
			}
			else
			{
				_log.Info("Executing ShowMainWindow command");
				_window.ShowWindow();
			}
		}

		private void TrayShowMoreNetworks()
		{
			_log.Info("Executing TrayShowMoreNetworks command");
			this.WindowMode = EnumWindowMode.Full;
			_window.ShowWindow();
			_window.RaiseShowFullNetworksEvent();
			// Records Full as the user's chosen mode after the switch.
			_userSelWindowMode = WindowMode;
		}

		internal void ShowDialWindow()
		{
			_log.Info("Executing ShowDialWindow command");

			try
			{
				if (this.OptionsVM.IsDialSupported)
				{
					if (_dialControl == null)
					{
						// The control is created once and reused. Only the window around it is
						// recreated after each close.
						_dialControl = new DialControl(isStandalone: true) { DataContext = this };
					}

					if (_dialControl != null)
					{
						if (_dialWindow == null)
						{
							// The Closed handler below removes the control from the old window, so
							// it has no parent and can be hosted again.
							Logic.Assert(_dialControl.Parent == null, "DialPage already has a parent");

							_dialWindow = new GlassWindow
							{
								Style = (Style)System.Windows.Application.Current.FindResource("CustomWindowChrome"),
								Background = Brushes.White,
								SizeToContent = SizeToContent.WidthAndHeight,
								Content = _dialControl,
								Topmost = _window.HideWindowCompletely
							};

							_dialWindow.Closed += (sender, e) =>
							{
								_dialWindow.Content = null;
								_dialWindow = null;
							};
							_dialWindow.Show();
						}

						UIHelpers.SetForegroundWindow(_dialWindow);
						_dialWindow.Activate();
					}
				}
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
		}

		internal void ShowHelpTopics(object param)
		{
			_log.Info("Executing ShowHelpTopics command");

			if (_helpDispatcher == null)
			{
				// Help runs on its own background dispatcher, created on first use.
				_helpDispatcher = DispatcherEx.Create("Help UI Thread", isForeground: false);
			}
			_helpDispatcher.Invoke(ShowHelpTopicsCallback, param);
		}

		private void ShowHelpTopicsCallback(object param)
		{
			if (_helpWindow == null)
			{
				// A hidden, zero-width window that stays off the taskbar and belongs to the help
				// thread. It is brought to the front before the help viewer opens, and its Closing
				// handler clears the field.
				_helpWindow = new Window
				             	{
				             		WindowStyle = WindowStyle.None,
				             		Visibility = System.Windows.Visibility.Hidden,
				             		ResizeMode = ResizeMode.NoResize,
				             		Width = 0,
				             		ShowInTaskbar = false,
				             		Topmost = _window.HideWindowCompletely,
				             		Background = null,
				             		Style = null,
				             		OverridesDefaultStyle = true
				             	};
				_helpWindow.Closing += (sender, e) =>
				{
					_helpWindow = null;
				};
				_helpWindow.Show();
			}

			try
			{
				UIHelpers.SetForegroundWindow(_helpWindow);
				_helpWindow.Activate();

				string helpFilePath = GetHelpFilePath();
				// A keyword is used only when a parameter is given; otherwise the help file opens
				// at its default page.
				string helpKeyWord = GetHelpFileKeyword(param, helpFilePath);

				Logic.Assert(File.Exists(helpFilePath), "Help file '{0}' does not exist", helpFilePath);
				_log.Info("Opening help file: '{0}'", helpFilePath);

				if (param != null)
					Help.ShowHelp(null, helpFilePath, HelpNavigator.KeywordIndex, helpKeyWord);
				else
					Help.ShowHelp(null, helpFilePath);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
		}

		/// <summary>
		/// Example: with Language "de-DE", it returns
		/// &lt;AssemblyDir&gt;\de-DE\Open_Mobile_Client_Help.chm if that file exists, otherwise
		/// &lt;AssemblyDir&gt;\en-US\Open_Mobile_Client_Help.chm, which is not checked for
		/// existence here.
		/// </summary>
		internal string GetHelpFilePath()
		{
			var assemblyDir = App.AssemblyDir;
			var helpPath = Path.Combine(assemblyDir, UISettings.Instance.Language);
			var helpFile = Path.Combine(helpPath, "Open_Mobile_Client_Help.chm");

			if (!File.Exists(helpFile))
			{
				helpPath = Path.Combine(assemblyDir, "en-US");
				helpFile = Path.Combine(helpPath, "Open_Mobile_Client_Help.chm");
			}
			return helpFile;
		}
		
		/// <summary>
		/// A null, empty or non-string parameter gives null. With the English help file the keyword
		/// is returned unchanged. Otherwise a known English keyword, matched regardless of case, is
		/// replaced by its localized string, with the original text as the fallback; an unknown
		/// keyword passes through unchanged.
		/// </summary>
		private string GetHelpFileKeyword(object param, string helpFilePath)
		{
			string helpKeyWord = param as string;
			if (string.IsNullOrEmpty(helpKeyWord))
				helpKeyWord = null;
			else
			{
				if (!Path.GetDirectoryName(helpFilePath).EndsWith("en-US", StringComparison.InvariantCultureIgnoreCase))
				{
					switch (helpKeyWord.ToLowerInvariant())
					{
						case "auto-connect":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_AutoConnect, helpKeyWord);
							break;
						case "connect before logon":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_ConnectBeforeLogon, helpKeyWord);
							break;
						case "connecting to a network":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_ConnectingToNetwork, helpKeyWord);
							break;
						case "disconnecting":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_Disconnecting, helpKeyWord);
							break;
						case "dial connections":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_DialConnections, helpKeyWord);
							break;
						case "dial properties":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_DialProperties, helpKeyWord);
							break;
						case "display preferences":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_DisplayPreferences, helpKeyWord);
							break;
						case "dsl device settings":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_DSLDeviceSettings, helpKeyWord);
							break;
						case "campus networks":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_CampusNetworks, helpKeyWord);
							break;
						case "limits and alerts":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_LimitsAndAlerts, helpKeyWord);
							break;
						case "login information":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_LoginInformation, helpKeyWord);
							break;
						case "mobile broadband device settings":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_MBDeviceSettings, helpKeyWord);
							break;
						case "personal networks":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_PersonalNetworks, helpKeyWord);
							break;
						case "quick launch":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_QuickLaunch, helpKeyWord);
							break;
						case "settings":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_Settings, helpKeyWord);
							break;
						case "sim card management":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_SimCardManagement, helpKeyWord);
							break;
						case "system tray icon":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_SystemTrayIcon, helpKeyWord);
							break;
						case "token management":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_TokenManagement, helpKeyWord);
							break;
						case "troubleshooting":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_Troubleshooting, helpKeyWord);
							break;
						case "updates to open mobile":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_Updates, helpKeyWord);
							break;
						case "usage tracking":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_UsageTracking, helpKeyWord);
							break;
						case "vpn connections":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_VpnConnections, helpKeyWord);
							break;
						case "wi-fi device settings":
							helpKeyWord = StringTable.Get(SRID.HelpKeyword_WiFiDeviceSettings, helpKeyWord);
							break;
					}
				}
			}
			return helpKeyWord;
		}

		internal void LaunchHelpEx()
		{
			_log.Info("Executing LaunchHelpEx command ({0})", HelpExFilename);

			try
			{
				// Process.Start opens HelpExFilename with its associated program; failures are
				// logged instead of being thrown.
				System.Diagnostics.Process.Start(HelpExFilename);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
		}
		#endregion
	}
}
