/*
 * Handles the connection manager's side of the connection workflow. It reacts to link failures,
 * 802.1X profile arrivals and user-input requests, and can answer GTC token challenges
 * automatically from a soft token or a cached static password. It decides whether connects and
 * disconnects may go ahead, asking bus plug-ins through SendEPCmd, and it gives a connected
 * Ethernet adapter priority over other media. It also builds network lists for callers, writes SQM
 * records and tracks per-adapter disconnect-on-log-off data. The shared state is the _adapters
 * helpers, _disconnectReason and _inheritedNetworkCollection. HandleWaitingForUserInputEvent must
 * run first: it sets the CONNECTING_WAITING_USER_INPUT status and _pendingUiqueNetworkId, which
 * HandleGenericTokenProvidedEvent relies on when the answer arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.AmIOn;
using sydeTix.Authentication;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineConfigData;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.MobilityService.Events;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.NetworkConnectionsProfiler;
using sydeTix.NetworkServices;
using sydeTix.Ethernet;
using sydeTix.Ethernet.Events;
using sydeTix.RasAdapter;
using sydeTix.WiFi;
using sydeTix.WiFi.Events;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.SQM.SQMRecord;
using sydeTix.SQM.SQMRecorder;
using sydeTix.Utils;
using sydeTix.EPcmdHelper;
using sydeTix.SensitiveDataStore;
using ConnectionHistory = sydeTix.EngineDefinitions.ConnectionHistory;

namespace sydeTix.ConnectionsManager
{
    public sealed partial class ConnectionsManager : MobilityEngineTask, IConnectionsManager, IConnectionStateReporting
    {
        /// <summary>
        /// Finds the failing adapter's helper and drops the event with a log line if there is none.
        /// Otherwise it marks the failure on the helper, tells the UI whether the failure is fatal,
        /// posts the failure message on the bus and records the network as not inherited.
        /// </summary>
        private void HandleLinkFailureEvent(ConnectionFailureEvent evt)
        {
            UniqueNetworkId uniqueNetworkId = evt.UniqueNetworkId;
            AdapterId adapterID = uniqueNetworkId.AdapterId;
            AdapterConnectionHelper cur_conn_hlpr = GetAdapterConnectionHelper(adapterID);
            if (cur_conn_hlpr == null)
            {
                _log.Info("Adapter with id {0} is not found", adapterID);
                return;
            }

            // The cast assumes link-failure events always carry a LinkFailureInfo, and any other
            // type throws InvalidCastException. Only the Permanent category counts as fatal; every
            // other category goes to the UI as non-fatal.
            LinkFailureInfo info = (LinkFailureInfo) evt.ConnectionFailureInfo;
            bool isFatal = (info.Category == LinkFailureCategory.Permanent);
            // SqmErrorCode is read after this call, so the UI event carries whatever code the
            // helper holds once it has handled the failure.
            cur_conn_hlpr.ReportLinkFailure();

            // Dispatch the event to Connection UI 
            MobilityEngineEventDispatcher.DispatchEvent(new LinkFailureEvent(uniqueNetworkId,
                                                                             evt.ConnectionFailure, cur_conn_hlpr.SqmErrorCode, isFatal));

            string strErrCode;
            SendEPCmd("ReportConnectionFailure", "ConnManager.MsgFailedToConnect", out strErrCode);
            // Passing false means SkipDisconnectOnLogOff will not keep this adapter's network
            // connected on log-off when the registry setting is absent.
            SetDisconnectOnLogOffValues(adapterID, cur_conn_hlpr.NetworkName, false);
        }

        /// <summary>
        /// The profile goes to the adapter picked by FindWaitingAdapter, but only if that adapter
        /// is still in CONNECTING_WAITING_PROFILE. In every other case the event is only logged.
        /// </summary>
        private void HandleNetworkProfileProvidedEvent(_NetworkProfileProvidedEvent evt)
        {
            AdapterId adapterID;

            bool retval = FindWaitingAdapter(out adapterID);

            if (retval) { 
                AdapterConnectionHelper hpr = GetAdapterConnectionHelper(adapterID);

                if (hpr.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.CONNECTING_WAITING_PROFILE)
                {
                    hpr.NetworkProfileProvided();
                    _log.Info("Dispatched NetworkProfileProvidedEvent to workflow");
                }
                else
                {
                    _log.Info("Adapter waiting 8021x profile not found.");
                }
            }
            else
            {
                _log.Error("No waiting adapter was found.");
            }
        }

        /// <summary>
        /// Puts the adapter into the waiting-for-input state. A GTC challenge is answered
        /// automatically when possible, and anything not answered is forwarded to the UI as a
        /// UserInputRequiredEvent.
        /// </summary>
        private void HandleWaitingForUserInputEvent(ConnectionStateEvent evt)
        {
            AdapterId adapterID = evt.UniqueNetworkId.AdapterId;
            AdapterConnectionHelper cur_conn_hlpr = GetAdapterConnectionHelper(adapterID);
            Logic.Assert(cur_conn_hlpr != null, "HandleWaitingForUserInputEvent: Adapter with id {0} is not found", adapterID);
            cur_conn_hlpr.NetworkName = evt.UniqueNetworkId.NetworkName;  
            cur_conn_hlpr.CurrentConnStatus = AdapterConnectionHelper.AdapterCurrentStatus.CONNECTING_WAITING_USER_INPUT;
            // The status and the pending id are set before any answer is produced.
            // HandleGenericTokenProvidedEvent needs both the CONNECTING_WAITING_USER_INPUT status
            // and this id to route the response.
            cur_conn_hlpr._pendingUiqueNetworkId = evt.UniqueNetworkId;

            // The cast assumes the state info of a waiting-for-input event is a
            // UserInputRequestInfo.
            UserInputRequestInfo info = (UserInputRequestInfo) evt.ConnectionStateInfo;

            switch (info.InputRequestType)
            {
                // An Unknown request type skips challenge handling and goes straight to the UI
                // event below.
                case EnumWlanInputRequestType.Unknown:
                    break;

                case EnumWlanInputRequestType.GTCChallenge:
                    if (!string.IsNullOrEmpty(info.ServerMessage))
                    {
                        //Mask the pin and otps before logging.
                        Regex removehippen = new Regex(@"\d{1,8}");
                        // Each run of up to eight digits becomes four asterisks. For example, "PIN
                        // 123456789" matches "12345678" and then "9", so it is logged as "PIN
                        // ********".
                        _log.Info("Token authentication in progress; server msg is: {0}", removehippen.Replace(info.ServerMessage, "****"));
                    }

                    // token authentication
                    if (HandleServerChallengeEvent(evt.UniqueNetworkId, info.ServerMessage))
                        return;
                    // Reached only when HandleServerChallengeEvent returned false, so the
                    // challenge still needs the user.
                    break;

                default:
                    Logic.Fail("Un-supported user input request");
                    break;

            }

            // The UI receives the unmasked server message; only the log copy above is masked.
            MobilityEngineEventDispatcher.DispatchEvent(
                new UserInputRequiredEvent(evt.UniqueNetworkId, evt.ConnectionState, evt.IsFinalState, info.InputRequestType, info.ServerMessage));
        }

        /// <summary>
        /// Handles the server message.
        /// </summary>
        /// <param name = "uniqueNetworkId"></param>
        /// <param name = "message"></param>
        /// <returns></returns>
        private bool HandleServerChallengeEvent(UniqueNetworkId uniqueNetworkId, string message)
        {
            // Returns true only when an answer was dispatched on the user's behalf. That happens
            // either as a generated soft-token response or as a cached static password; every
            // other path leaves the challenge for the UI.
            bool bIsHandled = false;
            string accountName;
            AttributeToken token = TokenConfigHelper.FindCampusAccountAttribute(uniqueNetworkId, out accountName);
            // The token type is compared case-insensitively with the SoftToken name, e.g.
            // "softtoken" matches.
            if (token != null && token.TokenType.ToLower() == EnumTokenType.SoftToken.ToString().ToLower())
            {
                string strTokenId = String.Empty;
                string strTokenPin = String.Empty;

                _log.Info("Trying to connect with softoken");

                AccountInfo accInfo = new AccountInfo();
                // The account named by the token lookup supplies the username from which the token
                // id is derived.
                MultiAccountMgr.Instance.GetAccount(accountName, ref accInfo);
                //Gets the username from the account.
                String strUsername = accInfo.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_USERNAME].Value;

                // Without a username no token id is derived, so nothing is generated and the
                // method returns false.
                if (!string.IsNullOrEmpty(strUsername))
                {
                    strTokenId = token.GetTokenIdFromUserName(strUsername);
                }
                if (!string.IsNullOrEmpty(strTokenId))
                {
                    EnumTokenError Tokenerror = token.GetResponseForServerChallenge(strTokenId, message, out strTokenPin);
                    // A SavePin result only saves the PIN and leaves the challenge
                    // unhandled, so the user is still prompted. A UserPromptNeeded result also
                    // falls through to the prompt.
                    if (Tokenerror == EnumTokenError.SavePin)
                        TokenConfigHelper.SaveTokenPin(uniqueNetworkId, strTokenPin);
                    else if (Tokenerror != EnumTokenError.UserPromptNeeded)
                    {
                        // Any other result counts as an answer, and the value produced from the
                        // challenge is sent as a GTC input for the waiting adapter.
                        DispatchClientToEngineEvent(new _UserInputProvidedEvent(strTokenPin, message, true, EnumWlanInputRequestType.GTCChallenge));
                        bIsHandled = true;
                    }
                }
            }
            else if (token != null && string.Equals(token.TokenType, EnumTokenType.None.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                // A token of type None sends nothing, so false is returned and the server message
                // reaches the user.
                _log.Verbose("Show the server message to the user to get the response from the user");
            }
            else if (!string.IsNullOrEmpty(accountName) && CampusConfigHelper.UseStaticPasswordForGTC())
            {
                ///
                /// If Static Tokens are configured in network properties then don't show password popup and configire static token as password in wireless settings profile
                /// 
                AccountInfo accountInfo = new AccountInfo();
                // This branch runs only when no SoftToken or None token matched, an account name
                // was found and policy asks for static passwords on GTC.
                MultiAccountMgr accmgr = MultiAccountMgr.Instance;
                accmgr.GetAccount(accountName, ref accountInfo);


                IAccountAttribute accountPwdAttrib = null;
                // A missing password attribute leaves the challenge unhandled.
                if (accountInfo.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, out accountPwdAttrib))
                {
                    string strPassword = accountPwdAttrib.Value;
                    // The password is used only when it is cached (CacheType not NONE) and
                    // non-empty; otherwise the user is prompted.
                    if (accountPwdAttrib.CacheType != ENUMCACHETYPE.NONE && !string.IsNullOrEmpty(strPassword))
                    {
                        DispatchClientToEngineEvent(new _UserInputProvidedEvent(strPassword, message, true, EnumWlanInputRequestType.GTCChallenge));
                        _log.Info("Server message to the user is handled by passing on the password");
                        bIsHandled = true;
                    }
                }
            }
            return bIsHandled;
        }

        /// <summary>
        /// Takes a GTC response for the adapter chosen by FindWaitingAdapter. For a soft-token
        /// account the response may first be stored as the PIN. It is then handed to the adapter
        /// only if that adapter is still waiting for input.
        /// </summary>
        private void HandleGenericTokenProvidedEvent(_UserInputProvidedEvent evt)
        {
            AdapterId adapterID;
            bool retval = FindWaitingAdapter(out adapterID);
            string serverMessage = evt.ServerMessage as string;

            if (retval)
            {
                AdapterConnectionHelper hpr = GetAdapterConnectionHelper(adapterID);
                string accountName = String.Empty;
                // Uses the network id stored by HandleWaitingForUserInputEvent, not any id from
                // the event.
                AttributeToken token = TokenConfigHelper.FindCampusAccountAttribute(hpr._pendingUiqueNetworkId, out accountName);

                if (token != null && token.TokenType.ToLower() == EnumTokenType.SoftToken.ToString().ToLower())
                {
                    if (evt.IsUserResponse)
                    {
                        // Only responses flagged as coming from the user are checked. The token
                        // decides from the server message and the answer whether to save the
                        // answer as the PIN.
                        EnumTokenError Tokenerror = token.GetActionForUserResponse(serverMessage, evt.Response);
                        // A null response is never saved, even when the token asks for SavePin.
                        if (Tokenerror == EnumTokenError.SavePin && evt.Response != null)
                            TokenConfigHelper.SaveTokenPin(hpr._pendingUiqueNetworkId, evt.Response);
                    }
                }

                // A response that arrives after the adapter has left the waiting state is logged
                // and dropped.
                if (hpr.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.CONNECTING_WAITING_USER_INPUT)
                {
                    hpr.UserInputProvided(evt.Response, evt.InputRequestType);
                    _log.Info("Dispatched _UserInputProvidedEvent to workflow");
                }
                else
                {
                    _log.Info("Adapter waiting for token is not found.");
                }
            }
            else
            {
                _log.Info("No waiting adapter was found.");
            }
        }

        /// <summary>
        /// Starts the quality test asynchronously through the profiler singleton;
        /// HandleCancelConnectionQualityTestEvent cancels it through the same instance.
        /// </summary>
        private void HandleTestConnectionQualityEvent()
        {
            ConnectionsProfilerManager.Instance.AsyncTestConnectionQuality();
        }
		
        private void HandleCancelConnectionQualityTestEvent()
        {
            ConnectionsProfilerManager.Instance.CancelConnectionQualityTest();
        }

        /// <summary>
        /// Both test flags are asked of the profiler on every call; nothing is cached here.
        /// </summary>
        public bool IsAutoConnectionQualityTestEnabled()
        {
            return ConnectionsProfilerManager.Instance.IsAutoConnectionQualityTestEnabled();
        }

        public bool IsManualConnectionQualityTestEnabled()
        {
            return ConnectionsProfilerManager.Instance.IsManualConnectionQualityTestEnabled();
        }

        /// <summary>
        /// Walks the adapters in array order. It stops with no event if it meets one that is
        /// connected or connecting. It force-connects the first free, linked-up adapter whose
        /// network is listed, and otherwise starts a normal auto-connect over all networks.
        /// Exceptions are logged and swallowed.
        /// </summary>
        private void HandleForceAutoConnectRequest()
        {
            try
            {
                AbstractMobilityEngineEvent ntwrkEvt = null;
                List<OpenMobileNetwork> ntwks;
                // Check to see if we are connected or linked up already.
                // If so, force to connect to that network.
                ntwks = GetAllNetworks();
                // With no adapters nothing is dispatched at all, not even the plain auto-connect.
                if (_adapters.Length > 0)
                {
                    //If connmgr is in linkedup state or in connected state, 
                    //then cannot forceautoconnect because forceautoconnect is equal
                    //to dataplan connect
                    foreach (AdapterConnectionHelper hpr in _adapters)
                    {
                        AdapterConnectionHelper cur_conn_hlpr = hpr;
                        // Only adapters visited before the loop breaks are checked, so a connected
                        // adapter later in the array does not stop a force-connect picked earlier.
                        if (cur_conn_hlpr.IsConnected() || cur_conn_hlpr.IsConnectionInProgress())
                        {
                            _log.Info("Will not ForceAutoConnect- Adapter <{0}> already in state <{1}>",
                                      cur_conn_hlpr.Adapter.DeviceInfo.Description, cur_conn_hlpr.CurrentConnStatus);
                            return;
                        }

                        if (CanForceAutoConnect(cur_conn_hlpr))
                        {
                            // A null network list skips the eligible adapter and moves on to the
                            // next one.
                            if (ntwks != null)
                            {
                                // The match is on network name alone, using exact string equality.
                                OpenMobileNetwork o = ntwks.Find(delegate(OpenMobileNetwork omntwk)
                                                                 { return omntwk.NetworkName == cur_conn_hlpr.NetworkName; });
                                if (o != null)
                                {
                                    _log.Info("ForceAutoConnect to network <{0}>, adapter state <{1}>",
                                              o.NetworkName, cur_conn_hlpr.CurrentConnStatus);
                                    ntwrkEvt = (new ExecuteForceAutoConnectEvent(o));
                                    break;
                                }

                                _log.Error("Error. Unable to find network that is linked-up to force autoconnect...");
                                // The loop ends at the first eligible adapter whether or not its
                                // network was found. When it was not found, ntwrkEvt stays null
                                // and the plain auto-connect below is used.
                                break;
                            }
                        }
                    }
                    // Example: adapter 1 is LINKEDUP on "X" and "X" is listed, so
                    // ExecuteForceAutoConnectEvent(X) is sent. If no adapter is eligible,
                    // ExecuteAutoConnectEvent receives the whole list, which may be null.
                    MobilityEngineEventDispatcher.DispatchEvent(ntwrkEvt ?? new ExecuteAutoConnectEvent(ntwks));
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error occurred while Force auto-connecting...");
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Posts the VPN-policy-breach message on the bus, then disconnects each CONNECTED adapter
        /// that plug-ins allow to go. Open Ethernet is left connected, while secure Ethernet is
        /// treated like any other media.
        /// </summary>
        private void HandleAutoDisconnectRequest()
        {
            string msgReceived;
            SendEPCmd("HandleAutoDisconnectRequest", "ConnManager.MsgVpnPolicyBreach", out msgReceived);

            foreach (AdapterConnectionHelper hpr in _adapters)
            { 
                if (hpr != null &&
                    hpr.Adapter.DeviceInfo.Media == EnumMediaType.Ethernet &&
                    !hpr.IsSecureEthernet)
                {
                    _log.Info("Connected media is Open Ethernet, ignoring autodisconnect request");
                } 
                else if (hpr.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.CONNECTED && IsAllowedToDisconnect())
                {
                    // IsAllowedToDisconnect is asked again for every connected adapter, so with
                    // several connections the plug-ins may be skipped.
                    hpr.Disconnect(EnumDisconnectReason.DEFAULT_DISCONNECT_REASON);
                    
                    // _disconnectReason is shared state holding the reason of the most recent
                    // disconnect made here.
                    _disconnectReason = EnumDisconnectReason.DEFAULT_DISCONNECT_REASON;
                    _log.Info("set _disconnectReason = {0}", _disconnectReason);
                }
            }
        }

        /// <summary>
        /// Only an adapter that is linked but not connected may be force-connected: LINK_LOCAL,
        /// LINKEDUP or EXTERNAL_LINKEDUP_WAITING_CREDS. Null and all other states give false.
        /// </summary>
        private bool CanForceAutoConnect(AdapterConnectionHelper hpr)
        {
            if (hpr == null)
                return false;

            // connect to a network only when it is free
            if (hpr.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.LINK_LOCAL ||
                hpr.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.LINKEDUP ||
                hpr.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.EXTERNAL_LINKEDUP_WAITING_CREDS)
                return true;
            return false;
        }

        /// <summary>
        /// Allows the connect without asking plug-ins in two cases: the connected adapter is moving
        /// to a different network, or any adapter is already connected. Otherwise it publishes the
        /// adapter's media type and sends PreConnect, and only a Cancel reply blocks.
        /// </summary>
        public bool IsAllowedToConnect(UniqueNetworkId uniqueNetwrkID, AdapterId connectedAdapterId)
        {
            if (connectedAdapterId != null)
            {
                AdapterConnectionHelper hpr = GetAdapterConnectionHelper(uniqueNetwrkID.AdapterId);
                // Example: adapter A connected to "Home" asks for A/"Office", which returns true
                // at once. A request for A/"Home" falls through to the checks below.
                if (uniqueNetwrkID.AdapterId.Equals(connectedAdapterId) && !uniqueNetwrkID.NetworkName.Equals(hpr.Adapter.NetworkName))
                    return true;
            }
            // Any existing connection, even a single one, skips the PreConnect check.
            if (GetConnectedAdapterCount() > 0)
            {
                _log.Info("More than 1 connection, don't send PreConnect msg to plugins, allow to connect.");
                return true;
            }

            AdapterConnectionHelper curr_adapter_helper = GetAdapterConnectionHelper(uniqueNetwrkID.AdapterId);
            if (curr_adapter_helper != null)
            {
                var netDeviceType = curr_adapter_helper.Adapter.DeviceInfo.Media;
                // The mediaType bus variable is written before PreConnect so plug-ins can read it;
                // GetCurrentSessionStats reads the same variable later.
                EPCmdProxy.Instance.SetBusVariable(new BusVariable("mediaType", netDeviceType.ToString(), EnumVarMode.System), true);
            }

            EPCmdProxy epCmdProxy = EPCmdProxy.Instance;
            // Dispatch preConnect event
            string msgReceived;
            EPCmdProxy.MsgReturnAction action = SendEPCmd("IsAllowedToConnect", "ConnManager.MsgPreConnect",
                                                          out msgReceived);

            // Only Cancel denies the connect; every other reply allows it.
            if (action == EPCmdProxy.MsgReturnAction.Cancel)
            {
                _log.Info("Message from Bus : {0}, cannot connect. ", msgReceived);
                return false;
            }

            return true;
        }

        /// <summary>
        /// With two or more connections the disconnect is allowed outright. With zero or one,
        /// PreDisconnect is sent and only a Cancel reply blocks it.
        /// </summary>
        private bool IsAllowedToDisconnect()
        {
            if (GetConnectedAdapterCount() > 1)
            {
                _log.Info("More than 1 connection, don't send PreDisconnect msg to plugins, allow to disconnect.");
                return true;
            }

            string msgReceived;
            EPCmdProxy.MsgReturnAction action = SendEPCmd("IsAllowedToDisconnect",
                                                          "ConnManager.MsgPreDisconnect", out msgReceived);

            if (action == EPCmdProxy.MsgReturnAction.Cancel)
            {
                _log.Info("Message from Bus : {0}, cannot disconnect ", msgReceived);
                return false;
            }
            return true;
        }

        private bool IsEthernet(EnumMediaType mediaType)
        {
            return mediaType == EnumMediaType.Ethernet;
        }

        /// <summary>
        /// Returns true as soon as any network from GetWarmNetworks sits on an adapter whose media
        /// is Ethernet. An empty list gives false.
        /// </summary>
        private bool IsEthernetAttached()
        {
            List<OpenMobileNetwork> ntwks = GetWarmNetworks();
            foreach (OpenMobileNetwork ntwk in ntwks)
            {
                AdapterId adapterId = ntwk.DeviceID;

                AdapterConnectionHelper hpr = GetAdapterConnectionHelper(adapterId);
                if (IsEthernet(hpr.Adapter.DeviceInfo.Media))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the first network whose name matches exactly (case-sensitive) and whose provider
        /// is UNKNOWN. ntwk is written only on a match and left as passed in otherwise.
        /// </summary>
        private bool IsProvisionedNetwork(string networkName, ref OpenMobileNetwork ntwk)
        {
            bool rc = false;

            List<OpenMobileNetwork> ntwks = GetAllNetworks();

            if (ntwks == null || ntwks.Count == 0 )
            {
                return rc;
            }

            foreach (OpenMobileNetwork net in ntwks)
            {
                if (net.NetworkName.Equals(networkName) && net.NetworkProvider ==EnumProviderType.UNKNOWN)
                {
                    rc = true;
                    ntwk = net;
                    break;
                }
            }

            return rc;
        }

        /// <summary>
        /// Runs only while Ethernet is attached and the target is not an ICS ad hoc network. It
        /// then disconnects every warm non-Ethernet adapter, leaving adapters with MNAATEnabled
        /// connected.
        /// </summary>
        private void EnforceEthernetRestrictions(AdapterId guid, UniqueNetworkId networkId)
        {
            //if ethernet is not attached, skip all operations in this function
            if (!IsEthernetAttached())
                return;

            if (IsICSAdhocNetwork(networkId))
            {
                _log.Info("The NETWORK is adhoc hence skipping enforce ethernet");
                return;
            }

            //If ethernet is attached, connnect the ethernet network first and disconnect
            //the wireless networks who branch directly from ethernet.
            List<OpenMobileNetwork> ntwks = GetWarmNetworks();
            foreach (OpenMobileNetwork ntwk in ntwks)
            {
                AdapterId adapterId = ntwk.DeviceID;

                AdapterConnectionHelper hpr = GetAdapterConnectionHelper(adapterId);
                // Dont Disconnect the secure adapter if war dialer is in progress
                if (!IsEthernet(hpr.Adapter.DeviceInfo.Media) && hpr.Adapter.DeviceInfo.Media != EnumMediaType.Ethernet && !hpr.MNAATEnabled)
                {
                    // The network-switch variable and _disconnectReason are set before Disconnect,
                    // so both already show the Ethernet enforcement reason when the disconnect
                    // starts.
                    SetNetworkSwitchVariableIntoBus();
                    _disconnectReason = EnumDisconnectReason.DISCONNECT_ON_ETHERNET_ENFORCEMENT;
                    hpr.Disconnect(EnumDisconnectReason.DISCONNECT_ON_ETHERNET_ENFORCEMENT);
                    _log.Info("Ethernet connection detected. Disconnecting - {0}[{1}]",
                              hpr.Adapter.DeviceInfo.Media.ToString(), hpr.NetworkName);
                }
            }
        }

        /// <summary>
        /// Decides whether a new connection may start, based on the one adapter reported by
        /// DoesConnectedAdapterExist. With no connection, or with a non-Ethernet connection, it
        /// allows. With Ethernet connected and no MNAAT attach on the requester, only an Ethernet
        /// request can pass.
        /// </summary>
        private bool AllowConnection(AdapterId requestedAdapterId)
        {
            //Get the connected adapter
            AdapterId connectedAdapterId;
            bool rc = DoesConnectedAdapterExist(out connectedAdapterId);
            //If no connection exists allow the new connection
            if( !rc )
            {
                _log.Verbose("No Connected Adapter. Allow connection");
                return true;
            }

            AdapterConnectionHelper requestedAdapterHelper = GetAdapterConnectionHelper(requestedAdapterId);
            AdapterConnectionHelper connectedAdapterHelper = GetAdapterConnectionHelper(connectedAdapterId);
            //The following  block of code applies when there is an ethernet cable connected to the device

            if (IsEthernet(connectedAdapterHelper.Adapter.DeviceInfo.Media) &&
                !requestedAdapterHelper.MNAATEnabled /*Don't apply restrictions if an attach is in progress*/)
            {
                //If the connected media is ethernet, allow a secure ethernet connection
                //only while the ethernet connection is not established; block any other network
                if (requestedAdapterHelper.Adapter.DeviceInfo.Media == EnumMediaType.Ethernet)
                {
                    // Example: a secure Ethernet request while the wired adapter is only linked up
                    // returns true; once the wired adapter is CONNECTED it returns false.
                    if (connectedAdapterHelper.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.CONNECTED)
                    {
                        return false;
                    }
                   return true;
                }
               
                // Any non-Ethernet request is refused while Ethernet holds the connection.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the state on the adapter's helper when one exists. It dispatches the progress
        /// event even when no helper was found, except for LoggedOff.
        /// </summary>
        private void SetnPostConnectionProgressEvent(UniqueNetworkId uniqueNetworkId, ConnectionState connectionState, bool isFinalState)
        {
            AdapterConnectionHelper connection_helper = GetAdapterConnectionHelper(uniqueNetworkId.AdapterId);
            if (connection_helper != null)
                connection_helper.ConnectionState = connectionState;

            // A LoggedOff state is stored on the helper but is not reported as progress.
            switch (connectionState)
            {
                case ConnectionState.LoggedOff:
                    break;
                default:
                    MobilityEngineEventDispatcher.DispatchEvent(new ConnProgressEvent(uniqueNetworkId, connectionState, isFinalState));
                    break;
            }
        }

        /// <summary>
        /// A null ConnectingNetwork means nothing is connecting, so the result is false without
        /// calling Equals.
        /// </summary>
        private bool IsConnectingNetwork(UniqueNetworkId uniqueNetworkId)
        {
            return ConnectingNetwork != null && uniqueNetworkId.Equals(ConnectingNetwork);
        }

        //To respond to the query from the DM, that the UI is ready to receive 
        //messages and indicate if the Mobility Client is up already
        #region IConnectionsManager Members

        /*
         * This method dispatches the event indicating whether UI is ready to receive 
         * messages and whether Mobility Client is already up 
         * (1. If the Mobility Client is already up, UI
         * knows that the DM was restarted, 2. If the Mobility Client
         * is not up, UI knows that Mobility Client started for the first time and hence
         * does the associated cleanup)
         */

        public void SetUIReady(int processId, bool initialized)
        {
            MobilityEngineEventDispatcher.DispatchEvent(new UIAvailableEvent(processId, initialized));
        }
        #endregion IConnectionsManager Members

        #region ISQMAdapter
        /// <summary>
        /// Null or empty XML is ignored; otherwise a new helper writes the record on each call.
        /// </summary>
        public void CreateApplicationRecord(string xmlAppRecordString)
        {
            if (!string.IsNullOrEmpty(xmlAppRecordString))
            {
                SQMApplicationHelper Helper = new SQMApplicationHelper();
                Helper.SQMCreateApplicationRecord(xmlAppRecordString);
            }
        }

        /// <summary>
        /// The same rule applies here: empty input writes no audit record.
        /// </summary>
        public void CreateEvenAuditRecord(string xmlEventAuditRecordString)
        {
            if (!string.IsNullOrEmpty(xmlEventAuditRecordString))
            {
                SQMEventAuditHelper Helper = new SQMEventAuditHelper();
                Helper.SQMCreateEventAuditRecord(xmlEventAuditRecordString);
            }
        }

        public void CreateUserAcceptanceRecord
            (EnumUserAcceptanceSource source,
            EnumUserAccepted accepted)
        {
            SQMUserAcceptanceHelper Helper = new SQMUserAcceptanceHelper();
            SQMUserAcceptanceParams priorityParams = new SQMUserAcceptanceParams();
            // The "u" format writes the UTC time in universal sortable form ending in "Z".
            priorityParams.AcceptDate = DateTime.UtcNow.ToString("u");
            priorityParams.Accepted = accepted;
            priorityParams.Matter = source;

            Helper.SQMCreateUserAcceptanceRecord(priorityParams);
        }

        #endregion ISQMAdapter

        #region IVenueDescoveryEngine
        /*
         * This method returns all connection history present in the stats file.
         * In adapter layer the file is read.
         */
        public List<ConnectionHistory> GetConnectionHistory()
        {
            // The list is created here and passed by ref, so the store fills it or replaces it.
            List<ConnectionHistory> connectionsHistory = new List<ConnectionHistory>();
           
            VenueHistoryStore sm = new VenueHistoryStore();
            
            sm.GetConnectionHistory(ref connectionsHistory);

            return connectionsHistory;
        }
        
        /*
         * This method returns one stats record for the current session.
         * In adapter layer the file is read.
         */
        public ConnectionHistory GetCurrentSessionStats()
        {
            // Uses the media type last published by IsAllowedToConnect.
            string mediaType = EPCmdProxy.Instance.GetBusVariableValue("mediaType", false);
            VenueHistoryStore sm = new VenueHistoryStore();
            return sm.GetCurrentSessionStats(mediaType);
        }
        #endregion IVenueDescoveryEngine

        #region Utility methods
        
        /// <summary>
        /// True when GetAdaptersByMedia returns at least one adapter whose media is MobileData.
        /// Both a null list and an empty list give false.
        /// </summary>
        private bool IsMBDeviceAvailable()
        {
            bool res = false;

            List<GenericAdapter> mbAdapters = GetAdaptersByMedia(EnumMediaType.MobileData);
            if (mbAdapters == null)
            {
                _log.Info("No MB devices detected.");
                return res;
            }

            foreach (GenericAdapter adapter in mbAdapters)
            {
                if (adapter.DeviceInfo.Media == EnumMediaType.MobileData)
                {
                    res = true;
                    _log.Info("MB device available.");
                    break;
                }
            }
            return res;
        }

        private AbstractConnectionStateMachine GetConnectionStateMachine(EnumMediaType mediaType)
        {
            // Takes the first helper in _adapters order with the requested media and skips null
            // helpers and helpers with no adapter. With two WiFi adapters, only the first one's
            // state machine is returned.
            var output = _adapters.FirstOrDefault(o => o != null && o.Adapter != null && o.Adapter.DeviceInfo.Media == mediaType);
            if (output != null)
            {
                return output.ConnectionSM;
            }
            else
                return null;
        }

        private List<OpenMobileNetwork> GetAllNetworks()
        {
            return NetworkService.NetworkReporter.GetAllNetworks();
        }


        private OpenMobileNetwork GetOpenMobileNetwork(UniqueNetworkId uniqueNetworkId)
        {
            // A null id, a null list or an empty list all give null; otherwise the first match is
            // returned.
            OpenMobileNetwork network = null;
            if (uniqueNetworkId != null)
            {
                List<OpenMobileNetwork> list = GetAllNetworks();
                if (list != null && list.Count > 0)
                    network = list.Find(delegate(OpenMobileNetwork om) { return om.GetUniqueNetworkId() == uniqueNetworkId; });
            }
            return network;
        }

        /// <summary>
        /// The name matches case-insensitively, e.g. "office" finds "Office". An unknown name is
        /// silently ignored.
        /// </summary>
        public void ConnectToNetwork(string networkName)
        {
            List<OpenMobileNetwork> networks = GetAllNetworks();
            var network = networks == null ? null : networks.FirstOrDefault(o => string.Equals(o.NetworkName, networkName, StringComparison.OrdinalIgnoreCase));
            if (network != null)
            {
                MobilityEngineEventDispatcher.DispatchEvent(new ExecuteForceAutoConnectEvent(network));
            }
        }

        public string GetAllNetworksStr()
        {
            return GetNetworksStr(o => true /*include all*/);
        }

        public string GetAvailableProvisionedNetworksStr()
        {
            // Includes CUSTOMER, PERSONAL and UNKNOWN providers; every other provider type is left
            // out.
            return GetNetworksStr(o =>
                {
                    bool shouldInclude = false;
                    switch (o.NetworkProvider)
                    {
                        case EnumProviderType.CUSTOMER :
                        case EnumProviderType.PERSONAL:
                        case EnumProviderType.UNKNOWN:
                            shouldInclude = true;
                            break;
                    }
                    return shouldInclude;
                });
        }

        /// <summary>
        /// Joins the filtered, non-empty network names with commas and no spaces. Names "A", "" and
        /// "B" give "A,B", duplicates are kept, and with no networks the result is an empty string.
        /// </summary>
        private string GetNetworksStr(
            Func<OpenMobileNetwork, bool> shouldIncludeCallback)
        {
            StringBuilder sb = new StringBuilder();
            
            var networks = GetAllNetworks();
            if (networks != null && networks.Count > 0)
            {
                var networkNames = networks.Where(shouldIncludeCallback).Select(o => o.NetworkName).Where(o => !string.IsNullOrEmpty(o));
                foreach (string name in networkNames)
                {
                    if (sb.Length > 0)
                        sb.Append(',');
                    sb.Append(name);
                }
            }
                
            return sb.ToString();
        }

        /// <summary>
        /// Acts only when no Ethernet is attached and no adapter is linked. It calls
        /// RestoreNativeConnections on each WiFi adapter in turn. An exception is logged, and it
        /// ends the loop for any adapters still left.
        /// </summary>
        private void RestoreNativeConnections()
        {
            try
            {
                //Restores only when all links are disconnected and ethernet is not attached
                if (!IsEthernetAttached() && !DoesLinkedAdapterExist())
                {
                    List<GenericAdapter> adapters = GetAllAdapters();
                    if (adapters != null)
                    {
                        foreach (GenericAdapter adapter in adapters)
                        {
                            sydeTix.WiFi.WifiAdapter link = adapter as sydeTix.WiFi.WifiAdapter;
                            if (link != null)
                            {
                                link.RestoreNativeConnections();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }


        /// <summary>
        /// Returns false when no adapter has the given media; otherwise it resumes that adapter's
        /// state machine and returns true.
        /// </summary>
        private bool ResumeStateMachine(EnumMediaType media)
        {
            //Gets the corresponding connection state machine for the media type
            AbstractConnectionStateMachine ConnectionStateMachine = GetConnectionStateMachine(media);
            bool bRetCode = (null != ConnectionStateMachine);
            //Resumes the state machine
            if (bRetCode)
            {
                ConnectionStateMachine.Resume();
            }
            return bRetCode;
        }

        /// <summary>
        /// Updates the entry for adapterId in place when one exists and adds a new one otherwise.
        /// Any exception, such as from Add, is logged and swallowed.
        /// </summary>
        private void SetDisconnectOnLogOffValues(AdapterId adapterId, string networkName, bool IsInherited)
        {
            try
            {
                bool isFoundInCollection = false;

                // With an empty collection the lookup is skipped and the entry is added directly.
                if (_inheritedNetworkCollection.Count > 0)
                {
                    Logic.Assert(adapterId != null, "Adapter ID is  empty");
               
                    InheritedNetwork inheritedNetwork;
                    if (_inheritedNetworkCollection.TryGetValue(adapterId, out inheritedNetwork))
                    {
                        inheritedNetwork.AdapterId = adapterId;
                        inheritedNetwork.NetworkName = networkName;
                        inheritedNetwork.IsInherited = IsInherited;
                        isFoundInCollection = true;
                    }
                    else 
                    {
                        _log.Info("Adapter ID {0} not found in the _adapterCollection", adapterId);
                    }
                }

                //If the key value pair is already not present, create new and add
                if (!isFoundInCollection)
                {
                    _log.Info("Adapter ID {0} not found in the inherited network collection", adapterId);
                    InheritedNetwork inheritedNetwork = new InheritedNetwork();
                    inheritedNetwork.AdapterId = adapterId;
                    inheritedNetwork.NetworkName = networkName;
                    inheritedNetwork.IsInherited = IsInherited;
                    _inheritedNetworkCollection.Add(adapterId, inheritedNetwork);
                }
                
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// This method returns if the adapter should not be disconnected during LogOff
        /// </summary>
        /// <param name="adapterId"></param>
        /// <returns></returns>
        private bool SkipDisconnectOnLogOff(AdapterId adapterId, OpenMobileNetwork net)
        {
            bool skipDisconnect = false;

            try
            {
                bool? dolo = GetDisconnectOnLogOffSetting();
                _log.Verbose("dolo:{0}", dolo.HasValue ? dolo.Value.ToString().ToUpperInvariant() : "NONE");

                if (dolo.HasValue)
                {
                    skipDisconnect = !dolo.Value;
                }
                else
                {
                    //Disconnect the enterprise network from the adapter only if it was inherited 
                    //to disconnect on Log Off automatically. 
                    // i.e. if it was connected later then retain upon Log Off
                    if (net.NetworkProvider != EnumProviderType.UNKNOWN  && _inheritedNetworkCollection.Count > 0)
                    {
                        Logic.Assert(adapterId != null, "Adapter ID is  empty");
                        InheritedNetwork inheritedNetwork;
                        if (_inheritedNetworkCollection.TryGetValue(adapterId, out inheritedNetwork) &&
                            inheritedNetwork.NetworkName == net.GetUniqueNetworkId().NetworkName &&
                            inheritedNetwork.IsInherited)
                        {
                            // An entry written with IsInherited false, as HandleLinkFailureEvent
                            // does, never reaches this line.
                            skipDisconnect = true;
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            _log.Verbose("skipDisconnect={0}", skipDisconnect);
            return skipDisconnect;
        }

        /// <summary>
        /// Reads the string value "dolo" under the machine's client registry path. "True" or
        /// "False" in any case gives true or false. A missing key, a missing value, a non-string
        /// value or other text such as "1" gives null, which SkipDisconnectOnLogOff treats as
        /// unset.
        /// </summary>
        private bool? GetDisconnectOnLogOffSetting()
        {
            bool? res = null;

            try
            {
                string key = Consts.LocalMachine_MobilityClientRegistryPath;
                string val = string.Empty;
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(key))
                {
                    if (rk != null)
                    {
                        string dolo = rk.GetValue("dolo") as string;
                        res = string.Equals(dolo, bool.TrueString, StringComparison.OrdinalIgnoreCase) ? true :
                            string.Equals(dolo, bool.FalseString, StringComparison.OrdinalIgnoreCase) ? false : (bool?)null;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return res;
        }


        private void DispatchEventToConnectionManager(AbstractConnectionStateProgressEvent evt)
        {
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }
        #endregion Utility methods
    }
}
