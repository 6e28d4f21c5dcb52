#region Using directives

using System;
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;
using sydeTix.EPcmdHelper;
using sydeTix.EventDispatchAndSink;
using sydeTix.MobilityServiceDataAccess;
using Microsoft.WindowsAPICodePack.Net;
using System.Linq;
using sydeTix.ConfigMgr;
using sydeTix.AdapterCommon;
using sydeTix.WiFi;
using sydeTix.Ethernet;
using sydeTix.CMPolicyMgr;

#endregion Using directives

namespace sydeTix.ConnectionsManager
{
    /// <summary>
    /// ConnectionsManager Helper class for each adapter.
    /// </summary>
    public class AdapterConnectionHelper : IAdapterActions
    {
        public enum AdapterCurrentStatus
        {
            UNKNOWN,
            DISCONNECTED,
            CONNECTING,
            CONNECTING_WAITING_PROFILE,
            CONNECTING_WAITING_KEY,
            CONNECTING_WAITING_USER_CONSENT,
            CONNECTING_WAITING_USER_INPUT,
            LINK_SENSED,
            ACQUIRING_IP,
            LINK_LOCAL,
            CHECKING_AMION,
            LINKEDUP,
            EXTERNAL_LINKEDUP_WAITING_CREDS, // For secure-ethernet only
            CONNECTED,
            DISCONNECTING
        }

        //default policy interval for sending venue detection events while connected
        private const int DEFAULTPOLICYINTERVAL = 30;

        private readonly IAppLog _log;
        private readonly SqmBuilder _sqmBuilder;
        private bool _isSecureEthernet = false;
        private string _connectedNetworkName = string.Empty;

        // Latest connect request
        // They remain null, if no request received or if the choice of a pending connectiion made
        public UniqueNetworkId _pendingUiqueNetworkId;
        public AuthenticationMethod _pendingAuthenticationMethod;
        public List<AuthenticatedNetwork> _pendingMatchingNetworks;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="adapter">adapter type - probably not needed</param>
        /// <param name="status">AdapterCurrentStatus - adapter status</param>
        /// <param name="log">interface to logging</param>
        public AdapterConnectionHelper(GenericAdapter adapter, AdapterCurrentStatus status, IAppLog log)
        {
            Adapter = adapter;
            CurrentConnStatus = status;
            _log = log;
            _sqmBuilder = new SqmBuilder(adapter, log);
            SetMNAATEnabled(adapter.DeviceInfo.Media);
        }

        /// <summary>
        /// Gets or sets the Adapter which corresponds to this AdapterConnectionHelper
        /// </summary>
        public GenericAdapter Adapter { get; set; }

        /// <summary>
        ///  Previous adapter connection status.
        /// </summary>
        public AdapterCurrentStatus PreviousConnStatus { get; set; }

        /// <summary>
        /// Gets or sets the connection status of the adapter
        /// </summary>
        public AdapterCurrentStatus CurrentConnStatus { get; set; }

        /// <summary>
        /// Gets or sets the connection State of the adapter
        /// </summary>
        public ConnectionState ConnectionState { get; set; }

        /// <summary>
        /// SQM error code after failover sequence completion
        /// </summary>
        public int SqmErrorCode
        {
            get { return _sqmBuilder.SqmErrorCode; }
        }

        /// <summary>
        /// The network name (SSID) of the AP to which is this adapter connected
        /// </summary>
        public string NetworkName
        {
            get
            {
                return _connectedNetworkName;
            }

            set
            {
                Logic.Assert(!String.IsNullOrEmpty(value), "Setting empty NetworkName");
                _log.Info("AdapterConnectionHelper: Set NetworkName={0}", value);
                _connectedNetworkName = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the reason of the last disconnection of the adapter
        /// </summary>
        public EnumDisconnectReason DisconnectReason { get; private set; }

        /// <summary>
        /// Gets or sets the ConnectionSM of the adapter.
        /// </summary>
        public AbstractConnectionStateMachine ConnectionSM { get; set; }

        /// <summary>
        /// true if a connection is queued to be connected.
        /// </summary>
        public bool PendingConnectionExist { get; set; }

        /// <summary>
        /// Is connection cancelled?
        /// </summary>
        public bool ConnectionCancelled { get; set; }

        /// <summary>
        /// True if MNAAT enabled
        /// </summary>
        public bool MNAATEnabled { get; private set; }

        /// <summary>
        /// True if the connection to corporate network passed through authentification 
        /// </summary>
        public bool IsSecureEthernet
        {
            get { return _isSecureEthernet; }

        }

        /// <summary>
        /// Trigger CND
        /// </summary>
        public bool DetectVenue()
        {
            if (this.CurrentConnStatus != AdapterCurrentStatus.CONNECTED)
            {
                return false;
            }

            VenueDetection cndContext = new VenueDetection(_log);
            VenueInfo venue;
            cndContext.DetectVenue(Adapter, NetworkName, out venue, false);

            if(!String.IsNullOrEmpty(venue.Id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Testing for connected state.
        /// </summary>
        /// <returns>true if connected, false otherwise</returns>
        public bool IsConnected()
        {
            if (CurrentConnStatus == AdapterCurrentStatus.CONNECTED)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Testing for connectioning... state.
        /// </summary>
        /// <returns>true if connectioning, false otherwise</returns>
        public bool IsConnectionInProgress()
        {
            switch (CurrentConnStatus)
            {
            case AdapterCurrentStatus.CONNECTING:
            case AdapterCurrentStatus.CONNECTING_WAITING_PROFILE:
            case AdapterCurrentStatus.CONNECTING_WAITING_KEY:
            case AdapterCurrentStatus.CONNECTING_WAITING_USER_CONSENT:
            case AdapterCurrentStatus.CONNECTING_WAITING_USER_INPUT:
            case AdapterCurrentStatus.LINK_SENSED:
            case AdapterCurrentStatus.ACQUIRING_IP:
            case AdapterCurrentStatus.CHECKING_AMION:
                return true;

            default:
                return false;
            }
        }

        /// <summary>
        /// Testing for disconnected state.
        /// </summary>
        /// <returns>true if disconnected, false otherwise</returns>
        public bool IsDisconnected()
        {
            if (CurrentConnStatus == AdapterCurrentStatus.DISCONNECTED)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Testing for connectioning... state.
        /// </summary>
        /// <returns>true if disconnecting, false otherwise</returns>
        public bool IsDisconnecting()
        {
            if (CurrentConnStatus == AdapterCurrentStatus.DISCONNECTING)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Sets the parameters of the network identified by uniqueNetworkId and authentication credentials for connection 
        /// </summary>
        /// <param name="connectingNetwork">the OpenMobileNetwork to connect to</param>
        /// <param name="authNetworks">list of networks that match the connectingNetwork to try authentication against</param>
        public void SetConnectingNetworkParams(OpenMobileNetwork connectingNetwork, List<AuthenticatedNetwork> authNetworks)
        {
            ConnectionSM.SetConnectingNetworkParams(connectingNetwork, authNetworks);
        }

        /// <summary>
        /// Stores the latest Connect request
        /// </summary>
        /// <param name="uniqueNetworkId">network identfier</param>
        /// <param name="requestedAuthMethod">preferred auth method</param>
        /// <param name="matchingNetworks">List of networks that match the uniqueNetworkId</param>
        public void SetPendingConnection(UniqueNetworkId uniqueNetworkId, AuthenticationMethod requestedAuthMethod,
                                    List<AuthenticatedNetwork> matchingNetworks)
        {
            Logic.Assert(matchingNetworks.Count != 0);

            _pendingUiqueNetworkId = uniqueNetworkId;
            _pendingAuthenticationMethod = requestedAuthMethod;
            _pendingMatchingNetworks = matchingNetworks;

            PendingConnectionExist = true;
            _log.Info("Stored info from connect request for the pending connection.");
        }

        /// <summary>
        /// Called when trying to connect to a connection.
        /// </summary>
        /// <param name="uniqueNetworkId">Network ID of the connecting network</param>
        /// <param name="requestedAuthMethod">authentication method chosen by user</param>
        /// <param name="matchingNetworks">List of networks that match the uniqueNetworkId</param>
        public void Connect(UniqueNetworkId uniqueNetworkId, AuthenticationMethod requestedAuthMethod,
                            List<AuthenticatedNetwork> matchingNetworks)
        {
            bool sendConnectEvent = false;
            bool sendDisconnectEvent = false;
            string requestedNetworkName = uniqueNetworkId.NetworkName;

            _log.Info("adapter Id = {0}, current state is {1}", Adapter.DeviceInfo.Id, CurrentConnStatus.ToString());

            if (string.IsNullOrEmpty(requestedNetworkName))
            {
                _log.Info("Network name is invalid.");
                return;
            }

            string networkNameInSM;
            // Each arm either sets sendConnectEvent, sets sendDisconnectEvent, or neither; at most
            // one action runs after the switch, and a connect takes precedence if both were ever
            // set.
            switch (CurrentConnStatus)
            {
                case AdapterCurrentStatus.DISCONNECTED:
                // The helper may say DISCONNECTED while the state machine is still busy with a
                // network, so the state machine's own name and state decide whether to reuse it or
                // tear it down first.
                networkNameInSM = this.ConnectionSM.NetworkName;
                if (string.IsNullOrEmpty(networkNameInSM) == false &&
                            !ConnectionSM.CurrentState.Equals(AbstractConnectionStateMachine.ConnectionStates.Disconnected))
                {
                    _log.Info("Current state in state machine is not Disconnected, checking network names.");

                    // if not same state machine disconnecting
                    if (networkNameInSM == uniqueNetworkId.NetworkName)
                    {
                        _log.Info("Network names are the same, will send Connect request.");
                        sendConnectEvent = true;
                        CurrentConnStatus = AdapterCurrentStatus.CONNECTING;
                        NetworkName = uniqueNetworkId.NetworkName;
                    }
                    else
                    {
                        _log.Info("Network names are not the same, store Connect request and disconnect current connection.");
                        // Different network: queue this request, disconnect the current one, and
                        // let ConnectPending send the queued request later.
                        SetPendingConnection(uniqueNetworkId, requestedAuthMethod, matchingNetworks);
                        sendDisconnectEvent = true;
                        CurrentConnStatus = AdapterCurrentStatus.DISCONNECTING;
                    }
                }
                else
                {
                    _log.Info("state machine and helper are both in Disconnected state, will send Connect request.");
                    sendConnectEvent = true;
                    CurrentConnStatus = AdapterCurrentStatus.CONNECTING;
                    NetworkName = uniqueNetworkId.NetworkName;
                }

                break;

                case AdapterCurrentStatus.DISCONNECTING:
                // A disconnect is already under way, so the newer request replaces any earlier
                // pending one; the status stays DISCONNECTING and Disconnect is sent again.
                SetPendingConnection(uniqueNetworkId, requestedAuthMethod, matchingNetworks);
                sendDisconnectEvent = true;
                break;

                case AdapterCurrentStatus.EXTERNAL_LINKEDUP_WAITING_CREDS:
                // Any Ethernet adapter here is accepted without a name check; other media must ask
                // for the network that is already linked up, or it is disconnected first.
                if (Adapter.DeviceInfo.Media == EnumMediaType.Ethernet //No ethernet type check for secure ethernet, because in this state it is not known yet
                     || _connectedNetworkName.Equals(requestedNetworkName))
                {
                    sendConnectEvent = true;
                    // Moving to LINKEDUP before the connect is sent means a second Connect for the
                    // same network will not run this branch again.
                    CurrentConnStatus = AdapterCurrentStatus.LINKEDUP;
                    NetworkName = uniqueNetworkId.NetworkName;

                }
                else
                {
                    _log.Info("Current Connection Status = {0}; Network requested to connect - {1}, currently connected network - {2}", CurrentConnStatus, requestedNetworkName, _connectedNetworkName);
                    SetPendingConnection(uniqueNetworkId, requestedAuthMethod, matchingNetworks);
                    sendDisconnectEvent = true;
                    CurrentConnStatus = AdapterCurrentStatus.DISCONNECTING;
                }
                break;
                case AdapterCurrentStatus.LINK_LOCAL:
                // LINK_LOCAL keeps its status on a repeat request for the same network; only the
                // connect event is sent again.
                if (_connectedNetworkName.Equals(requestedNetworkName))
                {
                    sendConnectEvent = true;
                    CurrentConnStatus = AdapterCurrentStatus.LINK_LOCAL;
                    NetworkName = uniqueNetworkId.NetworkName;
                }
                else
                {
                    _log.Info("Current Connection Status = {0}; Network requested to connect - {1}, currently connected network - {2}", CurrentConnStatus, requestedNetworkName, _connectedNetworkName);
                    SetPendingConnection(uniqueNetworkId, requestedAuthMethod, matchingNetworks);
                    sendDisconnectEvent = true;
                    CurrentConnStatus = AdapterCurrentStatus.DISCONNECTING;
                }
                break;

                case AdapterCurrentStatus.CONNECTING:
                case AdapterCurrentStatus.LINK_SENSED:
                case AdapterCurrentStatus.ACQUIRING_IP:
                case AdapterCurrentStatus.CHECKING_AMION:
                case AdapterCurrentStatus.LINKEDUP:
                case AdapterCurrentStatus.CONNECTED:
                // If didn't receive Linked Up event for current connection
                if (_connectedNetworkName.Equals("") && CurrentConnStatus == AdapterCurrentStatus.LINKEDUP)
                {
                    // Workaround
                    // Wifi EM will receive either WLAN_DEVICE_WIFI_CONNECTION_NOTIFICATION with reason = ERROR_NOT_FOUND, or LINK_DOWN event
                    if (Adapter.DeviceInfo.Media == EnumMediaType.WiFi && ((WifiAdapter)Adapter).LinkState == EnumAdapterLinkState.LinkDown)
                    {
                        sendConnectEvent = true;
                        CurrentConnStatus = AdapterCurrentStatus.CONNECTING;
                        NetworkName = uniqueNetworkId.NetworkName;
                    }
                    break;
                }
                // For the same network, a connect is sent again only in LINKEDUP; while
                // connecting, acquiring an address, checking, or connected the request is ignored.
                if (_connectedNetworkName.Equals(requestedNetworkName))
                {
                    if (CurrentConnStatus == AdapterCurrentStatus.LINKEDUP)
                    {
                        sendConnectEvent = true;
                        _log.Info("Got Connect request, current connection state is LINKEDUP");
                    }
                }
                else
                {
                    _log.Info("Current Connection Status = {0}; Network requested to connect - {1}, currently connected network - {2}", CurrentConnStatus, requestedNetworkName, _connectedNetworkName);
                    SetPendingConnection(uniqueNetworkId, requestedAuthMethod, matchingNetworks);
                    // The networksSwitch bus flag is set before the disconnect so listeners can
                    // tell a network switch from an ordinary disconnect.
                    EPCmdProxy.Instance.SetBusVariable(new BusVariable("networksSwitch", "true", EnumVarMode.System), true);
                    _log.Info("Set VarNetworksSwitch = true into the BUS");
                    sendDisconnectEvent = true;
                    CurrentConnStatus = AdapterCurrentStatus.DISCONNECTING;

                    // Send MsgPreDisconnect before disconnect, will be used for webcheck
                    string stout;
                    _log.Info("Sending message MsgInternetPreDisconnect to plugins");
                    EPCmdProxy.Instance.ExecuteEPCmd("message /send ConnManager.MsgPreDisconnect", out stout);
                }
                break;

                // Requests that arrive while waiting for a key or for user consent are dropped;
                // nothing is queued.
                case AdapterCurrentStatus.CONNECTING_WAITING_KEY:
                break;

                case AdapterCurrentStatus.CONNECTING_WAITING_USER_CONSENT:
                break;

                // CONNECTING_WAITING_PROFILE, CONNECTING_WAITING_USER_INPUT and UNKNOWN end up
                // here and assert; no event is sent for them.
                default:
                //should not come here
                Logic.Assert(false, "Connect was called at the unexpected state: {0}", CurrentConnStatus);
                break;
            }

            if (sendConnectEvent)
            {
                _log.Info("Send ConnectEvent from Client");
                SendClientConnectEvent(uniqueNetworkId, requestedAuthMethod, matchingNetworks);
            }
            else if (sendDisconnectEvent == true)
            {
                // The SQM record is started before the disconnect so that the failover sequence is
                // timed from this point.
                _sqmBuilder.RecordStart();
                // false means this is not a venue-redirect-prompt timeout, which is the case
                // Disconnect(EnumDisconnectReason) passes true for.
                ConnectionSM.Disconnect(false);
            }
        }

        /// <summary>
        /// SetMNAATEnabled
        /// </summary>
        /// <param name="mediaType">mediaType</param>
        /// <returns> bool </returns>
        private void SetMNAATEnabled(EnumMediaType mediaType)
        {
            MNAATEnabled = ConfigManager.ConfigManagerInstance.IsMNAATEnabled(mediaType);
        }

        /// <summary>
        /// Sends the ConnectEvent to ConnectionStateMachine   
        /// </summary>
        /// <param name="uniqueNetworkId"></param>
        /// <param name="authMethod"></param>
        /// <param name="matchingNetworks"></param>
        private void SendClientConnectEvent(UniqueNetworkId uniqueNetworkId, AuthenticationMethod authMethod,
            List<AuthenticatedNetwork> matchingNetworks)
        {
            // Only the first matching network supplies the bus values and SQM data;
            // matchingNetworks must not be empty, which SetPendingConnection and
            // NewCredentialsProvided assert.
            AuthenticatedNetwork firstNetwork = matchingNetworks[0];
            OpenMobileNetwork matchingNetwork = firstNetwork.OpenMobileNetwork;
            AuthenticationInfo authenticationInfo = firstNetwork.AuthenticationInfo;

            // The account-scoped keys are built from the account name, e.g. account "corp" gives
            // "corp.username" and "corp.domain".
            string usernameVar = authenticationInfo.AuthAccountName + ".username";
            string domainVar = authenticationInfo.AuthAccountName + ".domain";
            // The bus variables are written before ConnectionSM.Connect, so plugins read values
            // for the network being connected and not the previous one.
            EPCmdProxy.Instance.SetBusVariables(new BusVariable[]
            { new BusVariable("mediaType", Adapter.DeviceInfo.Media.ToString(), EnumVarMode.System),
              new BusVariable("networkName", matchingNetwork.NetworkName, EnumVarMode.System),
              new BusVariable("apMACAddress", matchingNetwork.MacAdress, EnumVarMode.System),
              new BusVariable("authMethod", matchingNetwork.DirAuthMethod, EnumVarMode.System),
              new BusVariable("authPrefix", matchingNetwork.DirPrefix, EnumVarMode.System),
              new BusVariable("authSuffix", matchingNetwork.DirSuffix, EnumVarMode.System),
              new BusVariable(usernameVar, authenticationInfo.Username),
              new BusVariable(domainVar, authenticationInfo.Domain)});
            // These null checks come after authenticationInfo has already been dereferenced above,
            // so they do not keep a null value from throwing.
            string username = authenticationInfo != null ? authenticationInfo.Username : null;
            string domain = authenticationInfo != null ? authenticationInfo.Domain : null;

            string formattedUserName = authenticationInfo != null ? authenticationInfo.FormattedUsername : string.Empty;

            //Formatted username has prefix and suffix and these are not applicable for FirstHop secureConnect
            if( !string.IsNullOrEmpty(matchingNetwork.DirAuthMethod) && matchingNetwork.DirAuthMethod.StartsWith("FH"))
            {
                formattedUserName = string.Empty;
            }

            _sqmBuilder.SendClientConnectEvent(formattedUserName, username, domain, authenticationInfo.Password,
                matchingNetwork.DiriSEELEnabled, matchingNetwork);
            // The SQM connect event is recorded before the state machine is told to connect.
            ConnectionSM.Connect(uniqueNetworkId, authMethod, matchingNetworks);
            _log.Info("dispatched _ConnectRequestEvent to state machine");
        }

        /// <summary>
        /// Connects to pending Netwok, if pending.
        /// Resets poending structures and flags.
        /// </summary>
        public void ConnectPending()
        {
            _log.Info("adapter Id = {0}", Adapter.DeviceInfo.Id);
            // Does nothing when no request is queued, so it can be called after every disconnect.
            if (PendingConnectionExist)
            {
                Logic.Assert(this._pendingUiqueNetworkId != null);
                _log.Info("Send Pending ConnectEvent from Client");
                // The pending request is sent before ClearPending, which nulls the fields this
                // call and the NetworkName update below read.
                SendClientConnectEvent(_pendingUiqueNetworkId, _pendingAuthenticationMethod, _pendingMatchingNetworks);
                _log.Info("Finished sending pending ConnectEvent from client.");

                CurrentConnStatus = AdapterCurrentStatus.CONNECTING;
                //update NetworkName
                NetworkName = _pendingUiqueNetworkId.NetworkName;

                // _pendingAuthenticationMethod is not reset here; PendingConnectionExist is the
                // flag that says whether the stored values are current.
                ClearPending();
            }
        }

        /// <summary>
        /// Cancels the pending connect, i.e. clears pending structurtes and flags
        /// </summary>
        public void CancelPending()
        {
            ClearPending();
        }

        /// <summary>
        /// Clear structures and flags about pending connect
        /// </summary>
        private void ClearPending()
        {
            PendingConnectionExist = false;
            _pendingUiqueNetworkId = null;
            _pendingMatchingNetworks = null;
        }

        /// <summary>
        /// called when got _ConnectDoneEvent from PluginMessageBus
        /// </summary>
        /// <param name="omNetwork">OpenMobileNetwork to which is the adapter connected</param>
        /// <param name="connectingPerRequest">True if the connected network was specifically requested, False otherwise</param>
        public void ConnectDone(OpenMobileNetwork omNetwork, bool connectingPerRequest)
        {
            GenericDeviceInfo deviceInfo = Adapter.DeviceInfo;
            // An SQM failure is only logged as a warning, so the adapter is still marked
            // CONNECTED.
            try
            {
                // The name passed is the one set by Connect or a link-up, not the name of
                // omNetwork.
                _sqmBuilder.ConnectDone(_connectedNetworkName, omNetwork, connectingPerRequest);
            }
            catch
            {
                Logic.Warning(false, "_sqmBuilder.ConnectDone failure");
            }

            CurrentConnStatus = AdapterCurrentStatus.CONNECTED;
            _log.Info("ConnectDone: {0} adapter with id {1} connection status becomes CONNECTED", deviceInfo.Media.ToString(), deviceInfo.Id);
        }

        /// <summary>
        /// Called when EP is disconnecting -- before message bus will apply for ENET
        /// </summary>
	    public void Disconnecting()
        {
            // Only secure Ethernet ends the SQM disconnect here, ahead of the message bus; other
            // media end it in DisconnectDone.
            if (Adapter.DeviceInfo.Media == EnumMediaType.Ethernet && _isSecureEthernet)
            {
                _sqmBuilder.EndDisconnect();
            }
        }

        /// <summary>
        /// Disconnect the adapter with the specified disconnect reason (enum).
        /// </summary>
        /// <param name="disconnectReason">EnumDisconnectReason.</param>
        public void Disconnect(EnumDisconnectReason disconnectReason)
        {
            // Plain Ethernet is blocked at the adapter instead of going through the state machine,
            // and the DISCONNECTED state event is dispatched directly.
            if (Adapter.DeviceInfo.Media == EnumMediaType.Ethernet && _isSecureEthernet == false)
            {
                Logic.Assert(false, "Beta shortcut: do not allow Enet disconnection");
                //just set disconnect state in state machine
                EnumErrorCode rc = ((sydeTix.Ethernet.ENetAdapter)this.Adapter).Block();
                if (rc == EnumErrorCode.ERROR_SUCCESS)
                {
                    _log.Info("Blocked Ethernet adapter.");
                    UniqueNetworkId uniqueNetworkId = new UniqueNetworkId(Adapter.DeviceInfo.Id, _connectedNetworkName, Adapter.DeviceInfo.Media);
                    // The event uses the helper's stored network name, which may be empty if no
                    // link-up set it.
                    MobilityEngineEventDispatcher.DispatchEvent( new ConnectionStateEvent(uniqueNetworkId, ConnectionState.Disconnected, null, false));
                    _log.Info("dispatched ConnectionStateDisconnectedEvent to ConnectionManager");
                }
            }
            else
            {
                // For secure Ethernet the status is left as it is, so DisconnectDone can tell this
                // disconnect apart when it reports terminations.
                if (!_isSecureEthernet)
                {
                    CurrentConnStatus = AdapterCurrentStatus.DISCONNECTING;
                }

                DisconnectReason = disconnectReason;

                //dispatch TerminateEvent to ConnectionStateMachine
                ConnectionSM.Disconnect(disconnectReason == EnumDisconnectReason.DISCONNECT_ON_NETWORK_SWITCH);
            }

            // The SQM disconnect is started for every reason and both paths, including the
            // blocked-Ethernet path.
            _sqmBuilder.BeginDisconnect(disconnectReason);

        }

        /// <summary>
        /// Trigger CND
        /// </summary>
        private void TriggerCNDLookup()
        {
            try
            {
                
                // Trigger CND for other media in the CND only mode
                if (ConfigManager.ConfigManagerInstance.IsMNAATEnabledForAnyMedia())
                {
                    string adapterId = string.Empty;
                    // Adapter and DeviceInfo are checked here, but the other methods use them
                    // without a check.
                    if(Adapter != null && Adapter.DeviceInfo != null && Adapter.DeviceInfo.Id != null)
                    {
                        adapterId = Adapter.DeviceInfo.Id.NativeId;
                    }
                    string currentAdapterId = EPCmdProxy.Instance.GetBusVariableValue("venueAdapterID", false);

                    //Get the Disconnected Adapter Id
                    if (String.IsNullOrEmpty(currentAdapterId) || adapterId.Equals(currentAdapterId))
                    {
                        _log.Info("CND last detected on the disconnected adapter ID {0}. Clearing all Venue variables", currentAdapterId);
                        //Clear venue status state
                        EPCmdProxy.Instance.SetBusVariables(new BusVariable[]
                    {  new BusVariable("venueType", "no venue detected", EnumVarMode.System),
                        new BusVariable("venueID", String.Empty, EnumVarMode.System),
                        new BusVariable("venueDescription", String.Empty, EnumVarMode.System),
                        new BusVariable("venueAdapterID", String.Empty, EnumVarMode.System)});

                        //set flag for CM
                        EPCmdProxy.Instance.SetBusVariable(new BusVariable("waitCndDetection", "true", EnumVarMode.System), true);
                        _log.Info("Asking CM to detect venue on other connected adapters ");

                        MobilityEngineEventDispatcher.DispatchEvent(new TriggerCNDRequestEvent());
                    }
                }
                else
                {
                    _log.Info("Not triggering CND lookup as MNAAT not enabled for any media.");
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// called when got _DisconnectDoneEvent from PluginMessageBus
        /// </summary>
        public void DisconnectDone(EnumDisconnectReason reason)
        {
            // A timeout counts as a lost network. Otherwise, when a plain adapter drops without
            // this helper having asked for it (status not DISCONNECTING), it counts as terminated
            // from outside.
            if (reason == EnumDisconnectReason.IDLE_TIMEOUT)
            {
                _sqmBuilder.ReportNetworkLostFailure();
            }
            else if (_isSecureEthernet == false && CurrentConnStatus != AdapterCurrentStatus.DISCONNECTING)
            {
                _sqmBuilder.ReportExternalConnectionTermination();
            }

            // The state is reset before the venue lookup so that a following Connect starts from
            // DISCONNECTED with no stored name.
            CurrentConnStatus = AdapterCurrentStatus.DISCONNECTED;
            // The name is assigned to the field directly because the NetworkName setter asserts on
            // an empty value.
            _connectedNetworkName = "";
            _isSecureEthernet = false;
            _log.Info("{0} adapter with id {1} connection status becomes DISCONNECTED", Adapter.DeviceInfo.Media.ToString(), Adapter.DeviceInfo.Id);
            _sqmBuilder.EndDisconnect();

            TriggerCNDLookup();
        }

        /// <summary>
        /// Create a connection stop record to be sent to SQM if we are currently connected or disconnecting.
        /// </summary>
        /// <param name="isStoppingService">Is Mobility Service stopping?</param>
        public void CreateConnectionStopRecord(bool isStoppingService)
        {
            // Only connected or disconnecting adapters have an open SQM session to close.
            if (this.IsConnected() || IsDisconnecting())
            {
                if (isStoppingService)
                {
                    _log.Info("Creating SQM connection stop record on service shutdown for Media {0}", Adapter.DeviceInfo.Media.ToString());
                    _sqmBuilder.OnServiceShutdown();
                }
                else
                {
                    _log.Info("Creating SQM connection stop record on sleep or hibernate for Media {0}", Adapter.DeviceInfo.Media.ToString());
                    _sqmBuilder.OnSleepHibernatePowerEvent();
                }
            }
        }

        /// <summary>
        /// Called when LinkSensedEvent arrived
        /// </summary>
        /// <param name="evt"></param>
		public void LinkSensed(ConnectionStateEvent evt)
        {
            AdapterCurrentStatus previousStatus = CurrentConnStatus;

            // Only DISCONNECTED and CONNECTING move to LINK_SENSED; any other status is kept, so a
            // late event cannot move the adapter backwards.
            switch (CurrentConnStatus)
            {
            case AdapterCurrentStatus.DISCONNECTED:
            case AdapterCurrentStatus.CONNECTING:
                CurrentConnStatus = AdapterCurrentStatus.LINK_SENSED;
                break;
            }

            _log.Info("LinkSensed:  {0} -> {1}", previousStatus, CurrentConnStatus);
        }

        /// <summary>
        /// Called when LinkLocalEvent arrived
        /// </summary>
        /// <param name="evt"></param>
        public void LinkLocal(ConnectionStateEvent evt)
        {
            AdapterCurrentStatus previousStatus = CurrentConnStatus;

            // Applies whatever the current status is; Connect then checks the network name while
            // the status is LINK_LOCAL.
            CurrentConnStatus = AdapterCurrentStatus.LINK_LOCAL;

            _log.Info("LinkSensed:  {0} -> {1}", previousStatus, CurrentConnStatus);
        }

		public void AcquiringIP(ConnectionStateEvent evt)
        {
            AdapterCurrentStatus previousStatus = CurrentConnStatus;

            // Set unconditionally, even from CONNECTED or DISCONNECTING.
            CurrentConnStatus = AdapterCurrentStatus.ACQUIRING_IP;

            _log.Info("AcquiringIP:  {0} -> {1}", previousStatus, CurrentConnStatus);
        }


        public void CheckingAmIOn(ConnectionStateEvent evt)
        {
            AdapterCurrentStatus previousStatus = CurrentConnStatus;

            CurrentConnStatus = AdapterCurrentStatus.CHECKING_AMION;

            _log.Info("CheckingAmIOn:  {0} -> {1}", previousStatus, CurrentConnStatus);
        }


        /// <summary>
        /// Called when LinkUpDoneEvent arrived
        /// </summary>
        /// <param name="evt"></param>
		public void LinkUpDone(ConnectionStateEvent evt)
        {
            AdapterCurrentStatus previousStatus = CurrentConnStatus;

            // Link-up leads to LINKEDUP when the helper started the connection, and to
            // EXTERNAL_LINKEDUP_WAITING_CREDS when it did not (the DISCONNECTED, LINK_SENSED and
            // CHECKING_AMION arms).
            switch (CurrentConnStatus)
            {
            case AdapterCurrentStatus.CONNECTING:
                CurrentConnStatus = AdapterCurrentStatus.LINKEDUP;
                break;

            case AdapterCurrentStatus.DISCONNECTED:
            case AdapterCurrentStatus.LINK_SENSED:
            case AdapterCurrentStatus.CHECKING_AMION:
                {
                    Logic.Assert(!String.IsNullOrEmpty(evt.UniqueNetworkId.NetworkName), "Empty NetworkName");
                    // Only these arms store the event's name; in the CONNECTING arm Connect has
                    // already set it.
                    NetworkName = evt.UniqueNetworkId.NetworkName;

                    // Need to know if Eth is secure here.
                    if (Adapter.DeviceInfo.Media == EnumMediaType.Ethernet)
                    {
                        // For Ethernet the event must carry LinkConnectedInfo; redirection being
                        // available is what marks the link as secure Ethernet.
                        LinkConnectedInfo lci = (LinkConnectedInfo)evt.ConnectionStateInfo;
                        _isSecureEthernet = lci.IsRedirectionAvailable;

                        // Plain Ethernet keeps its current status here; only secure Ethernet waits
                        // for credentials.
                        if (_isSecureEthernet)
                        {
                            CurrentConnStatus = AdapterCurrentStatus.EXTERNAL_LINKEDUP_WAITING_CREDS;
                            _log.Info("Ethernet becomes Secure-Ethernet");
                        }
                    }
                    else
                    {
                        CurrentConnStatus = AdapterCurrentStatus.EXTERNAL_LINKEDUP_WAITING_CREDS;
                    }
                    break;
                }

            case AdapterCurrentStatus.CONNECTED:
                // A link-up while CONNECTED drops non-Ethernet back to LINKEDUP; plain Ethernet
                // stays CONNECTED.
                if (Adapter.DeviceInfo.Media != EnumMediaType.Ethernet)
                {
                    CurrentConnStatus = AdapterCurrentStatus.LINKEDUP;
                }
                else if (_isSecureEthernet)
                {
                    CurrentConnStatus = AdapterCurrentStatus.EXTERNAL_LINKEDUP_WAITING_CREDS;
                }
                break;

            default:
                CurrentConnStatus = AdapterCurrentStatus.LINKEDUP;
                break;
            }

            _log.Info("LinkUpDone:  {0} -> {1}", previousStatus, CurrentConnStatus);
        }


        /// <summary>
        /// Report User Cancel event
        /// </summary>
        public void ReportCancel()
        {
            _sqmBuilder.ReportCancel();
        }

        /// <summary>
        /// Report Link Failure event
        /// </summary>
        public void ReportLinkFailure()
        {
            _sqmBuilder.ReportLinkFailure();
        }

        /// <summary>
        /// Report Authentication Failure, statusCode is additional diagnostics
        /// </summary>
        public void ReportAuthenticationFailure(int statusCode)
        {
            _sqmBuilder.ReportAuthenticationFailure(statusCode);
        }

        /// <summary>
        /// Report Authentication (EAP or Web) success, statusCode is additional diagnostics
        /// </summary>
        public void ReportAuthenticationSuccess(int statusCode)
        {
            _sqmBuilder.ReportAuthenticationSuccess(statusCode);
        }

        /// <summary>
        /// Report AmIOn success, statusCode is additional diagnostics
        /// </summary>
        public void ReportIAmOn(int statusCode)
        {
            _sqmBuilder.ReportIAmOn(statusCode);
        }

        /// <summary>
        /// Report Authentication Failover, statusCode is additional diagnostics
        /// </summary>
        public void ReportAuthenticationFailover(AuthenticatedNetwork nextNetwork, int statusCode)
        {
            _sqmBuilder.ReportAuthenticationFailover(nextNetwork, statusCode);
        }

        /// <summary>
        /// Report: GIS parameters
        /// </summary>
        public void ReportGISParameters(String accessLocation, String locationName, String loginURL)
        {
            _sqmBuilder.UpdateGISParameters(accessLocation, locationName, loginURL);
        }

        /// <summary>
        /// Report: request for new creds from GUI
        /// </summary>
        public void NewCredentialsRequested()
        {
            _sqmBuilder.NewCredentialsRequested();
        }

        /// <summary>
        /// Report: new creds (username, etc) replcae the old ones
        /// </summary>
        public void NewCredentialsProvided(List<AuthenticatedNetwork> matchingnetworks)
        {
            Logic.Assert(matchingnetworks.Count != 0);

            // This is a direct cast, so a state machine without the authenticated interface throws
            // here; the null check in the methods below only covers a null ConnectionSM.
            IAbstractAuthenticatedStateMachine sm = (IAbstractAuthenticatedStateMachine)ConnectionSM;
            int currentAuthNetworkIndex = sm.GetCurrentAuthNetworkIndex();

            // If the state machine's index is past the end of the new list it falls back to the
            // first entry; e.g. index 2 with a 2-item list uses item 0.
            if (matchingnetworks.Count <= currentAuthNetworkIndex)
            {
                currentAuthNetworkIndex = 0;
            }

            AuthenticatedNetwork authNetwork = matchingnetworks[currentAuthNetworkIndex];
            UniqueNetworkId uniqueNetworkId = authNetwork.OpenMobileNetwork.GetUniqueNetworkId();
            AuthenticationInfo authenticationInfo = authNetwork.AuthenticationInfo;

            // The state machine gets the whole list; only the chosen entry's credentials go to
            // SQM.
            sm.NewCredentialsProvided(uniqueNetworkId, matchingnetworks);

            _sqmBuilder.NewCredentialsProvided(authenticationInfo);
        }

        /// <summary>
        /// Gets the account name of the hot network from the state machine
        /// </summary>
        public string GetAccountNameOfHotNetwork()
        {
            String accountName = String.Empty;
            IAbstractAuthenticatedStateMachine sm = (IAbstractAuthenticatedStateMachine)ConnectionSM;
            if (sm != null)
            {
                accountName = sm.GetAccountNameOfHotNetwork();
            }
            return accountName;
        }

        /// <summary>
        /// Releases lock for the connection step because user has verified he is at a hot spot 
        /// </summary>
        public void ProceedAmIOn()
        {
            IAbstractAuthenticatedStateMachine sm = (IAbstractAuthenticatedStateMachine)ConnectionSM;
            if (sm != null)
            {
                sm.ProceedAmIOn();
            }
        }

        /// <summary>
        /// User has verified he is not at a hot spot 
        /// </summary>
        public void IgnoreAmIOn()
        {
            IAbstractAuthenticatedStateMachine sm = (IAbstractAuthenticatedStateMachine)ConnectionSM;
            if (sm != null)
            {
                sm.IgnoreAmIOn();
            }
        }

        /// <summary>
        /// WiFi Key Provided GUI, state machine assert otherwise
        /// </summary>
        /// <param name="key">WEP key provided</param>
        /// <param name="keyIndex">-1 for unknown; or index, 0 based</param>
        public void WifiNetworkKeyProvided(String key, int keyIndex)
        {
            IAbstractConnectionStateMachine sm = ConnectionSM;
            // Valid only for WiFi state machines; any other kind fails the assert, and then the
            // cast below throws.
            Logic.Assert(sm is IWiFiConnectionStatemachine);

            IWiFiConnectionStatemachine wsm = (IWiFiConnectionStatemachine)sm;
            wsm.WiFiNetworkKeyProvided(key, keyIndex);
        }

        /// <summary>
        /// User Consent Provided (allow roaming)
        /// </summary>
        /// <param name="userConsent"> to allow roaming</param>
        public void UserConsentProvided(bool userConsent)
        {
            _sqmBuilder.CreateUserRoamingAcceptanceRecord(userConsent);
        }

        /// <summary>
        /// Network Profile Provided, Asswrt state machine otherwise
        /// </summary>
        public void NetworkProfileProvided()
        {
            IAbstractConnectionStateMachine sm = ConnectionSM;
            Logic.Assert(sm is IWiFiConnectionStatemachine);

            IWiFiConnectionStatemachine wsm = (IWiFiConnectionStatemachine)sm;
            wsm.NetworkProfileProvided();
        }

        /// <summary>
        /// Update Usage & Statistics when usage is reported from NetworkMonitors.  It is meaning
        /// that we are still connected.
        /// </summary>
        /// <param name="evt"></param>
        public void UpdateUsageStatistics(MobilityService.Events.NetworkMonitoringEvent evt)
        {
            // Usage is counted only while CONNECTED; reports that arrive while connecting or
            // disconnecting are dropped.
            if (CurrentConnStatus != AdapterCurrentStatus.CONNECTED)
                return;

            if (evt is SessionUsageDataEvent)
            {
                long bytesReceived = evt.BytesReceived;
                long bytesSent = evt.BytesSent;
                bool alertfired = false;

                _sqmBuilder.UpdateUsage(bytesReceived, bytesSent);
                // A record is written only when the configured threshold for this media is
                // reached; alertfired says whether that crossing raised an alert.
                if (ConfigManager.ConfigManagerInstance.ThresholdReached(this.Adapter.DeviceInfo.Media, bytesSent, bytesReceived, ref alertfired))
                {
                    _sqmBuilder.CreateUsageRecord(bytesSent, bytesReceived, alertfired, "In Session");
                }

                // The history store is created again on every usage event.
                VenueHistoryStore venueHistoryStore = new VenueHistoryStore();

                venueHistoryStore.UpdateInSessionHistoryStats(bytesSent, bytesReceived, Adapter.DeviceInfo.Media);

            }
        }

        /// <summary>
        /// Update Usage & Statistics when usage is reported from CostControlEvent.  It is meaning
        /// that we are still connected.
        /// </summary>
        /// <param name="evt"></param>
        public void CreateUsageRecord(CostControlEvent evt)
        {
            if (evt is CostControlSQMUsageEvent)
            {
                CostControlSQMUsageEvent cdUsageEvent = evt as CostControlSQMUsageEvent;
                long bytesReceived = cdUsageEvent.BytesReceived;
                long bytesSent = cdUsageEvent.BytesSent;
                string record = cdUsageEvent.Record;
                // Cost-control records are always written and never report an alert, unlike
                // UpdateUsageStatistics.
                bool alertfired = false;

                _sqmBuilder.UpdateUsage(bytesReceived, bytesSent);
                _sqmBuilder.CreateUsageRecord(bytesSent, bytesReceived, alertfired, record);
            }

        }


        /// <summary>
        /// User Input Provided GUI, state machine assert otherwise
        /// </summary>
        /// <param name="token">input provied by user </param>
        /// <param name="InputRequestType"> command to driver </param>
        public void UserInputProvided(String token, EnumWlanInputRequestType InputRequestType)
        {
            IAbstractConnectionStateMachine sm = ConnectionSM;
            // Valid only for WiFi state machines, the same as for key and profile input.
            Logic.Assert(sm is IWiFiConnectionStatemachine);

            IWiFiConnectionStatemachine wsm = (IWiFiConnectionStatemachine)sm;
            wsm.UserInputProvided(token, InputRequestType);
        }

        /// <summary>
        /// Report AmIOn failure
        /// </summary>
        public void ReportAmIOnFailure()
        {
            _sqmBuilder.ReportAmIOnFailure();
        }

        /// <summary>
        /// Report IP Acquisition failure.
        /// </summary>
        public void ReportIPAcquireFailure()
        {
            _sqmBuilder.ReportIPAcquireFailure();
        }
    }
}
