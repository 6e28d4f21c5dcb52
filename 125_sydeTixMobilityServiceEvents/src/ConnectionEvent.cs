/*
 * Defines the per-network connection events. Most derive from ConnectionEvent, which keys each
 * event by a UniqueNetworkId. It also holds an optional ConnectionState and an optional
 * final-state flag. Both ConnectionEvent constructors route through Init, so every subclass gets
 * the same Name and id setup. Subclasses add only payload properties fixed at construction. Three
 * events here, ConnectionStateRequestEvent, NetworkRemovedEvent and CNDInfoUpdatedEvent, are worth
 * noting. The first two derive straight from AbstractMobilityEngineEvent and set Name themselves.
 * CNDInfoUpdatedEvent and a few others pass no state, which leaves both optional fields null.
 */
using System;
using sydeTix.BasicStructs;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.MobilityService.Events
{
    /// <summary>
    /// Abstract, so only the concrete subclasses below are created.
    /// </summary>
    public abstract class ConnectionEvent : AbstractMobilityEngineEvent
    {
        /// <summary>
        /// Implicitly calls the parameterless base constructor. Leaving out connState or finalState
        /// stores null, not a default enum or false.
        /// </summary>
        public ConnectionEvent(UniqueNetworkId networkId, ConnectionState? connState = null, bool? finalState = null)
        {
            Init(networkId, connState, finalState);
        }

		/// <summary>
		/// Forwards id to the base constructor. In this file only ConnQualityEvent uses this
		/// overload.
		/// </summary>
		public ConnectionEvent(int id, UniqueNetworkId networkId, ConnectionState? connState = null, bool? finalState = null)
            : base(id)
        {
            Init(networkId, connState, finalState);
        }

        public UniqueNetworkId NetworkId { get; private set; }

        /// <summary>
        /// Null when the subclass passed no state, as LinkFailureEvent and SecureEthernetEvent do.
        /// Readers must check HasValue before using it.
        /// </summary>
        public ConnectionState? ConnectionState { get; private set; }

        /// <summary>
        /// Same null rule as ConnectionState. Subclasses such as ConnProgressEvent always pass a
        /// value, so it is non-null for them.
        /// </summary>
        public bool? FinalState { get; private set; }

        /// <summary>
        /// Shared by both constructors so that Name, NetworkId and the two optional values are set
        /// the same way whichever overload runs.
        /// </summary>
        private void Init(UniqueNetworkId networkId, ConnectionState? connState, bool? finalState)
        {
            // GetType() returns the runtime class. A ConnProgressEvent therefore gets the Name
            // "ConnProgressEvent", not "ConnectionEvent".
            this.Name = this.GetType().Name;

            this.NetworkId = networkId;       
            this.ConnectionState = connState;
            this.FinalState = finalState;
        }
    }

    /// <summary>
    /// Carries only the network id. The subclasses below add a reason or empty-credentials details,
    /// and type checks against this class also match them.
    /// </summary>
    public class AutoConnectRequestEvent : ConnectionEvent
    {
        public AutoConnectRequestEvent(UniqueNetworkId networkId)
            : base(networkId)
        {
        }
    }
    
    public class ExecuteAutoConnectRequestEvent : AutoConnectRequestEvent
    {
        public ExecuteAutoConnectRequestEvent(UniqueNetworkId networkId, string connectReason)
            : base(networkId)
        {
            ConnectReason = connectReason;
        }
        
        public string ConnectReason { get; private set; }

    }

    public class NotifyEmptyCredsAutoConnectRequestEvent : AutoConnectRequestEvent
    {
        /// <summary>
        /// A public mutable field, unlike the private-set properties beside it, so any holder can
        /// change it.
        /// </summary>
        public string AccountName;
        
        public NotifyEmptyCredsAutoConnectRequestEvent(UniqueNetworkId networkId, string accountName, Constants.AuthenticationMethod authenticationMethod, ConnectionFailure failure)
            : base(networkId)
        {
            FailureReason = failure;
            AuthMethod = authenticationMethod;
            this.AccountName = accountName;
        }

        public ConnectionFailure FailureReason { get; private set; }
        public Constants.AuthenticationMethod AuthMethod { get; private set; }
    }
    
    public class ConnSharingStatusEvent : ConnectionEvent
    {
        public ConnSharingStatusEvent(UniqueNetworkId networkId, Constants.EnumConnectionSharingState sharingState)
            : base(networkId)
        {
            State = sharingState;
        }

        public Constants.EnumConnectionSharingState State { get; private set; }
    }

    /// <summary>
    /// The only event here that passes an id to the base. It passes no ConnectionState or
    /// FinalState, so both stay null.
    /// </summary>
    public class ConnQualityEvent : ConnectionEvent
    {
        public ConnQualityEvent(int id, UniqueNetworkId networkId, DateTime timeStamp, Constants.EnumConnectionQualityTestStatus testStatus, long? downloadRate, long? uploadRate,
            long? latency, double? packetLoss, Constants.EnumConnectionQuality cq, bool email, bool webBrowsing, bool voice, bool video, string uploadUrl, string downloadUrl)
            : base(id, networkId)
        {
            TimeStamp = timeStamp;
            TestStatus = testStatus;
            DownloadDataRate = downloadRate;
            UploadDataRate = uploadRate;
            Latency = latency;
            PacketLoss = packetLoss;
            ConnectionQuality = cq;
            Email = email;
            WebBrowsing = webBrowsing;
            Voice = voice;
            Video = video;
            UploadServerURL = uploadUrl;
            DownloadServerURL = downloadUrl;
        }

        public DateTime TimeStamp { get; private set; }
        public Constants.EnumConnectionQualityTestStatus TestStatus { get; private set; }
        /// <summary>
        /// The rate, latency and packet-loss values are nullable and stored as given, so any of
        /// them may be absent. ConnectionQuality and the per-use flags are always set.
        /// </summary>
        public long? DownloadDataRate { get; private set; }
        public long? UploadDataRate { get; private set; }
        public long? Latency { get; private set; }
        public double? PacketLoss { get; private set; }
        public Constants.EnumConnectionQuality ConnectionQuality { get; private set; }
        public bool Email { get; private set; }
        public bool WebBrowsing { get; private set; }
        public bool Voice { get; private set; }
        public bool Video { get; private set; }
        public string UploadServerURL { get; private set; }
        public string DownloadServerURL { get; private set; }
    }

    public class ConnProgressEvent : ConnectionEvent
    {
        /// <summary>
        /// Takes non-nullable state and flag, so both base values are always present for this
        /// event.
        /// </summary>
        public ConnProgressEvent(UniqueNetworkId networkId, ConnectionState connState, bool finalState)
            : base(networkId, connState, finalState)
        {
        }
    }

    public class PreConnectEvent : ConnectionEvent
    {
        /// <summary>
        /// omn.GetUniqueNetworkId() runs in the base call without a null check, so a null omn
        /// throws NullReferenceException before the body runs.
        /// </summary>
        public PreConnectEvent(OpenMobileNetwork omn, sydeTix.AdapterCommon.GenericAdapter currentAdapter, sydeTix.Constants.AuthenticationMethod authMethod, ConnectionState connState)
            : base(omn.GetUniqueNetworkId(), connState)
        {
            this.OpenMobileNetwork = omn;
            this.AuthMethod = authMethod;
            this.CurrentAdapter = currentAdapter;
        }

        public OpenMobileNetwork OpenMobileNetwork { get; private set; }
        public sydeTix.Constants.AuthenticationMethod AuthMethod { get; private set; }
        public sydeTix.AdapterCommon.GenericAdapter CurrentAdapter { get; private set; }
    }

    /// <summary>
    /// Adds nothing to PreConnectEvent; only the type differs.
    /// </summary>
    public class PreAutoConnectEvent : PreConnectEvent
    {
        public PreAutoConnectEvent(OpenMobileNetwork omn, sydeTix.AdapterCommon.GenericAdapter currentAdapter, sydeTix.Constants.AuthenticationMethod authMethod, ConnectionState connState)
            : base(omn, currentAdapter, authMethod, connState)
        {
        }
    }

    public class PreAmIOnEvent : ConnectionEvent
    {
        /// <summary>
        /// Like PreConnectEvent, dereferences omn directly, so omn must not be null. It passes no
        /// state.
        /// </summary>
        public PreAmIOnEvent(OpenMobileNetwork omn)
			: base(omn.GetUniqueNetworkId())
        {
            this.OpenMobileNetwork = omn;
        }

        public OpenMobileNetwork OpenMobileNetwork { get; private set; }
    }

    public class ConnectedEvent : ConnectionEvent
    {
        /// <summary>
        /// Uses omn?. so a null omn gives a null NetworkId instead of throwing, and
        /// OpenMobileNetwork is then stored as null too.
        /// </summary>
        public ConnectedEvent(OpenMobileNetwork omn, sydeTix.AdapterCommon.GenericAdapter adapter, bool userConnect, ConnectionState connState, bool finalState, string venueId, string venueDesc, string venueType)
            : base(omn?.GetUniqueNetworkId(), connState, finalState)
        {
            this.OpenMobileNetwork = omn;
            this.ConnectedAdapter = adapter;
            this.UserConnect = userConnect;
            this.VenueId = venueId;
            this.VenueDescription = venueDesc;
            this.VenueType = venueType;
        }

        public OpenMobileNetwork OpenMobileNetwork { get; private set; }
        public sydeTix.AdapterCommon.GenericAdapter ConnectedAdapter { get; private set; }
        public bool UserConnect { get; private set; }
        public string VenueDescription { get; private set; }
        public string VenueId { get; private set; }
        public string VenueType { get; private set; }
    }

    public class DisconnectedEvent : ConnectionEvent
    {
        public DisconnectedEvent(UniqueNetworkId networkId, ConnectionState connState, Constants.EnumDisconnectReason disconnectReason, bool finalState)
            : base(networkId, connState, finalState)
        {
            this.DisconnectReason = disconnectReason;
        }

        public Constants.EnumDisconnectReason DisconnectReason { get; private set; }
    }

    /// <summary>
    /// Differs from ConnFailureEvent only by IsPermanentFailure. Both leave the base state values
    /// null.
    /// </summary>
    public class LinkFailureEvent : ConnectionEvent
    {
        public LinkFailureEvent(UniqueNetworkId networkId, ConnectionFailure connFailure, int sqmErrorCode, bool permFailure)
            : base(networkId)
        {
            FailureReason = connFailure;
            SqmErrorCode = sqmErrorCode;
            this.IsPermanentFailure = permFailure;
        }

        public ConnectionFailure FailureReason { get; private set; }
        public int SqmErrorCode { get; private set; }
        public bool IsPermanentFailure { get; private set; }
    }

    public class ConnFailureEvent : ConnectionEvent
    {
        public ConnFailureEvent(UniqueNetworkId networkId, ConnectionFailure connFailure, int sqmErrorCode)
            : base(networkId)
        {
            FailureReason = connFailure;
            SqmErrorCode = sqmErrorCode;
        }

        public ConnectionFailure FailureReason { get; private set; }
        public int SqmErrorCode { get; private set; }
    }

	/// <summary>
	/// Failover and failure events carry just the id and SqmErrorCode, with no ConnectionFailure
	/// reason.
	/// </summary>
	public class AuthFailoverEvent : ConnectionEvent
	{
		public AuthFailoverEvent(UniqueNetworkId networkId, int sqmErrorCode)
			: base(networkId)
		{
			SqmErrorCode = sqmErrorCode;
		}

		public int SqmErrorCode { get; private set; }
	}

	public class AuthFailureEvent : ConnectionEvent
	{
		public AuthFailureEvent(UniqueNetworkId networkId, int sqmErrorCode)
			: base(networkId)
		{
			SqmErrorCode = sqmErrorCode;
		}

		public int SqmErrorCode { get; private set; }
	}

    /// <summary>
    /// Passes connState but no final flag, so FinalState is null.
    /// </summary>
    public class AutoConnectEmptyCredsEvent : ConnectionEvent
    {
        public AutoConnectEmptyCredsEvent(UniqueNetworkId networkId, string accountName, ConnectionState connState, ConnectionFailure connFailure)
            : base(networkId, connState)
        {
            FailureReason = connFailure;
            AccountName = accountName;
        }

        public ConnectionFailure FailureReason { get; private set; }
        public string AccountName { get; private set; }
    }

    public class NetworkKeyRequiredEvent : ConnectionEvent
    {
		public NetworkKeyRequiredEvent(UniqueNetworkId networkId, ConnectionState connState, bool finalState)
			: base(networkId, connState, finalState)
        {
        }
    }

    /// <summary>
    /// Like AutoConnectEmptyCredsEvent, it sets state but leaves FinalState null. It carries an
    /// error code instead of a ConnectionFailure.
    /// </summary>
    public class CredentialsRequiredEvent : ConnectionEvent
    {
		public CredentialsRequiredEvent(UniqueNetworkId networkId, string accountName, ConnectionState connState, int sqmErrorCode)
			: base(networkId, connState)
        {
            this.AccountName = accountName;
            this.SqmErrorCode = sqmErrorCode;
        }

        public string AccountName { get; private set; }
        public int SqmErrorCode { get; private set; }
    }

    /// <summary>
    /// This and the next few link and address events add no payload. Their type plus the required
    /// state and final flag are the whole message.
    /// </summary>
    public class LinkSensedEvent : ConnectionEvent
    {
		public LinkSensedEvent(UniqueNetworkId networkId, ConnectionState connState, bool finalState)
			: base(networkId, connState, finalState)
        {
        }
    }

    public class AcquireIPEvent : ConnectionEvent
    {
		public AcquireIPEvent(UniqueNetworkId networkId, ConnectionState connState, bool finalState)
			: base(networkId, connState, finalState)
        {
        }
    }

    public class LinkLocalEvent : ConnectionEvent
    {
        public LinkLocalEvent(UniqueNetworkId networkId, ConnectionState connState, bool finalState)
            : base(networkId, connState, finalState)
        {
        }
    }
    public class CheckingAmIOnEvent : ConnectionEvent
    {
		public CheckingAmIOnEvent(UniqueNetworkId networkId, ConnectionState connState, bool finalState)
			: base(networkId, connState, finalState)
        {
        }
    }

    public class LinkConnectedEvent : ConnectionEvent
    {
        public LinkConnectedEvent(UniqueNetworkId networkId, ConnectionState connState, bool finalState)
            : base(networkId, connState, finalState)
        {
        }
    }
    
    /// <summary>
    /// Abstract base that adds UserMessage for the consent-progress, consent-provided and
    /// input-required events. The message is stored as given, null included.
    /// </summary>
    public abstract class UserMessageEvent : ConnectionEvent
    {
        public UserMessageEvent(UniqueNetworkId networkId, ConnectionState connState, bool finalState, string userMessage)
            : base(networkId, connState, finalState)
        {
            UserMessage = userMessage;
        }

        public string UserMessage { get; private set; }
    }

    public class UserConsentProgressEvent : UserMessageEvent
    {
		public UserConsentProgressEvent(UniqueNetworkId networkId, ConnectionState connState, bool finalState, string userMessage)
			: base(networkId, connState, finalState, userMessage)
        {
        }
    }

    public class UserConsentProvidedEvent : UserMessageEvent
    {
		public UserConsentProvidedEvent(UniqueNetworkId networkId, ConnectionState connState, bool finalState, string userMessage)
			: base(networkId, connState, finalState, userMessage)
        {
        }
    }

    public class ExternalConnAuthEvent : ConnectionEvent
    {
        /// <summary>
        /// Status is nullable and the base gets no state, so both Status and ConnectionState can be
        /// null.
        /// </summary>
        public ExternalConnAuthEvent(UniqueNetworkId networkId, ExternalAuthenticationStatus? status) : base(networkId)
        {
            Status = status;
        }
        
        public ExternalAuthenticationStatus? Status { get; private set; }
    }
    public class CaptchaConnEvent : ConnectionEvent
    {
        public CaptchaConnEvent(UniqueNetworkId networkId, string captchaUrl, ExternalAuthenticationStatus? status) : base(networkId)
        {
            CaptchaUrl = captchaUrl;
            Status = status;
        }

        public string CaptchaUrl { get; private set; }
        public ExternalAuthenticationStatus? Status { get; private set; }
    }
    /// <summary>
    /// The disconnecting, cancel and ignore events carry only the network id.
    /// </summary>
    public class DisconnectingEvent : ConnectionEvent
    {
        public DisconnectingEvent(sydeTix.BasicStructs.UniqueNetworkId networkId) : base(networkId) { }
        
    }
    public class CancelConnectionEvent : ConnectionEvent

    {
        public CancelConnectionEvent(sydeTix.BasicStructs.UniqueNetworkId networkId) : base(networkId) { }
        
    }
    public class IgnoreConnectionEvent : ConnectionEvent
    {
        public IgnoreConnectionEvent(sydeTix.BasicStructs.UniqueNetworkId networkId) : base(networkId) { }
        
    }

    public class PreDisconnectEvent : ConnectionEvent
    {
        public PreDisconnectEvent(sydeTix.BasicStructs.UniqueNetworkId networkId, sydeTix.BasicStructs.ConnectionState connState, bool finalState)
            : base(networkId, connState, finalState)
		{
        }
    }

    public class UserInputRequiredEvent : UserMessageEvent
    {
		/// <summary>
		/// inputRequestType comes before userMessage here, unlike the order passed on to
		/// UserMessageEvent.
		/// </summary>
		public UserInputRequiredEvent(UniqueNetworkId networkId, ConnectionState connState, bool finalState, Constants.EnumWlanInputRequestType inputRequestType, string userMessage)
			: base(networkId, connState, finalState, userMessage)
        {
            InputRequestType = inputRequestType;
        }

        public Constants.EnumWlanInputRequestType InputRequestType { get; private set; }
    }

    public class NewAuthMethodRequestEvent : ConnectionEvent
    {
		public NewAuthMethodRequestEvent(UniqueNetworkId networkId, ConnectionState connState, bool finalState)
			: base(networkId, connState, finalState)
        {
        }
    }

    public class SecureEthernetEvent : ConnectionEvent
    {
        public SecureEthernetEvent(UniqueNetworkId networkId) : base(networkId) { }
    }

    /// <summary>
    /// Carries a state but no final flag, so FinalState is null.
    /// </summary>
    public class NetworkConnectionStateEvent : ConnectionEvent
    {
		public NetworkConnectionStateEvent(UniqueNetworkId networkId, ConnectionState connState)
			: base(networkId, connState)
        {
        }
    }

    /// <summary>
    /// Derives from AbstractMobilityEngineEvent rather than ConnectionEvent, so it sets Name and
    /// NetworkId itself instead of calling Init.
    /// </summary>
    public class ConnectionStateRequestEvent : AbstractMobilityEngineEvent
    {
        public ConnectionStateRequestEvent(UniqueNetworkId networkId)
        {
            this.Name = this.GetType().Name;
            this.NetworkId = networkId;        
        }

        public UniqueNetworkId NetworkId { get; private set; }
    }

    /// <summary>
    /// Same pattern as ConnectionStateRequestEvent; it carries only the id and no state.
    /// </summary>
    public class NetworkRemovedEvent : AbstractMobilityEngineEvent
    {
        public NetworkRemovedEvent(UniqueNetworkId networkId)
        {
            this.Name = this.GetType().Name;
            this.NetworkId = networkId;
        }

        public UniqueNetworkId NetworkId { get; private set; }
    }

    public class DialConnectionEvent : ConnectionEvent
    {
        /// <summary>
        /// base(null) picks the networkId overload, because null cannot convert to the int of the
        /// other one. NetworkId is therefore null, and the network is reachable only through
        /// OpenMobileNetwork.
        /// </summary>
        public DialConnectionEvent(OpenMobileNetwork omn)
            : base(null)
        {
            this.OpenMobileNetwork = omn;
        }

        public OpenMobileNetwork OpenMobileNetwork { get; private set; }
    }

    public class DialDisconnectionEvent : ConnectionEvent
    {
        /// <summary>
        /// Carries no network at all: NetworkId, state and final flag are all null.
        /// </summary>
        public DialDisconnectionEvent()
			: base(null)
        {
        }
    }

    public class CNDInfoUpdatedEvent : ConnectionEvent
    {
        /// <summary>
        /// The null-conditional call allows a null omn, which gives a null NetworkId. It passes no
        /// state, so ConnectionState and FinalState are null.
        /// </summary>
        public CNDInfoUpdatedEvent(OpenMobileNetwork omn, string venueId, string venueDesc, string venueType)
            : base(omn?.GetUniqueNetworkId())
        {
            this.OpenMobileNetwork = omn;
            this.VenueId = venueId;
            this.VenueDescription = venueDesc;
            this.VenueType = venueType;
        }

        public OpenMobileNetwork OpenMobileNetwork { get; private set; }
        public string VenueDescription { get; private set; }
        public string VenueId { get; private set; }
        public string VenueType { get; private set; }
    }
}
