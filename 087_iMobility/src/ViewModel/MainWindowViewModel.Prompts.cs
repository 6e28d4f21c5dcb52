/*
 * Shows the extra input a connection attempt can need (Wi-Fi key, user consent, smart card PIN,
 * GTC token) and carries connectivity events from the SDK to the UI thread. Each kind of input has
 * an entry method that allows one open request at a time through its view-model field. It then
 * shows either an inline ConnectionPrompts prompt or a separate dialog window, depending on
 * HasConnectionPrompt. Both paths store a close delegate in _networkUpdateCallbacks under the
 * network, so other code can dismiss the request; whether that entry is still present on close
 * tells a user's answer apart from an external close. Incoming events are queued, read by a
 * background thread, filtered by SystemMode and timestamp on the UI thread, logged, and passed to
 * ProcessConnectivityEvent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Data;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.ConnectivitySDK;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using sydeTix.Util;
using iMobility.Brokers;
using iMobility.Model;
using iMobility.Resources;
using iMobility.Util;
using iMobility.View;
using WiFiSecurityKeyView=iMobility.View.SecurityKey;

namespace iMobility.ViewModel
{
	public partial class MainWindowViewModel : BaseWindowViewModel
	{
		#region Methods
		/// <summary>
		/// Any exception from Process.Start, such as a missing tutorial file, is logged and
		/// swallowed, so the caller never sees a failure.
		/// </summary>
		internal void ShowTutorial()
		{
			try
			{
				_log.Info("Showing tutorial: '{0}'", UIConfig.Instance.TutorialFilename);
				System.Diagnostics.Process.Start(UIConfig.Instance.TutorialFilename);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
		}
		#endregion // Methods
		
		#region PromptForConnection
		#region Display Prompts
		/// <summary>
		/// Queues ShowDialog on the dispatcher, so the caller returns before the modal loop starts
		/// and its own event handling is not held up by the open dialog.
		/// </summary>
		private void ShowDialogNonBlocking(Window window)
		{
			Dispatcher.BeginInvoke(w => w.ShowDialog(), window);
		}
		
		/// <summary>
		/// The toast closes by itself after 15 seconds; the message names the network that was
		/// dropped.
		/// </summary>
		private void ShowDisconnectDueToEthernetEnforcementDialog(Network network)
		{
			string title = StringTable.Get(SRID.Conn_Msg_EthernetEnfTitle, "Ethernet Enforcement");
			string message = GetNetworkStringResource(SRID.Conn_Msg_EthernetEnfMessage, network.NetworkName, "Ethernet cable was detected. Disconnected from {0}.");
			MessageBoxToast.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, TimeSpan.FromSeconds(15), false, null);
		}

		private void ShowWiFiKeyRequired(Network network)
		{
			// Returns when a key request is already open, so repeated requests for a key never
			// stack dialogs; _secKeyVM is cleared only when the prompt or window raises Closed.
			if (network == null || _secKeyVM != null) return;
			_secKeyVM = new WiFiSecurityKeyViewModel();
			var cNetwork = _networkBroker.Convert(network);
			string updateMessage = GetNetworkStringResource(SRID.NetworkKey_Label_HelpText, GetNetworkDisplayName(network), "The network '{0}' requires a network key (WEP or WPA key). Type the key, and then click Connect.");
			_secKeyVM.UpdateMessage = updateMessage;
			_secKeyVM.SecurityType = network.SecurityType;

			// The inline prompt and the separate window share the same _secKeyVM and the same
			// continue and cancel handlers.
			if (HasConnectionPrompt)
			{
				ShowWifiKeyPrompt(network, cNetwork);
				return;
			}
			ShowWifiKeyWindow(network, cNetwork);
		}

		/// <summary>
		/// Copies the view model's key into the prompt field and wires the prompt's events to the
		/// shared key handlers.
		/// </summary>
		private void ShowWifiKeyPrompt(Network network, CNetwork cNetwork)
		{
			var prompt = ConnectionPrompts.New(ConnectionPromptId.WifiKeyRequired, network.DisplayName);
			ConnectionPromptOption securityKey = prompt["SecurityKey"];
			securityKey.Value = _secKeyVM.SecurityKey;

			prompt.Closed += (sender, e) => { _secKeyVM = null; };
			prompt.Canceled += (sender, e) => OnWifiKey_Cancel(network, cNetwork);
			// Copies the typed key back into the view model and validates it; when the form is
			// invalid, e.Cancel keeps the prompt open and the field shows the view model's error
			// for "SecurityKey".
			prompt.Continuing += (sender, e) =>
			{							
				_secKeyVM.SecurityKey = (string)securityKey.Value;
				e.Cancel = !_secKeyVM.IsValidForm;
				securityKey.Error = _secKeyVM["SecurityKey"];
				if (!e.Cancel)
					OnWifiKey_Continue(network, cNetwork);
			};

			// Lets other code close this prompt for this network; a later request for the same
			// network overwrites the entry.
			_networkUpdateCallbacks[network] = prompt.Close;
			prompt.Show();
		}

		private void ShowWifiKeyWindow(Network network, CNetwork cNetwork)
		{
			// The dialog is topmost only when the main window is hidden completely, so it cannot
			// end up behind nothing visible.
			var window = new WiFiSecurityKeyView() { Topmost = _window != null && _window.HideWindowCompletely };

			window.Closed += (sender, e) => { _secKeyVM = null; };
			window.Closing += (sender, e) =>
			{
				// Remove returns true only if nothing else took the entry out first, meaning the
				// user closed the dialog; then AuthenticationAction decides between connect and
				// cancel.
				if (_networkUpdateCallbacks.Remove(network))
				{
					if (EnumAuthAction.ProceedToConnect == _secKeyVM.AuthenticationAction)
						OnWifiKey_Continue(network, cNetwork);
					else
						OnWifiKey_Cancel(network, cNetwork);
				}
				else
				{
					_log.Info("Wifi key window closed because of ConnectionState update: {0} -> {1}", cNetwork.ConnectionState, network.ConnectionState);
				}
			};
			window.DataContext = _secKeyVM;
			// Registers the window with the view model so the view model can close it.
			_secKeyVM.AddWindowToClose(window, true);
			UIHelpers.SetWindowOwner(window, _window);

			// The stored delegate lets state-change code close the dialog; that path removes the
			// entry first, so Closing only logs.
			_networkUpdateCallbacks[network] = window.Close;
			ShowDialogNonBlocking(window);
		}

		private void OnWifiKey_Continue(Network network, CNetwork cNetwork)
		{
			// Removing the entry first keeps the later Closing handler from running continue or
			// cancel a second time.
			_networkUpdateCallbacks.Remove(network);
			_connectionStatus.ConnectionStatusMessage = StringTable.Get(SRID.Conn_Msg_ConnectionStarted, "Connecting...");
			StatusCode = EnumStatusCode.ConnectionStarted;
			// Shows LinkConnecting in the UI right away, before the SDK reports a new state.
			SetDummyConnectionState(network, ConnectionState.LinkConnecting);
			// The encrypted key and key index are evaluated now on the UI thread, before Closed
			// can clear _secKeyVM; only the SetPresharedkey call runs later on the SDK dispatcher.
			App.SdkDispatcher.BeginInvoke((string encKey, int keyIndex) =>
				_connectivityMgr.SetPresharedkey(encKey, keyIndex),
				_connBroker.GetEncryptedKey(_secKeyVM.SecurityKey),
				_secKeyVM.KeyIndex);
		}

		/// <summary>
		/// Removes the callback, marks the status as cancelled, shows Disconnecting, and cancels
		/// the attempt on cNetwork.
		/// </summary>
		private void OnWifiKey_Cancel(Network network, CNetwork cNetwork)
		{
			_networkUpdateCallbacks.Remove(network);
			_connectionStatus.ConnectionStatusMessage = StringTable.Get(SRID.Conn_Msg_ConnectionCancelled, "Your connection to the Internet was cancelled.");
			SetStatusConnectionCancelled();
			SetDummyConnectionState(network, ConnectionState.Disconnecting);
			CancelConnection(cNetwork, true);
		}

		/// <param name="userMessage"> User consent message to show </param>
		private void AskUserConsent(Network network, string userMessage)
		{
			// While a consent request is open for the same network, a new non-empty, different
			// message updates it in place instead of opening a second one.
			if (network == null || _userConsentVM != null)
			{
				if (_userConsentVM != null && _userConsentVM.Network == network
					&& !string.IsNullOrEmpty(userMessage) && _userConsentVM.UserConsentMessage != userMessage)
				{
					_log.Info("AskUserContent: Network='{0}', Message='{1}'", network.NetworkName, userMessage);
					_userConsentVM.UserConsentMessage = userMessage;
				}
				return;
			}
			if (string.IsNullOrEmpty(userMessage))
			{
				_log.Error("AskUserConsent: userMessage not specified, using default.");
				// An empty message falls back to this fixed English question, and the fallback is
				// logged as an error.
				userMessage = @"Do you wish to proceed with connection?";
			}
			_log.Info("AskUserContent: Network='{0}', Message='{1}'", network.NetworkName, userMessage);

			_userConsentVM = new UserConsentVM() { Network = network, UserConsentMessage = userMessage };
			var cNetwork = _networkBroker.Convert(network);
			if (HasConnectionPrompt)
				AskUserConsentPrompt(network, cNetwork);
			else
				AskUserConsentWindow(network, cNetwork);
		}

		private void AskUserConsentPrompt(Network network, CNetwork cNetwork)
		{
			var prompt = ConnectionPrompts.New(ConnectionPromptId.UserConsentRequired, network.DisplayName);
			ConnectionPromptOption header = prompt["Header"];
			// Binds the header prefix to UserConsentMessage, so a message changed later by
			// AskUserConsent shows in the open prompt.
			BindingOperations.SetBinding(header, ConnectionPromptOption.PrefixProperty, new Binding { Source = _userConsentVM, Path = new PropertyPath("UserConsentMessage") });

			prompt.Closed += (sender, e) => { _userConsentVM = null; };
			prompt.Canceled += (sender, e) => OnAskUserConsent_Cancel(network, cNetwork);
			prompt.Continuing += (sender, e) => { OnAskUserConsent_Continue(network, cNetwork); };

			_networkUpdateCallbacks[network] = prompt.Close;
			prompt.Show();
		}

		private void AskUserConsentWindow(Network network, CNetwork cNetwork)
		{
			// Same window pattern as the Wi-Fi key dialog: Closing checks the callback entry, and
			// AuthenticationAction picks the outcome.
			var window = new AskUserConsent() { Topmost = _window != null && _window.HideWindowCompletely };
			window.Closed += (sender, e) => { _userConsentVM = null; };
			window.Closing += (sender, e) =>
			{
				if (_networkUpdateCallbacks.Remove(network))
				{
					if (EnumAuthAction.ProceedToConnect == _userConsentVM.AuthenticationAction)
						OnAskUserConsent_Continue(network, cNetwork);
					else
						OnAskUserConsent_Cancel(network, cNetwork);
				}
				else
				{
					_log.Info("AskUserContent: Closed because of ConnectionState update: {0} -> {1}", cNetwork.ConnectionState, network.ConnectionState);
				}
			};
			window.DataContext = _userConsentVM;
			_userConsentVM.AddWindowToClose(window, true);
			UIHelpers.SetWindowOwner(window, _window);

			_networkUpdateCallbacks[network] = window.Close;
			ShowDialogNonBlocking(window);
		}

		/// <summary>
		/// After updating the UI state, reports consent to the SDK on its own dispatcher.
		/// </summary>
		private void OnAskUserConsent_Continue(Network network, CNetwork cNetwork)
		{
			_networkUpdateCallbacks.Remove(network);
			_connectionStatus.ConnectionStatusMessage = StringTable.Get(SRID.Conn_Msg_ConnectionStarted, "Connecting...");
			StatusCode = EnumStatusCode.ConnectionStarted;
			SetDummyConnectionState(network, ConnectionState.LinkConnecting);
			App.SdkDispatcher.BeginInvoke(() => _connectivityMgr.SetUserConsent(true));
		}

		/// <summary>
		/// Cancels the attempt and also tells the SDK that consent was refused.
		/// </summary>
		private void OnAskUserConsent_Cancel(Network network, CNetwork cNetwork)
		{
			_connectionStatus.ConnectionStatusMessage = StringTable.Get(SRID.Conn_Msg_ConnectionCancelled, "Your connection to the Internet was cancelled.");
			SetStatusConnectionCancelled();
			SetDummyConnectionState(network, ConnectionState.Disconnecting);
			CancelConnection(cNetwork, false);
			App.SdkDispatcher.BeginInvoke(() => _connectivityMgr.SetUserConsent(false));
		}

		private void ShowWlanUserInputRequired(Network network, EnumWlanInputRequestType requestType, string message)
		{
			// Only GTC challenges and smart card PINs open a prompt; Unknown is just logged, and
			// any other value does nothing.
			switch (requestType)
			{
				case EnumWlanInputRequestType.GTCChallenge:
					ShowGenericTokenRequired(network, message);
					break;
				case EnumWlanInputRequestType.SmartCardPin:
					ShowSmartCardPinRequired(network, message);
					break;
				case EnumWlanInputRequestType.Unknown:
					_log.Info("Bad input irequest type");
					break;
			}
		}

		private void ShowSmartCardPinRequired(Network network, string user)
		{
			// Uses the same single-request rule as consent: an open PIN request for the same
			// network only takes over a new non-empty user name.
			if (network == null || _scPinPromptVM != null)
			{
				if (_scPinPromptVM != null && _scPinPromptVM.Network == network &&
					!string.IsNullOrEmpty(user) && _scPinPromptVM.UserName != user)
				{
					_scPinPromptVM.UserName = user;
				}
				return;
			}
			// An empty user name is logged but does not stop the prompt from opening.
			if (string.IsNullOrEmpty(user))
				_log.Error("ShowSmartCardPinRequired: user is null or empty.");

			_scPinPromptVM = new SmartCardPinPromptVM { Network = network, UserName = user };
			var cNetwork = _networkBroker.Convert(network);
			if (HasConnectionPrompt)
				ShowSmartCardPinRequiredPrompt(network, cNetwork);
			else
				ShowSmartCardPinRequiredWindow(network, cNetwork);
		}

		private void ShowSmartCardPinRequiredPrompt(Network network, CNetwork cNetwork)
		{
			var prompt = ConnectionPrompts.New(ConnectionPromptId.SmartCardPinRequired, network.DisplayName, _scPinPromptVM.UserName);
			ConnectionPromptOption header = prompt["Header"];
			ConnectionPromptOption pin = prompt["Pin"];
			// Starts the PIN field from the view model's current Pin.
			pin.Value = _scPinPromptVM.Pin;

			prompt.Closed += (sender, e) => { _scPinPromptVM = null; };
			prompt.Canceled += (sender, e) => OnSmartCardPin_Cancel(network, cNetwork);
			// Validates the typed PIN through the view model; an invalid form keeps the prompt
			// open and shows the "Pin" error.
			prompt.Continuing += (sender, e) =>
			{
				_scPinPromptVM.Pin = (string) pin.Value;
				e.Cancel = !_scPinPromptVM.IsValidForm;
				pin.Error = _scPinPromptVM["Pin"];
				if (!e.Cancel)
					OnSmartCardPin_Continue(network);
			};
			_networkUpdateCallbacks[network] = prompt.Close;
			prompt.Show();
		}

		private void ShowSmartCardPinRequiredWindow(Network network, CNetwork cNetwork)
		{
			// DataContext is set in the initializer, so the window binds to _scPinPromptVM before
			// it is registered and shown.
			var window = new SmartCardPinPromptView {DataContext = _scPinPromptVM, Topmost = _window != null && _window.HideWindowCompletely };
			
			window.Closed += (sender, e) => { _scPinPromptVM = null; };
			window.Closing += (sender, e) =>
			{
				// Same close rule as the other dialogs: a user close runs continue or cancel, and
				// an external close is only logged.
				if (_networkUpdateCallbacks.Remove(network))
				{
					if (EnumAuthAction.ProceedToConnect == _scPinPromptVM.AuthenticationAction)
						OnSmartCardPin_Continue(network);
					else
						OnSmartCardPin_Cancel(network, cNetwork);
				}
				else
				{
					_log.Info("Token prompt window closed because of ConnectionState update: {0} -> {1}", cNetwork.ConnectionState, network.ConnectionState);
				}
			};
			_scPinPromptVM.AddWindowToClose(window, true);
			UIHelpers.SetWindowOwner(window, _window);

			_networkUpdateCallbacks[network] = window.Close;
			ShowDialogNonBlocking(window);
		}

		/// <summary>
		/// Marks the status as cancelled, shows Disconnecting, and cancels the attempt on cNetwork.
		/// </summary>
		private void OnSmartCardPin_Cancel(Network network, CNetwork cNetwork)
		{
			_connectionStatus.ConnectionStatusMessage = StringTable.Get(SRID.Conn_Msg_ConnectionCancelled, "Your connection to the Internet was cancelled.");
			SetStatusConnectionCancelled();
			SetDummyConnectionState(network, ConnectionState.Disconnecting);
			CancelConnection(cNetwork, true);
		}

		private void OnSmartCardPin_Continue(Network network)
		{
			_connectionStatus.ConnectionStatusMessage = StringTable.Get(SRID.Conn_Msg_ConnectionStarted, "Connecting...");
			StatusCode = EnumStatusCode.ConnectionStarted;
			SetDummyConnectionState(network, ConnectionState.LinkConnecting);
			// Sends the PIN together with the user name and the SmartCardPin request type.
			SetUserResponse(_scPinPromptVM.Pin, _scPinPromptVM.UserName, EnumWlanInputRequestType.SmartCardPin);
		}

		private void ShowGenericTokenRequired(Network network, string serverMessage)
		{
			// An open token request for the same network takes over a new non-empty server
			// message, and the binding in the prompt path shows it.
			if (network == null || _tokenPromptVM != null)
			{
				if (_tokenPromptVM != null && _tokenPromptVM.Network == network &&
					!string.IsNullOrEmpty(serverMessage) && _tokenPromptVM.ServerMessage != serverMessage)
				{
					_tokenPromptVM.ServerMessage = serverMessage;
				}
				return;
			}
			// An empty server message is logged, but the prompt still opens.
			if (string.IsNullOrEmpty(serverMessage))
				_log.Error("ShowGenericTokenRequired: serverMessage is null or empty.");

			_tokenPromptVM = new TokenPromptVM() { Network = network, ServerMessage = serverMessage };
			var cNetwork = _networkBroker.Convert(network);
			if (HasConnectionPrompt)
				ShowGenericTokenRequiredPrompt(network, cNetwork);
			else
				ShowGenericTokenRequiredWindow(network, cNetwork);
		}

		private void ShowGenericTokenRequiredPrompt(Network network, CNetwork cNetwork)
		{
			var prompt = ConnectionPrompts.New(ConnectionPromptId.GenericTokenRequired, network.DisplayName);
			ConnectionPromptOption header = prompt["Header"];
			ConnectionPromptOption token = prompt["Token"];
			// Keeps the header prefix bound to ServerMessage so later challenge text replaces the
			// shown text.
			BindingOperations.SetBinding(header, ConnectionPromptOption.PrefixProperty, new Binding { Source=_tokenPromptVM, Path=new PropertyPath("ServerMessage") });			
			token.Value = _tokenPromptVM.Token;

			prompt.Closed += (sender, e) => { _tokenPromptVM = null; };
			prompt.Canceled += (sender, e) => OnGenericToken_Cancel(network, cNetwork);
			// Copies and validates the token; an invalid form keeps the prompt open with the
			// "Token" error shown.
			prompt.Continuing += (sender, e) =>
			{
				_tokenPromptVM.Token = (string)token.Value;
				e.Cancel = !_tokenPromptVM.IsValidForm;
				token.Error = _tokenPromptVM["Token"];
				if (!e.Cancel)
					OnGenericToken_Continue(network);
			};
			_networkUpdateCallbacks[network] = prompt.Close;
			prompt.Show();
		}

		private void ShowGenericTokenRequiredWindow(Network network, CNetwork cNetwork)
		{
			var window = new TokenPromptView {DataContext = _tokenPromptVM, Topmost = _window != null && _window.HideWindowCompletely };
			window.Closed += (sender, e) => { _tokenPromptVM = null; };
			// A user close runs continue or cancel according to AuthenticationAction; a close by
			// other code has already removed the entry and is only logged.
			window.Closing += (sender, e) =>
			{
				if (_networkUpdateCallbacks.Remove(network))
				{
					if (EnumAuthAction.ProceedToConnect == _tokenPromptVM.AuthenticationAction)
						OnGenericToken_Continue(network);
					else
						OnGenericToken_Cancel(network, cNetwork);
				}
				else
				{
					_log.Info("Token prompt window closed because of ConnectionState update: {0} -> {1}", cNetwork.ConnectionState, network.ConnectionState);
				}
			};
			_tokenPromptVM.AddWindowToClose(window, true);
			UIHelpers.SetWindowOwner(window, _window);
			
			_networkUpdateCallbacks[network] = window.Close;
			ShowDialogNonBlocking(window);
		}

		private void OnGenericToken_Cancel(Network network, CNetwork cNetwork)
		{
			_connectionStatus.ConnectionStatusMessage = StringTable.Get(SRID.Conn_Msg_ConnectionCancelled, "Your connection to the Internet was cancelled.");
			SetStatusConnectionCancelled();
			SetDummyConnectionState(network, ConnectionState.Disconnecting);
			CancelConnection(cNetwork, true);
		}

		private void OnGenericToken_Continue(Network network)
		{
			_connectionStatus.ConnectionStatusMessage = StringTable.Get(SRID.Conn_Msg_ConnectionStarted, "Connecting...");
			StatusCode = EnumStatusCode.ConnectionStarted;
			SetDummyConnectionState(network, ConnectionState.LinkConnecting);
			// Sends the token together with the server message it answers and the GTCChallenge
			// request type.
			SetUserResponse(_tokenPromptVM.Token, _tokenPromptVM.ServerMessage, EnumWlanInputRequestType.GTCChallenge);
		}

		/// <summary>
		/// Being static, it reaches only static members; the arguments are captured by the lambda
		/// and passed to SetUserResponse on the SDK dispatcher thread.
		/// </summary>
		private static void SetUserResponse(string token, string serverMessage, EnumWlanInputRequestType inputRequestType)
		{
			App.SdkDispatcher.BeginInvoke(() =>
				_connectivityMgr.SetUserResponse(token, serverMessage, inputRequestType));
		}

		#endregion Display Prompts

		private void GeneratePasscode()
		{
			_log.Info("Executing GeneratePasscode command");
			// Reuses one passcode window; Closed clears the field, so the next call after a close
			// creates a new window.
			if (_generatePasscodeWindow == null)
			{
				_generatePasscodeWindow = new GeneratePasscode {DataContext = new TokenAuthenticationVM(true /*isPasscode*/)};
				_generatePasscodeWindow.Closed += (sender, e) => { _generatePasscodeWindow = null;};
			}
			// Shown without blocking, then brought to the foreground, so a second call only brings
			// the open window forward.
			_generatePasscodeWindow.Show();
			UIHelpers.SetForegroundWindow(_generatePasscodeWindow);
		}
		#endregion

		#region Connection Event Handling
		public event EventHandler UpdateProcessed;

		/// <summary>
		/// Builds one log line with the caption, the network count, the hot network, warm networks
		/// (not disconnected, not hot) and cold networks (disconnected).
		/// </summary>
		private static void LogEngineState(CConnectivityEventArg arg)
		{
			// Example: four networks, hot "A", "B" connecting, "C" and "D" disconnected, give
			// "<caption> `Count=4<hot A> `Warm=[B(...)] `Cold=[C, D]".
			var str = new StringBuilder(arg.ShortCaption).Append(" `Count=").Append(arg.AvailableNetworks.Count);
			HotNetwork hot = arg.ActiveNetworks.HotNetwork;
			#region Log HotNetwork
			{
				if (hot != null)
				{
					CNetwork hotClient = arg.AvailableNetworks.FirstOrDefault(o => o.UniqueNetworkId == hot.UniqueNetworkId);
					if (hotClient == null)
					{
						// A hot network missing from AvailableNetworks is reported through
						// Logic.Fail and logged through its own ToString.
						Logic.Fail("Could not find HotNetwork '{0}' in AvailableNetworks", hot.NetworkName);
						str.Append(hot);
					}
					else
					{
						// The hot entry and its entry in the available list should agree on
						// ConnectionState; a mismatch is reported, and logging goes on.
						Logic.Assert(hot.ConnectionState == hotClient.ConnectionState, "ConnectionState mismatch ({0}) : {1} != {2}", hot.NetworkName, hot.ConnectionState, hotClient.ConnectionState);
						str.Append(hot.ToString(FormatNetworkInfo(hotClient)));
					}
				}
			}
			#endregion

			// The hot network is left out of the warm list, so it never shows up twice.
			var warmNetworks = arg.AvailableNetworks.FindAll(o => o.ConnectionState != ConnectionState.Disconnected
				&& (hot == null || !hot.UniqueNetworkId.Equals(o.UniqueNetworkId)));
			if (warmNetworks.Count > 0)
			{
				#region Warm Networks
				str.Append(" `Warm=[");
				foreach (CNetwork warm in warmNetworks)
					str.Append(FormatNetworkInfo(warm)).Append(", ");
				// Removes the trailing ", " after the last warm entry.
				str.Length -= ", ".Length;
				str.Append(']');
				#endregion
			}
			var coldNetworks = arg.AvailableNetworks.FindAll(o => o.ConnectionState == ConnectionState.Disconnected);
			{
				#region Cold Networks
				// The Cold list is always written, even as "[]"; Warm is written only when it has
				// entries.
				str.Append(" `Cold=[");
				if (coldNetworks.Count > 0)
				{
					foreach (CNetwork cold in coldNetworks)
						str.Append(FormatNetworkInfo(cold)).Append(", ");
					str.Length -= ", ".Length;
				}
				str.Append(']');
				#endregion

				_log.Info(str.ToString());
			}
		}


		/// <summary>
		/// Formats the name, optional values in angle brackets, and the state when not
		/// disconnected; for example, Wi-Fi "Home" with 3 bars, OCN 2 and state Connected gives
		/// "Home&lt;3:2&gt;(Connected)".
		/// </summary>
		private static string FormatNetworkInfo(CNetwork network)
		{
			List<object> vals = new List<object>();
			switch(network.MediaType)
			{
				case EnumMediaType.MobileData:
					vals.Add(network.SignalStrengthBars);
					vals.Add(network.RoamingStatus);
					break;
				case EnumMediaType.WiFi:
					// For Wi-Fi, bars and OCN are logged when OCN is non-negative; otherwise bars
					// only if above zero, so a network with neither shows just its name.
					if (network.OCN >= 0)
					{
						vals.Add(network.SignalStrengthBars);
						vals.Add(network.OCN);
					}
					else if (network.SignalStrengthBars > 0)
						vals.Add(network.SignalStrengthBars);
					break;
			}
			StringBuilder str = new StringBuilder(network.NetworkName);
			if (vals.Count > 0)
			{
				str.Append('<');
				foreach (var val in vals)
					str.Append(val).Append(':');
				// Removes the trailing ':' after the last value.
				--str.Length;
				str.Append('>');
			}
			if (ConnectionState.Disconnected != network.ConnectionState)
				str.Append('(').Append(network.ConnectionState).Append(')');
			return str.ToString();
		}

		private void ConnectionEventHandler(CConnectivityEventArg arg)
		{
			// An event with a lower ID than the last one is logged as out of order but is still
			// queued, and _lastEventId moves to it anyway.
			if (arg.ID - _lastEventId < 0)
				_log.Error("WARNING : Connectivity Event out of sequence CurrentEvent : {0} -- LastEvent : {1}",
					arg.ID, _lastEventId);
			_lastEventId = arg.ID;
			_eventQueue.Enqueue(arg);
			// One Release per Enqueue keeps the signal count equal to the queued events, so each
			// WaitOne in the processing loop matches one Dequeue.
			_eventQueueSignal.Release();
		}

		private void InitConnectionEventHandler()
		{
			// Only one processing thread may exist; a second call trips the assertion.
			Logic.Assert(_eventProcessor == null, "_eventProcessor is not null");
			_eventProcessor = ManagedThread.CreateThread("Connection Event Handler", ConnectionEventHandlerProc);
			// A background thread, so the endless loop does not keep the process alive at
			// shutdown.
			_eventProcessor.IsBackground = true;
			_eventProcessor.Start();
		}
	
		private void ConnectionEventHandlerProc()
		{
			// Never exits; blocks until an event is signalled.
			while (true)
			{
				_eventQueueSignal.WaitOne();
				var evt = (CConnectivityEventArg) _eventQueue.Dequeue();
				// Invoke waits for ProcessUpdate, so events are handled one at a time on the UI
				// thread in queue order.
				App.UiDispatcher.Invoke<CConnectivityEventArg>(ProcessUpdate, evt);
			}
		}

		private void ProcessUpdate(CConnectivityEventArg arg)
		{
			// While suspended, the mode goes back to Running only after a resume and a non-stale
			// event; while resuming or searching, any non-stale event is enough.
			switch (SystemMode)
			{
				case EnumMobilityServiceMode.Suspend:
					if (_window.HasResumeOccurred() && !_window.IsStaleTimeStamp(arg.TimeStamp))
						SystemMode = EnumMobilityServiceMode.Running;
					break;
				case EnumMobilityServiceMode.Resume:
				case EnumMobilityServiceMode.SearchingForNetworks:
					if (!_window.IsStaleTimeStamp(arg.TimeStamp))
						// once the first current event arrives, flag it as processed by setting
						// SystemMode to Running
						SystemMode = EnumMobilityServiceMode.Running;
					break;
			}

			// Events that are stale, or that arrive while the mode is not Running, are logged and
			// dropped without reaching ProcessConnectivityEvent.
			if (SystemMode != EnumMobilityServiceMode.Running || _window.IsStaleTimeStamp(arg.TimeStamp))
			{
				_log.Info("ConnectionEventHandler: Ignoring event '{0}'; SystemMode={1}, TimeStamp={2}", arg.ShortCaption, SystemMode, arg.TimeStamp.ToLocalTime());
				return;
			}
			LogEngineState(arg);
			ProcessConnectivityEvent(arg);
		}

		#endregion Connection Event Handling
	}
}
