/*
 * Defines the private request events that ConnectionsManager raises for itself when a client asks
 * for an action. It also implements the IConnectionStateReporting callbacks: each one wraps an
 * authenticator report in a public event and dispatches it to the manager, passes it to the
 * adapter's AdapterConnectionHelper when one is found, or does both. Authenticator failures are
 * turned into SQM codes that are never zero. Static helpers below the class build an
 * AuthenticationInfo from a stored account, write to the console only in interactive sessions,
 * look up an adapter's network name and log DHCP details for an interface. Two small property bags
 * describe inherited and shared connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.NetworkStructs;
using sydeTix.CMPolicyMgr;
using sydeTix.MobilityService.Events;
using sydeTix.Ethernet.Events;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.AdapterCommon;
using sydeTix.TroubleshootLogger;





namespace sydeTix.ConnectionsManager
{
    /// <summary>
    /// ConnectionsManager class.
    /// </summary>
    public sealed partial class ConnectionsManager : MobilityEngineTask, IConnectionsManager, IConnectionStateReporting
    {

        #region Events

        #region Client-to-Engine Events

        /// <summary>
        /// Root of the client-to-engine events; being private and nested, these types can only be
        /// created and recognised inside ConnectionsManager.
        /// </summary>
        private abstract class _AbstractClientToEngineEvent : AbstractMobilityEngineEvent
        {
            protected _AbstractClientToEngineEvent() { }
        }

        /// <summary>
        /// Base for requests that act on one network; the id is readonly and fixed at construction.
        /// </summary>
        private abstract class _AbstractClientToEngineNetworkedEvent : _AbstractClientToEngineEvent
        {
            internal readonly UniqueNetworkId UniqueNetworkId;

            internal _AbstractClientToEngineNetworkedEvent(UniqueNetworkId uniqueNetworkId)
            {
                UniqueNetworkId = uniqueNetworkId;
            }
        }

        /// <summary>
        /// Connect requests carry both the target network id and the authentication method to use
        /// for it.
        /// </summary>
        private abstract class _AbstractClientConnectEvent : _AbstractClientToEngineNetworkedEvent
        {
            internal readonly AuthenticationMethod AuthMethod;

            internal _AbstractClientConnectEvent(UniqueNetworkId uniqueNetworkId, AuthenticationMethod authMethod)
                : base(uniqueNetworkId)
            {
                AuthMethod = authMethod;
            }

            /// <summary>
            /// Appends media type and network name to the base caption, e.g. a base caption "X" for
            /// media WiFi and network "Cafe" gives "X(WiFi-Cafe)"; UniqueNetworkId must be non-null
            /// when this is read.
            /// </summary>
            public override string ShortCaption
            {
                get
                {
                    string eventName = base.ShortCaption;
                    string caption = string.Format("{0}({1}-{2})", eventName, UniqueNetworkId.MediaType, UniqueNetworkId.NetworkName);
                    return caption;
                }
            }
        }

        private class _RequestEngineStateEvent : _AbstractClientToEngineEvent
        {
            internal _RequestEngineStateEvent()
            {
            }
        }

        private class _AutoConnectEvent : _AbstractClientToEngineEvent
        {
            internal _AutoConnectEvent() { }
        }

        private class _ForceAutoConnectEvent : _AbstractClientToEngineEvent
        {
            internal _ForceAutoConnectEvent() { }
        }

        private class _AutoDisconnectEvent : _AbstractClientToEngineEvent
        {
            internal _AutoDisconnectEvent() { }
        }

        private class _ConnectToMatchingNetworksEvent : _AbstractClientConnectEvent
        {
            internal _ConnectToMatchingNetworksEvent(UniqueNetworkId uniqueNetworkId, AuthenticationMethod authMethod)
                : base(uniqueNetworkId, authMethod)
            {
            }
        }

        // Autoconnect event when credentials ARE empty
        private class _EmptyCredentialsAutoconnectEvent : _AbstractClientConnectEvent
        {
            /// <summary>
            /// The network object itself is kept because the handler needs more than its id.
            /// </summary>
            internal readonly OpenMobileNetwork Network;
            /// <summary>
            /// Declared nullable, but this type's only constructor always assigns it from a
            /// non-nullable argument, so events built here always carry a value.
            /// </summary>
            internal readonly ConnectionFailure? EmptyCredentialsFailure;
            internal readonly string AccountName;

            /// <summary>
            /// network.GetUniqueNetworkId() runs in the base call before the body, so a null
            /// network throws before any field is set.
            /// </summary>
            internal _EmptyCredentialsAutoconnectEvent(OpenMobileNetwork network, string accountName,
                AuthenticationMethod authMethod, ConnectionFailure emptyCredentialsFailure)
                : base(network.GetUniqueNetworkId(), authMethod)
            {
                Network = network;
                EmptyCredentialsFailure = emptyCredentialsFailure;
                AccountName = accountName;
            }
        }


        private class _ConnectToSpecificNetworkEvent : _AbstractClientConnectEvent
        {
            internal readonly OpenMobileNetwork Network;

            /// <summary>
            /// The base id is derived from the network, so Network and UniqueNetworkId always
            /// describe the same network.
            /// </summary>
            internal _ConnectToSpecificNetworkEvent(OpenMobileNetwork network, AuthenticationMethod authMethod)
                : base(network.GetUniqueNetworkId(), authMethod)
            {
                Network = network;
            }
        }

        private class _DisconnectEvent : _AbstractClientToEngineNetworkedEvent
        {
            internal _DisconnectEvent(UniqueNetworkId uniqueNetworkId)
                : base(uniqueNetworkId)
            {
            }
        }

        private class _CancelConnectEvent : _AbstractClientToEngineNetworkedEvent
        {
            internal _CancelConnectEvent(UniqueNetworkId uniqueNetworkId)
                : base(uniqueNetworkId)
            {
            }
        }

        private class _CancelNewAuthenticationMethodRequestEvent : _AbstractClientToEngineNetworkedEvent
        {
            internal _CancelNewAuthenticationMethodRequestEvent(UniqueNetworkId uniqueNetworkId)
                : base(uniqueNetworkId)
            {
            }
        }

        private class _RemoveHotNetworkEvent : _AbstractClientToEngineNetworkedEvent
        {
            internal _RemoveHotNetworkEvent(UniqueNetworkId uniqueNetworkId)
                : base(uniqueNetworkId)
            {
            }
        }

        private class _NewCredentialsProvidedEvent : _AbstractClientToEngineNetworkedEvent
        {
            internal _NewCredentialsProvidedEvent(UniqueNetworkId uniqueNetworkId) : base(uniqueNetworkId) { }
        }

        private class _WiFiNetworkKeyProvidedEvent : _AbstractClientToEngineEvent
        {
            internal readonly string NetworkKey;
            internal readonly int KeyIndex;  // This is 1 based index

            internal _WiFiNetworkKeyProvidedEvent(string key, int keyIndex)
            {
                NetworkKey = key;
                KeyIndex = keyIndex;
            }
        }

        private class _NetworkProfileProvidedEvent : _AbstractClientToEngineEvent
        {
            internal _NetworkProfileProvidedEvent() { }
        }

        private class _PauseAutoConnectEvent : _AbstractClientToEngineEvent
        {
            /// <summary>
            /// Carries the network object rather than only its id, unlike the networked events
            /// above.
            /// </summary>
            internal readonly OpenMobileNetwork Network;

            internal _PauseAutoConnectEvent(OpenMobileNetwork network)
            {
                Network = network;
            }
        }

        private class _ResumeAutoConnectEvent : _AbstractClientToEngineEvent
        {
            internal _ResumeAutoConnectEvent() { }
        }

        /// <summary>
        /// Used for VC (VendorConfiguration) and WISPr
        /// </summary>
        private class _UserConsentProvidedEvent : _AbstractClientToEngineEvent
        {
            internal readonly bool UserConsent;

            internal _UserConsentProvidedEvent(bool userConsent)
            {
                UserConsent = userConsent;
            }
        }
        
        /// <summary>
        /// Used for VC (VendorConfiguration) Name/Password and WISPr
        /// </summary>
        private class _UserInputProvidedEvent : _AbstractClientToEngineEvent
        {
            internal readonly string Response;
            internal readonly string ServerMessage;
            internal readonly bool IsUserResponse;
            internal readonly EnumWlanInputRequestType InputRequestType;

            internal _UserInputProvidedEvent(string response, string serverMessage, bool userResponse, EnumWlanInputRequestType inputRequestType)
            {
                Response = response;
                ServerMessage = serverMessage;
                IsUserResponse = userResponse;
                InputRequestType = inputRequestType;
            }
        }

        /// <summary>
        /// Indicate that the system should test if the currently connected network is good or bad
        /// </summary>
        private class _TestConnectionQuality : _AbstractClientToEngineEvent
        {
            internal _TestConnectionQuality() { }
        }

        /// <summary>
        /// Indicate that the currently executing connection quality test should be cancelled.
        /// </summary>
        private class _CancelConnectionQualityTest : _AbstractClientToEngineEvent
        {
            internal _CancelConnectionQualityTest() { }
        }
        #endregion

        #endregion


        /// <summary>
        /// One static logger with the "CM: " prefix, shared by every part of this partial class.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("CM: ", true);

        /// <summary>
        /// Created once during static type initialisation and exposed only through the
        /// IConnectionsManager interface.
        /// </summary>
        private static readonly IConnectionsManager _instance = new ConnectionsManager();


        #region Delegate declarations

        /// <summary>
        /// Each delegate type fixes the signature of a handler for one event type, so handlers can
        /// be passed around with their exact parameter type.
        /// </summary>
        private delegate void HandleAutoConnectionQualityDelegate(ConnQualityEvent evt);
        private delegate void HandleUsageEventDelegate(NetworkMonitoringEvent evt);
        private delegate void HandleConnectionPolicyDelegate(ConnectionPolicyEvent evt);
        private delegate void HandleAutoConnectDelegate(AutoConnectRequestEvent evt);
        private delegate void HandleEnetDeviceArrivedDelegate(EthernetNetworkDiscoveryEvent evt);
        private delegate void HandleClientToEngineGenericEvent(_AbstractClientConnectEvent evt);
        private delegate void HandleConnStatusReportEventDelegate(AbstractConnectionStateProgressEvent evt);
        private delegate void HandleConnFailureReportEventDelegate(ConnectionFailure evt);
        private delegate void HandleMiscRequestEventDelegate(AbstractMiscellaneousRequestEvent evt);
        private delegate void HandleCostControlUsageEventDelegate(CostControlEvent evt);
        private delegate void HandleConnectionStateRequestDelegate(ConnectionStateRequestEvent evt);
        private delegate void HandleNetworkRemovedDelegate(NetworkRemovedEvent evt);

        #endregion



        #region IConnectionStateReporting

        /// <summary>
        /// Does not change state directly: it wraps the report in a ConnectionStateEvent, whose
        /// name is the state's ToString(), and hands it to the manager's dispatcher.
        /// </summary>
        public void ReportConnectionState(UniqueNetworkId uniqueNetworkId, ConnectionState status, AbstractConnectionStateInfo stateInfo, bool isFinalState)
        {
            DispatchEventToConnectionManager(new ConnectionStateEvent(uniqueNetworkId, status, stateInfo, isFinalState));
        }

        /// <summary>
        /// Same pattern as state reports; the event name is the failure value's ToString().
        /// </summary>
        public void ReportConnectionFailure(UniqueNetworkId uniqueNetworkId, ConnectionFailure failure, AbstractConnectionFailureInfo failureInfo)
        {
            DispatchEventToConnectionManager(new ConnectionFailureEvent(uniqueNetworkId, failure, failureInfo));
        }

        /// <summary>
        /// Does nothing at all when nextNetwork, its OpenMobileNetwork, the derived id or its
        /// AdapterId is null. A missing helper skips only the helper call, and the event is still
        /// dispatched. GetSqmErrorCode is evaluated separately for the helper and the event, with
        /// the same arguments.
        /// </summary>
        public void ReportAuthenticationFailover(AuthenticatedNetwork nextNetwork, IAuthenticatorPlugin authenticator, object failure)
        {
            if (nextNetwork != null && nextNetwork.OpenMobileNetwork != null)
            {
                UniqueNetworkId uniqueNetworkId = nextNetwork.OpenMobileNetwork.GetUniqueNetworkId();
                if (uniqueNetworkId != null && uniqueNetworkId.AdapterId != null)
                {
                    AdapterConnectionHelper helper = GetAdapterConnectionHelper(uniqueNetworkId.AdapterId);
                    if (helper != null)
                    {
                        helper.ReportAuthenticationFailover(nextNetwork, GetSqmErrorCode(authenticator, failure));
                    }
                    DispatchEventToConnectionManager(new AuthenticationFailoverEvent(uniqueNetworkId, nextNetwork, GetSqmErrorCode(authenticator, failure)));
                }
            }
        }
        
        /// <summary>
        /// Only the adapter helper learns of the success; no event is dispatched, and nothing
        /// happens when no helper is found. uniqueNetworkId must be non-null.
        /// </summary>
        public void ReportAuthenticationSuccess(UniqueNetworkId uniqueNetworkId, int statusCode)
        {
            AdapterConnectionHelper helper = GetAdapterConnectionHelper(uniqueNetworkId.AdapterId);
            if (helper != null)
            {
                helper.ReportAuthenticationSuccess(statusCode);
            }
        }


        /// <summary>
        /// Picks the SQM code passed to the helper. If _connectingPerRequest is false, the code is
        /// InheritedConnection. If it is true, UNKNOWN or CUSTOMER providers give
        /// GenericConnectionSuccess, 802.1x WiFi gives EapAuthSuccess, and anything else gives
        /// InheritedConnection. Example: a per-request connection to an 802.1x WiFi network from
        /// any other provider yields EapAuthSuccess.
        /// </summary>
        public void ReportIAmOn(UniqueNetworkId uniqueNetworkId, int statusCode)
        {
            AdapterConnectionHelper helper = GetAdapterConnectionHelper(uniqueNetworkId.AdapterId);
            if (helper != null)
            {
                // The network is dereferenced only on the per-request branch, so a null result
                // matters only when _connectingPerRequest is true.
                OpenMobileNetwork network = GetOpenMobileNetwork(uniqueNetworkId);

                int sqmCode = (int)SqmCode.GenericConnectionSuccess;
                if (_connectingPerRequest)
                {
                    //SQM code 14407 would not apply if this connection is a network selection
                    if (network.NetworkProvider == EnumProviderType.UNKNOWN || network.NetworkProvider == EnumProviderType.CUSTOMER)
                    {
                        sqmCode = (int)SqmCode.GenericConnectionSuccess;
                    }
                    else if ((network.Network is WiFiNetwork) && ((WiFiNetwork)network.Network).Is8021x)
                    {
                        sqmCode = (int)SqmCode.EapAuthSuccess;
                    }
                    else
                    {
                        sqmCode = (int)SqmCode.InheritedConnection;
                    }
                }
                else
                {
                    sqmCode = (int)SqmCode.InheritedConnection;
                }

                helper.ReportIAmOn(sqmCode);
            }
        }
       
        /// <summary>
        /// Unlike a failover, the failure event is dispatched even when no helper exists for the
        /// adapter; uniqueNetworkId must be non-null.
        /// </summary>
        public void ReportAuthenticationFailure(UniqueNetworkId uniqueNetworkId, IAuthenticatorPlugin authenticator, object failure)
        {
            AdapterConnectionHelper helper = GetAdapterConnectionHelper(uniqueNetworkId.AdapterId);
            if (helper != null)
            {
                helper.ReportAuthenticationFailure(GetSqmErrorCode(authenticator, failure));
            }
            DispatchEventToConnectionManager(new AuthenticationFailureEvent(uniqueNetworkId, GetSqmErrorCode(authenticator, failure)));
        }

        // This method is implemented from IConnectionStateReporting
        // The details of external network authentication are provided by this event
        // So that UI can provide correct help URL and help URL literal strings
        public void ReportExternalAuthenticationStatus(UniqueNetworkId uniqueNetworkId, ExternalAuthenticationStatus status)
        {
            DispatchEventToConnectionManager(new ExternalAuthenticationEvent(uniqueNetworkId, status));
        }

        /// <summary>
        /// Report the url for receiving the captcha from user.
        /// </summary>
        /// <param name="url">The URL for querying</param>
        public void RequestForCaptchaStatus(UniqueNetworkId uniqueNetworkId, string url, ExternalAuthenticationStatus status)
        {
            // Status is passed along unchanged with the URL so that the handler sees both in one
            // event.
            DispatchEventToConnectionManager(new CaptchaRequestEvent(uniqueNetworkId, url, status));
        }

        /// <summary>
        /// The URL is not used here; it only travels inside a LaunchUrlRequestEvent to the
        /// dispatcher.
        /// </summary>
        public void SetPostConnectLaunchUrl(UniqueNetworkId uniqueNetworkId, string url)
        {
            DispatchEventToConnectionManager(new LaunchUrlRequestEvent(uniqueNetworkId, url));
        }
        /// <summary>
        /// Report to SQM module with proxqima information.
        /// </summary>
        /// <param name="locationName">name of the location.</param>
        public void ReportGISParameters(UniqueNetworkId uniqueNetworkId, string accessLocation, string locationName, string loginURL)
        {
            // GIS parameters go only to the adapter helper and are dropped when no helper is found
            // for the adapter.
            AdapterConnectionHelper helper = GetAdapterConnectionHelper(uniqueNetworkId.AdapterId);
            if (helper != null)
            {
                helper.ReportGISParameters(accessLocation, locationName, loginURL);
            }
        }

        /// <summary>
        /// This function report the diagnostic information to SQM
        /// </summary>
        /// <param name="authMethod">The authentication that diagnotstic is for</param>
        /// <param name="diagRecord">The diagnostic record</param>
        public void ReportDiagnosticRecord(AuthenticationMethod authMethod, Dictionary<string, object> diagRecord)
        {
            // A new AuthDiagHelper is made on each call, so no diagnostic state carries over
            // between calls.
            sydeTix.SQM.SQMRecorder.AuthDiagHelper m_authDiagHelper = new sydeTix.SQM.SQMRecorder.AuthDiagHelper();
            m_authDiagHelper.CreateDiagRecord(authMethod, diagRecord);
        }


        #endregion


        #region Generic SQM Dispatchers

        /// <summary>
        /// Yields 0 when either argument is null, otherwise the plugin's code. A 0 is then raised
        /// to 1, so the result is never zero. Examples: null authenticator gives 1; a plugin
        /// returning 0 gives 1; a plugin returning 5 gives 5; negative codes pass through
        /// unchanged.
        /// </summary>
        private static int GetSqmErrorCode(IAuthenticatorPlugin authenticator, object failure)
        {
            int code = 0;
            if (failure != null && authenticator != null)
            {
                code = authenticator.GetSqmAuthenticationFailureCode(failure);
            }

            if (code == 0)
            {
                code = 1;
            }

            return code;
        }
        #endregion

    }


    public class ConnectionsManagerUtil
    {
        /// <summary>
        /// Returns null when MultiAccountMgr has no account with this name. Otherwise each of the
        /// seven attributes, if present, sets its value, with null read as "", and its Contains
        /// flag to true. An absent attribute sets only the flag to false and leaves the value at
        /// AuthenticationInfo's default. Example: an account holding only username and password has
        /// ContainsUsername and ContainsPassword true and the other five flags false.
        /// </summary>
        public static AuthenticationInfo GetAuthenticationInfo(string accountName)
        {
            // Passed by ref, so GetAccount can replace this instance with the stored account's
            // data.
            AccountInfo acctInfo = new AccountInfo();
            AuthenticationInfo authInfo = null;
            if (MultiAccountMgr.Instance.GetAccount(accountName, ref acctInfo))
            {
                authInfo = new AuthenticationInfo();
                authInfo.AuthAccountName = acctInfo.m_AccountName;

                IAccountAttribute prefix = null;
                // The same TryGetValue-then-flag pattern repeats for every attribute; the flags
                // let callers tell a missing attribute from one stored as an empty value.
                if (acctInfo.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PREFIX, out prefix))
                {
                    authInfo.Prefix = prefix.Value ?? "";
                    authInfo.ContainsPrefix = true;
                }
                else
                {
                    authInfo.ContainsPrefix = false;
                }

                IAccountAttribute username = null;
                if (acctInfo.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, out username))
                {
                    authInfo.Username = username.Value ?? "";
                    authInfo.ContainsUsername = true;
                }
                else
                {
                    authInfo.ContainsUsername = false;
                }

                IAccountAttribute domain = null;
                if (acctInfo.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, out domain))
                {
                    authInfo.Domain = domain.Value ?? "";
                    authInfo.ContainsDomain = true;
                }
                else
                {
                    authInfo.ContainsDomain = false;
                }

                IAccountAttribute password = null;
                if (acctInfo.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, out password))
                {
                    authInfo.Password = password.Value ?? "";
                    authInfo.ContainsPassword = true;
                }
                else
                {
                    authInfo.ContainsPassword = false;
                }

                IAccountAttribute pin = null;
                if (acctInfo.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PIN, out pin))
                {
                    authInfo.Pin = pin.Value ?? "";
                    authInfo.ContainsPin = true;
                }
                else
                {
                    authInfo.ContainsPin = false;
                }

                IAccountAttribute token = null;
                if (acctInfo.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_TOKEN, out token))
                {
                    authInfo.Token = token.Value ?? "";
                    authInfo.ContainsToken = true;
                }
                else
                {
                    authInfo.ContainsToken = false;
                }

                IAccountAttribute format = null;
                if (acctInfo.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_AUTH_FORMAT, out format))
                {
                    authInfo.AuthFormat = format.Value ?? "";
                    authInfo.ContainsAuthFormat = true;
                }
                else
                {
                    authInfo.ContainsAuthFormat = false;
                }

                // Set for every found account, whatever attributes it has.
                authInfo.AutoAssignedCredentials = acctInfo.IsAssignedCredentials();
            }

            return authInfo;
        }

        /// <summary>
        /// Writes only in interactive sessions and only for non-empty text; any exception from the
        /// console is swallowed so callers never fail because of logging.
        /// </summary>
        public static void ConsoleWriteLine(string msg)
        {
            try
            {
                if (Environment.UserInteractive)
                {
                    if (!string.IsNullOrEmpty(msg))
                    {
                        Console.WriteLine(msg);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Same guards and exception handling as ConsoleWriteLine, but without the trailing
        /// newline.
        /// </summary>
        public static void ConsoleWrite(string msg)
        {
            try
            {
                if (Environment.UserInteractive)
                {
                    if (!string.IsNullOrEmpty(msg))
                    {
                        Console.Write(msg);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
    }

    public static class ConnectionStateMachineHelpers
    {
        //Get network name of connection from adapter guid which was detected in CNC.
        public static string GetNetworkName(AdapterId adapterGuid)
        {
            // Returns the adapter's current network name, or an empty string when the media
            // manager cannot find the adapter.
            GenericAdapter adapter = null;
            if (MSMediaManager.GetInstance.GetAdapterByID(adapterGuid, out adapter))
            {
               return adapter.NetworkName;
            }

            return string.Empty;
        }

        //get ipvol and gateway ipaddress This can be done only by networkinformation class
        public static void PerformDHCPTroubleshootLog(string adapterGuid)
        {
            // A new TroubleshootLog is made per call and used once.
            ITroubleShootLog troubleshootLog = new TroubleshootLog();

            // Matches the interface Id against the adapter GUID string ignoring case; when nothing
            // matches, ipProperties stays null and nothing is logged.
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(o => string.Equals(o.Id, adapterGuid, StringComparison.OrdinalIgnoreCase));
            var ipProperties = networkInterface == null ? null : networkInterface.GetIPProperties();

            if (ipProperties != null)
            {
                // string.Concat runs the addresses together with no separator, and masks are
                // concatenated the same way; only the DNS list below uses "|" between entries.
                string addr = string.Concat<System.Net.IPAddress>(ipProperties.UnicastAddresses.Select(o => o.Address).ToArray());
                string mask = string.Concat<System.Net.IPAddress>(ipProperties.UnicastAddresses.Select(o => o.IPv4Mask).ToArray());
                string dns = string.Join("|", ipProperties.DnsAddresses.Select(o => o.ToString()).ToArray());
                string gatewayAddr = string.Concat<System.Net.IPAddress>(ipProperties.GatewayAddresses.Select(o => o.Address).ToArray());
                // Current local time plus the first unicast address's DhcpLeaseLifetime in
                // seconds, e.g. a lifetime of 86400 gives a time one day from now, in 12-hour form
                // with an AM/PM marker. The value is empty when there are no unicast addresses.
                string dhcpLeaseObtainedTime = ipProperties.UnicastAddresses.Count != 0 ? (System.DateTime.Now + System.TimeSpan.FromSeconds(ipProperties.UnicastAddresses[0].DhcpLeaseLifetime)).ToString("dddd-MMMM-dd yyyy hh:mm:ss tt") : string.Empty;

                // Arguments are passed as address, mask, gateway, DNS, time, which is not the
                // order they were computed in.
                troubleshootLog.TroubleshootInfo("DHCP_INFORMATION", addr, mask, gatewayAddr, dns, dhcpLeaseObtainedTime);
            }
        }
    }

    /// <summary>
    /// Property bag marking whether a connection on an adapter was inherited, together with that
    /// adapter and its network name.
    /// </summary>
    internal class InheritedNetwork
    {
        public bool IsInherited { get; set; }
        public AdapterId AdapterId { get; set; }
        public string NetworkName { get; set; }
    }

    /// <summary>
    /// Property bag marking whether a connection is shared, with the shared network id and the
    /// adapter carrying it.
    /// </summary>
    internal class SharedConnectionInfo
    {
        public bool IsConnectionShared { get; set; }
        public UniqueNetworkId SharedNetwork { get; set; }
        public GenericAdapter SharedAdapter { get; set; }
    }
}
