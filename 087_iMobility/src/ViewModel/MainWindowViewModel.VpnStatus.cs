/*
 * Keeps the view model's network collections in step with each connectivity snapshot, turns
 * per-network state changes into one toast, and drives the VPN status display.
 * StartPluginCommunication attaches a one-shot handler to VPNHelper.Instance.Updated; its first
 * call swaps in VPNTunnelMessage and records the VPN state quietly. Each later update is mapped by
 * message code onto UpdateVPNConnectStatus, which stores the state, logs new text and may show the
 * status dialog. Callbacks in _networkUpdateCallbacks fire once per network, either when its state
 * updates or when it disappears. Debug-only members check collection consistency and offer a test
 * menu.
 */
using iMobility.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using iMobility.Resources;
using System.Diagnostics;
using drawing = System.Drawing;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using iMobility.Util;
using System.Net.NetworkInformation;
using sydeTix.EPcmdHelper;
using sydeTix.PluginConstants;
using System.Windows.Controls;
using sydeTix.Logger;
using iMobility.View;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Media;
using sydeTix.Presentation.ComponentModel;
using System.Windows.Threading;
using System.Security.Principal;
using sydeTix.galroLor;
using ReturnCodes = sydeTix.PluginConstants.PluginDefs.ReturnCodes;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
	public partial class MainWindowViewModel : BaseWindowViewModel
	{
		#region Methods

		#region Excess Code
		/// <summary>
		/// Splits the snapshot by IsHidden, syncs the four collections, then retires every network
		/// still in _networksByUid that the snapshot lacks (compared with Network's own equality).
		/// Example: the map holds A, B and C and the snapshot holds A and C, so B is marked
		/// Disconnected, its pending callback fires, it leaves the map, and if B was selected the
		/// selection becomes null.
		/// </summary>
		private void SyncNetworks(List<Network> availableNetworks)
		{
			// Captured before the collections are synced so the final assignment can restore it.
			var savedSelectedNetwork = this.SelectedNetwork;
			var removedNetworks = new List<Network>();
			var hiddenNetworks = new List<Network>();
			var visibleNetworks = new List<Network>();
			// Taken from the full snapshot, so a hidden DSL network lands in both _hiddenNetworks
			// and _dslNetworks.
			var dslNetworks = availableNetworks.FindAll(o => o.MediaType == EnumMediaType.DSL);

			// Each network goes into exactly one of the two lists.
			availableNetworks.ForEach(o => (o.IsHidden ? hiddenNetworks : visibleNetworks).Add(o));
			_hiddenNetworks.Sync(hiddenNetworks);
			_networks.Sync(visibleNetworks);
			// _topNetworks receives the same visible list as _networks; the debug sanity test
			// expects it to end up with at most three entries.
			_topNetworks.Sync(visibleNetworks);
			_dslNetworks.Sync(dslNetworks);

			// Delete any network which has disappeared since the last connectivity event.
			removedNetworks.AddRange(_networksByUid.Values.Except(availableNetworks));
			// Iterating a separate list lets entries be removed from _networksByUid inside the
			// loop without modifying the dictionary being enumerated.
			foreach (var network in removedNetworks)
			{
				// Set before the callback runs so the callback sees the network's final state.
				network.ConnectionState = ConnectionState.Disconnected;
				ProcessUpdateCallback(network);
				_networksByUid.Remove(network.UniqueNetworkId);
				// Only the exact selected instance clears the selection.
				if (ReferenceEquals(network, savedSelectedNetwork))
					savedSelectedNetwork = null;
			}

			// If the selected network was removed, the selection is cleared.
			SelectedNetwork = savedSelectedNetwork;
		}

		/// <summary>
		/// Builds one toast from every network whose state changed, then fires that network's
		/// pending callback. The INR text wins when non-null; otherwise the generic state text is
		/// used. A message already contained in the text built so far is skipped, so two networks
		/// both yielding "Disconnected from X" produce one line.
		/// </summary>
		private void ProcessConnectionStates(List<Network> availableNetworks, ConnectionMessageHelper cmh)
		{
			var messageBuilder = new StringBuilder();
			// The first message goes in bare; after any non-null message the format gains a
			// leading newline, so lines are separated without a leading blank.
			var messageFormat = "{0}";

			// Produce connection status messages and update the progress bar.
			foreach (var net in availableNetworks)
			{
				if (!net.HasConnectionStateUpdated)
					continue;

				string message = INRUtil.GetINRStateMessage(net.OCN, net.ConnectionState) ?? GetConnectionStateMessage(net);
				if (message != null)
				{
					if (messageBuilder.Length == 0 || !messageBuilder.ToString().Contains(message))
						messageBuilder.AppendFormat(messageFormat, message);

					messageFormat = "\n{0}";
				}

				// Runs even when no message was produced for this network.
				ProcessUpdateCallback(net);
			}

			// No toast is raised when no updated network produced text.
			if (messageBuilder.Length > 0)
			{
				cmh.ConnectionMessage(messageBuilder.ToString(), ConnectionMessageType.Toast);
			}
		}

		/// <summary>
		/// Removing the entry before invoking makes each callback one-shot, and a callback that
		/// registers a new one for the same network does not have it deleted afterwards.
		/// </summary>
		private void ProcessUpdateCallback(Network network)
		{
			Action callback;

			if (_networkUpdateCallbacks.TryGetValue (network, out callback))
			{
				_networkUpdateCallbacks.Remove (network);

				callback ();
			}
		}

		/// <summary>
		/// Maps the state to localized text, mostly with the display name filled into {0}. It
		/// returns null for Blocked, AdhocNetworkFormed, Connected while
		/// ConnectedToInternetViaNetwork is true, and any state reaching the default branch; null
		/// means the network adds no line to the toast.
		/// </summary>
		private string GetConnectionStateMessage(Network network)
		{
			string message = null;
			string networkName = GetNetworkDisplayName(network);
			ConnectionState connectionState = network.ConnectionState;

			switch (connectionState)
			{
			case ConnectionState.Disconnected:
				message = GetNetworkStringResource(SRID.Conn_Msg_Disconnected, networkName, "Disconnected from {0}");
				break;

			case ConnectionState.LinkConnecting:
				message = GetNetworkStringResource(SRID.Conn_Msg_LinkConnecting, networkName, "Associating to the {0} network");
				break;

			case ConnectionState.LinkSensed:
				message = GetNetworkStringResource(SRID.Conn_Msg_LinkSensed, networkName, "Identifying {0} network.");
				break;

			case ConnectionState.AcquiringIP:
				message = StringTable.Get(SRID.Conn_Msg_AcquiringIP, "Acquiring network address...");
				break;

			case ConnectionState.LinkLocal:
				message = StringTable.Get(SRID.Conn_Msg_LinkLocal, "Limited connectivity.");
				break;

			case ConnectionState.CheckingAmIOn:
				message = GetNetworkStringResource(SRID.Conn_Msg_CheckingAmIOn, networkName, "Detecting Internet on {0} network");
				break;

			case ConnectionState.LinkConnected:
				message = GetNetworkStringResource(SRID.Conn_Msg_LinkConnected, networkName, "Associated to {0} network.");
				break;
			case ConnectionState.Authenticating:
				message = GetNetworkStringResource(SRID.Conn_Msg_Authenticating, networkName, "Logging into {0}");
				break;

			case ConnectionState.DetectingVenue:
				message = GetNetworkStringResource(SRID.Conn_Msg_DetectingVenue, networkName, "Detecting if {0} is part of your Intranet");
				break;

			case ConnectionState.Connected:
				if (!ConnectedToInternetViaNetwork)
					message = StringTable.Get(SRID.Conn_Msg_Connected, "You are now connected to the Internet.");
				break;

			case ConnectionState.Disconnecting:
				message = GetNetworkStringResource(SRID.Conn_Msg_Disconnecting, networkName, "Disconnecting from {0}.");
				break;

			case ConnectionState.LoggingOff:
				message = GetNetworkStringResource(SRID.Conn_Msg_LoggingOff, networkName, "Logging off from {0}.");
				break;

			case ConnectionState.LinkDisconnecting:
				message = GetNetworkStringResource(SRID.Conn_Msg_LinkDisconnecting, networkName, "Disassociating from {0} network");
				break;

			case ConnectionState.LoggedOff:
				message = GetNetworkStringResource(SRID.Conn_Msg_LoggedOff, networkName, "Disconnected from {0}.");
				break;

			case ConnectionState.Blocked:
				break;

			case ConnectionState.AdhocNetworkFormed:
				break;

			// After Logic.Fail the message stays null.
			default:
				Logic.Fail("ProcessConnectionStates: Unhandled ConnectionState '{0}'", connectionState);
				break;
			}

			return message;
		}

		/// <summary>
		/// Only this class changes it, through UpdateVPNConnectStatus and ClearVPNConnectStatus.
		/// </summary>
		public VpnConnectionState VpnConnectionState
		{
			get
			{
				return _vpnConnectionState;
			}
			private set
			{
				SetValue (ref _vpnConnectionState, value, "VpnConnectionState");
			}
		}
		#endregion

		/// <summary>
		/// Returns true only when ExecuteEPCmd returns 0 without throwing. A nonzero code is logged
		/// at info level and yields false; an exception is logged, the output is set to empty and
		/// false is returned.
		/// </summary>
		private bool EPCmd(string command, out string outputstr)
		{
			int returnCode = 0;

			try
			{
				returnCode = Utils.ExecuteEPCmd(command, out outputstr);
				if (returnCode != 0)
					_log.Info("EPCmd \"{0}\" returned error code {1}", command, returnCode);
			}
			catch (Exception exc)
			{
				_log.Error(exc);
				outputstr = string.Empty;
				return false;
			}

			return returnCode == 0;
		}


		/// <summary>
		/// The handler is attached before the VPN cache is invalidated, so any Updated raised from
		/// that point on reaches it.
		/// </summary>
		public void StartPluginCommunication()
		{
			CBLHelper.InvalidateCache();
			VPNHelper.Instance.Updated += InitVpnConnectionState;
			VPNHelper.InvalidateCache();
			InitEventActions();
		}

		/// <summary>
		/// Runs for the first update only: it detaches itself, routes later updates to
		/// VPNTunnelMessage, and records the current state with initializing set, which stores and
		/// logs it but shows no dialog.
		/// </summary>
		private void InitVpnConnectionState(object sender, EventArgs e)
		{
			VPNHelper.Instance.Updated -= InitVpnConnectionState;
			VPNHelper.Instance.Updated += VPNTunnelMessage;
			UpdateVPNConnectStatus(initializing: true);
		}

		/// <summary>
		/// Sends the UI startup notification to the Agent on the SDK dispatcher.
		/// </summary>
		public void InitEventActions()
		{
			// BeginInvoke queues the work and returns at once; the caller does not wait for the
			// message to be sent.
			App.SdkDispatcher.BeginInvoke(() => DoInitEventActions());
		}

		/// <summary>
		/// Only send the listen barrier message if it has not been sent previously by the current instance of the UI
		/// (If the UI was shut down, this message needs to be sent again to the Agent)
		/// </summary>
		private void DoInitEventActions()
		{
			// Proceeds only when EventActionsInitialized parses as true. If iMobilityProcessId
			// already equals this process's id, the message was sent by this process and nothing
			// happens. Otherwise the message is sent and, on success, the id is stored. Example:
			// stored id 1200, current process 3400, so the message is sent and 3400 is recorded; a
			// repeat call in process 3400 then returns early.
			bool atLeastOneMessageSentSuccessfully;
			var blinitializedString = Utils.GetBusVariableValue("EventActionsInitialized", true);

			if (bool.TryParse(blinitializedString, out atLeastOneMessageSentSuccessfully))
			{
				if (atLeastOneMessageSentSuccessfully)
				{
					int uiProcessId;
					if(int.TryParse(Utils.GetBusVariableValue("iMobilityProcessId", true), out uiProcessId) && App.ProcessId==uiProcessId)
					{
                        _log.Info("MsgUIOnStartup has already been sent");
						return;
					}
					
					// On failure the id is not stored, so a later call tries again.
					if (!Utils.SendEPMessage("UI.MsgUIOnStartup"))
					{
                        _log.Info("MsgUIOnStartup failed");
						return;
					}
						
					Utils.SetBusVariable(new BusVariable( "iMobilityProcessId", App.ProcessId.ToString()), true);

				}
			}
		}

		#region VPNConnectionStatus

		/// <summary>
		/// Gated by the monitoringenabled bus variable: empty or missing shows the dialog, "true"
		/// (any case) shows it, "false" suppresses it, and anything else calls Logic.Fail and shows
		/// nothing. closeWhenSafe is true only when the Close button is requested.
		/// </summary>
		private void ShowVpnStatusDialog(string title, string message, MessageBoxImage icon,
			ConnectionStatusButton buttonEnabled, TimeSpan lifetime)
		{
			string monitoringbussetting = Utils.GetBusVariableValue("monitoringenabled", false);
			if (!string.IsNullOrEmpty(monitoringbussetting))
			{
				bool mon_on;
				if (!bool.TryParse(monitoringbussetting, out mon_on))
				{
					Logic.Fail("VPN Monitoring not set correctly.");
					return;
				}

				if (!mon_on)
					return;
			}
			bool closeWhenSafe = buttonEnabled == ConnectionStatusButton.Close;
			_vpnStatus.Show(title, message, icon, buttonEnabled, closeWhenSafe, lifetime: lifetime);
		}


		private void HideVpnStatusDialog()
		{
			_vpnStatus.Hide();
		}

		/// <summary>
		/// Because the stored state becomes Disconnected here, a later UpdateVPNConnectStatus that
		/// reads Disconnected with no error text returns early and shows nothing.
		/// </summary>
		private void ClearVPNConnectStatus()
		{
			VpnConnectionState = Util.VpnConnectionState.Disconnected;
			HideVpnStatusDialog();
		}

		/// <summary>
		/// Reads the helper's state, updates the property and progress, picks text, button and
		/// lifetime for that state, overrides the text and icon with any error, logs text that
		/// differs from the last logged message, and finally may show the dialog.
		/// </summary>
		private void UpdateVPNConnectStatus(string errorMessage = null, bool initializing = false)
		{
			VpnConnectionState newstatus = VPNHelper.Instance.ConnectionState;
			// Without error text an unchanged state does nothing; error text always goes through
			// even when the state is unchanged.
			if (string.IsNullOrEmpty(errorMessage) && _vpnConnectionState == newstatus)
				return;

			VpnConnectionState = newstatus;
			ConnectionDetailsVM.UpdateProgress();

			var newMessage = default (string);
			var messageIcon = MessageBoxImage.Information;
			var buttonEnabled = ConnectionStatusButton.Close;
			// Stays zero for Connecting and Disconnecting; only Connected and Disconnected receive
			// _vpnStatusTimeout and the OK button.
			var lifetime = default(TimeSpan);

			switch (newstatus)
			{
			case Util.VpnConnectionState.Connected:
				newMessage = StringTable.Get(SRID.VPN_Msg_Connected, "VPN Connected");
				buttonEnabled = ConnectionStatusButton.OK;
				lifetime = _vpnStatusTimeout;
				break;

			case Util.VpnConnectionState.Connecting:
				newMessage = StringTable.Get(SRID.VPN_Msg_Connecting, "VPN Connecting");
				break;

			case Util.VpnConnectionState.Disconnected:
				newMessage = StringTable.Get(SRID.VPN_Msg_Disconnected, "VPN Disconnected");
				buttonEnabled = ConnectionStatusButton.OK;
				lifetime = _vpnStatusTimeout;
				break;

			case Util.VpnConnectionState.Disconnecting:
				newMessage = StringTable.Get(SRID.VPN_Msg_Disconnecting, "VPN Disconnecting");
				break;
			}

			// All errors generated during the process will be displayed using an MsgBox
			if (!String.IsNullOrEmpty (errorMessage))
			{
				newMessage = errorMessage;
				messageIcon = MessageBoxImage.Error;

				// An error keeps a zero lifetime and the Close button for transitional states.
				// Example: Connected plus an error gives the error icon, OK and _vpnErrorTimeout;
				// Connecting plus an error gives the error icon, Close and zero.
				if (lifetime != TimeSpan.Zero)
				{
					lifetime = _vpnErrorTimeout;
				}
			}

			// Null when the state matches none of the four cases and there is no error text.
			if (newMessage != null)
			{
				if (_lastVpnMessageLogged != newMessage)
				{
					// The assignment inside the call updates _lastVpnMessageLogged, so identical
					// consecutive text is logged once.
					ConnectionDetailsVM.Instance.LogSessionDetails (_lastVpnMessageLogged = newMessage);
				}

				// Without error text the dialog is skipped during initialization or when
				// HasStatusBar is set; error text always reaches ShowVpnStatusDialog, which may
				// still suppress it.
				if ((initializing || HasStatusBar) && errorMessage == null)
					return;

				ShowVpnStatusDialog (StringTable.Get(SRID.VPN_Msg_StatusTitle, "VPN Status"),
					newMessage, messageIcon, buttonEnabled, lifetime);
			}
		}

		/*
			Summary: Event handler to Update UI. Called when VPNTunnelMessage event is set from ClientPlugin.
			 			
		 */
		private void VPNTunnelMessage(object sender, EventArgs e)
		{
			// The code is read once, then dispatched. Success and progress codes, plus
			// Vpn_Unknown, pass no error, so only a state change can show anything. Failure codes
			// pass localized error text, which forces the dialog. The no-Internet, no-credentials,
			// connect-failed and token-failure codes also close the VPN credentials dialog. Any
			// exception is logged, reported and the dialog hidden.
			var messageCode = VPNHelper.Instance.VpnMessageCode;
			
			try
			{
				switch (messageCode)
				{
				case ReturnCodes.Vpn_Success:
				case ReturnCodes.Vpn_Start_Connecting:
				case ReturnCodes.Vpn_Connect_Success:
				case ReturnCodes.Vpn_Disconnect_Success:
					{
						// Update UI to connected or disconnected
						// checks the connected or disconnected state and updates the VPN panel (on the top)
					    UpdateVPNConnectStatus();
					    break;
					}
				case ReturnCodes.Vpn_ConnectFailedNoInternet:
					{
						UpdateVPNConnectStatus(StringTable.Get(SRID.VPN_Msg_ConnectFailedNoInternet, "VPN connection failed, no Internet connection"));
					    CloseVpnCredentialsDialog();
					    break;
					}
				case ReturnCodes.Vpn_NoCredentialsConnectFailed:
					{
						UpdateVPNConnectStatus(StringTable.Get(SRID.VPN_Msg_ConnectFailedNoCredentials, "VPN connection failed, credentials are not available."));
					    CloseVpnCredentialsDialog();
					    break;
					}
				case ReturnCodes.Vpn_DisconnectFailed:
					{
						UpdateVPNConnectStatus(StringTable.Get(SRID.VPN_Msg_DisconnectFailed, "VPN disconnect failed."));
						break;
					}
				case ReturnCodes.Vpn_ConnectFailed:
					{
						UpdateVPNConnectStatus(StringTable.Get(SRID.VPN_Msg_ConnectFailed, "VPN connection failed"));
				        CloseVpnCredentialsDialog();
				        break;
					}
				// Hides the dialog without reading the helper's state.
				case ReturnCodes.Vpn_Start_Disconnecting:
					{
						// nothing to do
						// app does not exit, nor user interaction takes place.
						HideVpnStatusDialog();
						break;
					}
				case ReturnCodes.Vpn_Unknown:
					{
						UpdateVPNConnectStatus();
						break;
					}
				// Unlike the token failure, this leaves the credentials dialog open.
				case ReturnCodes.Vpn_AuthenticationFailed:
					{
						UpdateVPNConnectStatus(StringTable.Get(SRID.VPN_Msg_AuthenticationFailed, "VPN authentication failed"));
						break;
					}
				case ReturnCodes.Vpn_AuthFailureWithToken:
					{
						UpdateVPNConnectStatus(StringTable.Get(SRID.VPN_Msg_AuthFailureWithToken, "Authentication Problem. Please check your credentials by opening Options > Accounts and try again."));
				        CloseVpnCredentialsDialog();
				        break;
					}
				default:
					{
						Logic.Fail("VPNTunnelMessage - Unhandled VPN message received: {0}", messageCode);
						break;
					}
				}
			}
			catch (Exception exc)
			{
				_log.Error(exc);
				Logic.Fail(exc.Message);

				HideVpnStatusDialog();
			}
		}

		private void CloseVpnCredentialsDialog()
		{
			CredentialsVM.CloseCredentialsDialog (EnumAccountFormType.VPNCONNECT_CREDENTIALS);
		}

		/// <summary>
		/// The Conditional attribute removes calls in non-DEBUG builds. Checks that _topNetworks
		/// has at most three entries, and exactly three unless fewer than three are visible; that
		/// visible plus hidden counts match both the map and the snapshot; and that each _networks
		/// entry is the same instance as its map entry and as the visible snapshot entry at the
		/// same index, so order must match.
		/// </summary>
		[Conditional("DEBUG")]
		private void SanityTestNetworks(List<Network> availableNetworks)
		{
			// These sanity tests are too expensive to run in non-debug builds.
			bool insane = true;

			insane &= _topNetworks.Count <= 3;
			insane &= _topNetworks.Count == 3 || _networks.Count < 3;
			insane &= _networks.Count + _hiddenNetworks.Count == _networksByUid.Count;
			insane &= _networks.Count + _hiddenNetworks.Count == availableNetworks.Count;

			if (!insane)
			{
				var message = new StringBuilder("\nSANITY FAILURE:\n");

				Logic.Fail(message.ToString());
			}

			// FindAll returns a new list, so only this method's local reference changes; the
			// caller's list is untouched.
			availableNetworks = availableNetworks.FindAll(o => !o.IsHidden);

			// Confirm our three collections are identical...
			for (int i = 0; i < _networks.Count; i++)
			{
				Network n = _networks [i];

				Logic.Assert(ReferenceEquals(n, GetNetwork(n.UniqueNetworkId)),
					"Network '{0}' is different in _networks and _networksByUid", n.NetworkName);

				Logic.Assert(ReferenceEquals(n, availableNetworks[i]),
					"Network[{0}] is different in _networks ({1}) and availableNetworks ({2})", i, n.NetworkName, availableNetworks[i]);
			}
		}

		/// <summary>
		/// The header is left-aligned in 17 characters and the count right-aligned in 2. Media
		/// types without their own list all share noNetworks, so the indexer has an entry for every
		/// enum value. Each list is then sorted by name with string.CompareTo.
		/// </summary>
		[Conditional("DEBUG")]
		static void CompileSanityInfo(StringBuilder sb, string header, ICollection<Network> networks)
		{
			sb.AppendFormat("  {0,-17} {1,2}:", header, networks.Count);

			var wifiNetworks = new List<Network>();
			var wwanNetworks = new List<Network>();
			var dslNetworks = new List<Network>();
			var unkNetworks = new List<Network>();
			var noNetworks = new List<Network>();

			var lists = new Dictionary<EnumMediaType, List<Network>>
			{
				{ EnumMediaType.WiFi, wifiNetworks },
				{ EnumMediaType.MobileData, wwanNetworks },
				{ EnumMediaType.DSL, dslNetworks },
				{ EnumMediaType.Undefined, unkNetworks }
			};

			foreach (EnumMediaType mediaType in Enum.GetValues(typeof (EnumMediaType)))
				if (!lists.ContainsKey(mediaType))
					lists[mediaType] = noNetworks;

			foreach (Network n in networks)
				lists[n.MediaType].Add(n);

			foreach (List<Network> list in lists.Values)
				list.Sort((x, y) => x.NetworkName.CompareTo(y.NetworkName));

			sb.AppendLine();
		}

		/// <summary>
		/// Appends the type, count and names, then drops the trailing comma. Example: WiFi with
		/// Home and Cafe gives " [WiFi 2] Home, Cafe". An empty list appends nothing, so the length
		/// is never shortened.
		/// </summary>
		[Conditional("DEBUG")]
		static void CompileMediaNetworks (StringBuilder sb, object mediaType, List<Network> networks)
		{
			if (networks.Count > 0)
			{
				sb.AppendFormat (" [{0} {1}]", mediaType, networks.Count);

				foreach (Network n in networks)
					sb.AppendFormat (" {0},", n.NetworkName);

				--sb.Length;
			}
		}
		#endregion
		#region Test

		[Conditional("DEBUG")]
		private void TestProcessUpdate_Start (ref CConnectivityEventArg arg)
		{

		}

		[Conditional("DEBUG")]
		private void TestProcessUpdate_Stop (ref CConnectivityEventArg arg)
		{
		}

		internal RelayCommand TestCommand
		{
			get;
			private set;
		}

		/// <summary>
		/// The options map and start command are built on the first call only; every call opens a
		/// new SelectTest window preselecting the last mode. Starting casts the chosen item to
		/// EnumTest, stores it in _testMode and UISettings, and runs its action. ConnectionStatus
		/// maps to null, so choosing it only records the mode.
		/// </summary>
		[Conditional("DEBUG")]
		private void TestCmd()
		{
			_testMode = UISettings.Instance.TestMode;

			_testOptions = _testOptions ?? new Dictionary<EnumTest, Action>
			{
				{ EnumTest.AskUserConsent, () => AskUserConsent (SelectedNetwork, "Do you wish to proceed with connection?\n" + DateTime.Now) },
                { EnumTest.AuthenticationFailover, () => ShowAuthenticationFailover(SelectedNetwork) },
				{ EnumTest.BrowserLogin, () => {} },
				{ EnumTest.ConfigUpdate, () => {} },
				{ EnumTest.ConnectionStatus, null },
				{ EnumTest.Credentials, () => CredentialsVM.CredentialsDispatcher.BeginInvoke(() => CredentialsVM.ShowCredentialsDialog(UISettings.Instance.TestAccount, false, false)) },
				{ EnumTest.DelayHide, () => {} },
				{ EnumTest.DialWindow, () => ShowDialWindow() },
				{ EnumTest.DispatcherQueue, () => {} },
				{ EnumTest.ExecuteEPCmd, () => {} },
				{ EnumTest.ExportXAMLImages, () => { App.UiDispatcher.BeginInvoke(() => {}); } },
				{ EnumTest.GenericToken, () => ShowGenericTokenRequired(SelectedNetwork, "[server message]") },
				{ EnumTest.GetUserLocale, () => {} },
				{ EnumTest.Help, () => ShowHelpTopics(UISettings.Instance.TestHelp) },
                { EnumTest.MBSimulator, () => {} },
				{ EnumTest.MessageWithQuotes, () => App.EpDispatcher.BeginInvoke(() => {}) },
				{ EnumTest.NetworkSorting, () => PostRefreshRequest() },
				{ EnumTest.NoNetworks, () => PostRefreshRequest() },
				{ EnumTest.PrivilegesList, () => MessageBoxToast.Show(ProcessUtils.GetPrivilegeInfo(), "Privileges") },
				{ EnumTest.RemoveFirstNetwork, () => PostRefreshRequest() },
				{ EnumTest.RepeatAuthentication, () => CredentialsVM.ShowRepeatAuthentication(SelectedNetwork) },
				{ EnumTest.ShowDialog, () => {} },
				{ EnumTest.SmartCardPin, () => ShowSmartCardPinRequired(SelectedNetwork, "[user]") },
				{ EnumTest.SortVersionEx, () => {} },
				{ EnumTest.ThreadPool, () => {} },
				{ EnumTest.ToggleEthernet, () => {} },
				{ EnumTest.ToggleOpacity, () => _window.Opacity = _window.Opacity == 1.0 ? 0.5 : 1.0 },
				{ EnumTest.UnsecureActiveProfile, () => App.SdkDispatcher.BeginInvoke(() => {}) },
				{ EnumTest.WifiKeyRequired, () => ShowWiFiKeyRequired(SelectedNetwork) },
				{ EnumTest.WorkingSetDisplay, () => {} }
			};

			_testStartCommand = _testStartCommand ?? new RelayCommand (o =>
			{
				var test = _testOptions[_testMode = (EnumTest) o];

				UISettings.Instance.TestMode = _testMode;

				if (test != null)
					test ();
			});

			var window = new SelectTest { Owner = _window };

			window.cboTestOptions.ItemsSource = _testOptions.Keys.ToList();
			window.cboTestOptions.SelectedItem = _testMode;
			window.btnStart.Command = _testStartCommand;

			window.Show ();
		}
			
		#endregion

		#region Testing
		
		/// <summary>
		/// Uses the dictionary as a set of pending dispatcher operations: posted or reprioritized
		/// operations are added, and completed or aborted ones removed. Hook events can be raised
		/// on whichever thread posts an operation, so every access is locked.
		/// </summary>
		[Conditional("DEBUG")]
		private void InitTest()
		{
			_dispatcherOps = new Dictionary<DispatcherOperation, object>();

			DispatcherHooks hooks = BaseViewModel.Dispatcher.Hooks;
			DispatcherHookEventHandler save = (sender, e) =>
			{
				lock (_dispatcherOps)
				{
					_dispatcherOps[e.Operation] = null;
				}
			};
			DispatcherHookEventHandler remove = (sender, e) =>
			{
				lock (_dispatcherOps)
				{
					_dispatcherOps.Remove(e.Operation);
				}
			};

			hooks.OperationPosted += save;
			hooks.OperationPriorityChanged += save;
			hooks.OperationCompleted += remove;
			hooks.OperationAborted += remove;
		}

		/// <summary>
		/// On the SDK dispatcher, refuses non-administrators; otherwise it runs netsh to show
		/// "Local Area Connection", reads lines until one starts with "Administrative state:", and
		/// takes its last word. Example: "Administrative state: Enabled" yields "Enabled", so netsh
		/// runs again with " Disabled". Any other word leaves the adapter unchanged.
		/// </summary>
		[Conditional("DEBUG")]
		private void ToggleEthernetEnabled()
		{
			App.SdkDispatcher.BeginInvoke(() =>
			{
				using (WindowsIdentity wi = WindowsIdentity.GetCurrent())
				{
					WindowsPrincipal wp = new WindowsPrincipal(wi);
					bool isAdmin = wp.IsInRole(WindowsBuiltInRole.Administrator);

					if (!isAdmin)
					{
						MessageBox.Show("Sorry, you must run as an Administrator to enable/disable the Ethernet adapter", "ToggleEthernetEnabled", MessageBoxButton.OK);
					}
					else
					{
						ProcessStartInfo pr = new ProcessStartInfo("netsh.exe", @"interface show interface ""Local Area Connection""")
						{
							CreateNoWindow = true,
							RedirectStandardOutput = true,
							RedirectStandardError = true,
							RedirectStandardInput = true,
							UseShellExecute = false
						};

						Process p = Process.Start(pr);
						bool? localAreaConnectionEnabled = null;
						string line;

						do
						{
							line = p.StandardOutput.ReadLine().Trim();
						}
						while (!line.StartsWith("Administrative state:"));

						int idx = line.LastIndexOf(' ') + 1;
						string sdx = line.Substring(idx);

						switch (sdx)
						{
						case "Enabled":
							localAreaConnectionEnabled = true;
							break;

						case "Disabled":
							localAreaConnectionEnabled = false;
							break;
						}

						if (localAreaConnectionEnabled != null)
						{
							// Reuses the same start info, so the second run keeps the hidden
							// window and redirected streams.
							pr.Arguments = @"interface set interface ""Local Area Connection""" + (localAreaConnectionEnabled.Value ? " Disabled" : " Enabled");
							p = Process.Start(pr);
						}
					}
				}
			}
			);
		}
		#endregion

		#endregion
	}
}
