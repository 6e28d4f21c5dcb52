using System;
using System.Net.NetworkInformation;

using sydeTix.Constants;

using sydeTix.EventDispatchAndSink;

using sydeTix.BasicStructs;





namespace sydeTix.ConnectionsManager
{
    #region Connection State Info
    public abstract class AbstractConnectionStateInfo
    {
        protected AbstractConnectionStateInfo()
        {
        }
    }

    /// <summary>
    /// The ConnectionState is LINK_CONNECTED
    /// </summary>
    public class LinkConnectedInfo : AbstractConnectionStateInfo
    {
        /// <summary>
        /// Constructor the LinkConnectedInfo class
        /// </summary>
        /// <param name="isRedirectionAvailable">true if redirection is available, otherwise false</param>
        public LinkConnectedInfo(bool isRedirectionAvailable, bool isRequestNewAuthenticationMethod)
        {
            IsRedirectionAvailable = isRedirectionAvailable;
            IsRequestNewAuthenticationMethod = isRequestNewAuthenticationMethod;
        }

        /// <summary>
        /// Returns true if redirection is available, otherwise false.
        /// </summary>
        public bool IsRedirectionAvailable { get; private set; }

        /// <summary>
        /// Returns true if SydeTix system request the user to select a new method to continue the authentication
        /// </summary>
        public bool IsRequestNewAuthenticationMethod { get; private set; }
    }

    /// <summary>
    /// The ConnectionState is WAITING_FOR_USER_CONSENT
    /// </summary>
    public class WaitingForUserConsentInfo : AbstractConnectionStateInfo
    {
        /// <summary>
        /// Constructor the WaitingForUserConsentInfo class
        /// </summary>
        /// <param name="userConsentMessage">Message explaining why the user consent is needed</param>
        public WaitingForUserConsentInfo(string userConsentMessage)
        {
            UserConsentMessage = userConsentMessage;
        }

        /// <summary>
        /// Description talking about like why user needs to type user inputs
        /// </summary>
        public string UserConsentMessage { get; private set; }
    }

    /// <summary>
    /// Reuses the UserConsentMessage property name, but it holds a plain message to show rather
    /// than a consent request.
    /// </summary>
    public class UserMessageInfo : AbstractConnectionStateInfo
    {
        /// <summary>
        /// Constructor the UserMessageInfo class
        /// </summary>
        /// <param name="userConsentMessage">Message to show to the user</param>
        public UserMessageInfo(string userConsentMessage)
        {
            UserConsentMessage = userConsentMessage;
        }

        /// <summary>
        /// Description talking about like why user needs to type user inputs
        /// </summary>
        public string UserConsentMessage { get; private set; }
    }

    /// <summary>
    /// The server message can describe a problem with the user's previous input, which is why it
    /// travels alongside the request type.
    /// </summary>
    public class UserInputRequestInfo : AbstractConnectionStateInfo
    {
        /// <summary>
        /// Constructor the UserInputRequestInfo class
        /// </summary>
        /// <param name="inputRequestType">Input request type (eg Name/Password, Venue Selection)</param>
        /// <param name="serverMessage"> Server message detailing for instance any problem that occurred with the user's previous input</param>
        public UserInputRequestInfo(EnumWlanInputRequestType inputRequestType, string serverMessage)
        {
            ServerMessage = serverMessage;
            InputRequestType = inputRequestType;
        }

        public string ServerMessage { get; private set; }
        public EnumWlanInputRequestType InputRequestType { get; private set; }
    }

    /// <summary>
    /// The ConnectionState is VENUE_DETECTED
    /// </summary>
    public class VenueDetectInfo : AbstractConnectionStateInfo
    {
        public VenueDetectInfo(string description, string id, string type)
        {
            Description = description;
            Id = id;
            Type = type;
        }
        public string Description { get; private set; }
        public string Id { get; private set; }
        public string Type { get; private set; }
    }
    #endregion

    public abstract class AbstractConnectionFailureInfo
    {
        protected AbstractConnectionFailureInfo()
        {
        }
    }

    /// <summary>
    /// The ConnectionFailure is LINK_FAILURE
    /// </summary>
    public class LinkFailureInfo : AbstractConnectionFailureInfo
    {
        /// <summary>
        /// Constructor the LinkFailureInfo class
        /// </summary>
        /// <param name="category">link failure category</param>
        public LinkFailureInfo(LinkFailureCategory category)
        {
            Category = category;
        }

        /// <summary>
        /// Returns link failure category
        /// </summary>
        public LinkFailureCategory Category { get; private set; }
    }

    /// <summary>
    /// The ConnectionFailure is SQM_ERROR
    /// </summary>
    public class SqmErrorInfo : AbstractConnectionFailureInfo
    {
        /// <summary>
        /// Constructor the SqmErrorInfo class
        /// </summary>
        /// <param name="sqmErrorCode">The sqm error code for authentication failure</param>
        public SqmErrorInfo(int sqmErrorCode)
        {
            SqmErrorCode = sqmErrorCode;
        }

        /// <summary>
        /// Returns the sqm error code for authentication failure
        /// </summary>
        public int SqmErrorCode { get; private set; }
    }

    #region ConnectionState related Event
    public abstract class AbstractConnectionStateProgressEvent : AbstractMobilityEngineEvent
    {
        /// <summary>
        /// Name is set on the base event and is what the dispatcher sees. UniqueNetworkId can only
        /// be set through this constructor.
        /// </summary>
        public AbstractConnectionStateProgressEvent(string name, UniqueNetworkId uniqueNetworkId)
        {
            Name = name;
            UniqueNetworkId = uniqueNetworkId;
        }

        public UniqueNetworkId UniqueNetworkId { get; private set; }
    }

    /// <summary>
    /// The base Name is the enum value's ToString(), so the dispatched event is named after the
    /// state.
    /// </summary>
    public class ConnectionStateEvent : AbstractConnectionStateProgressEvent
    {
        public ConnectionStateEvent(UniqueNetworkId uniqueNetworkId, ConnectionState connectionState, AbstractConnectionStateInfo info, bool isFinalState)
            : base(connectionState.ToString(), uniqueNetworkId)
        {
            ConnectionState = connectionState;
            ConnectionStateInfo = info;
            IsFinalState = isFinalState;
        }

        public ConnectionState ConnectionState { get; private set; }
        public AbstractConnectionStateInfo ConnectionStateInfo { get; private set; }
        public bool IsFinalState { get; private set; }
    }

    public class ConnectionFailureEvent : AbstractConnectionStateProgressEvent
    {
        /// <summary>
        /// The event is named after the failure value's ToString().
        /// </summary>
        public ConnectionFailureEvent(UniqueNetworkId uniqueNetworkId, ConnectionFailure connectionFailure, AbstractConnectionFailureInfo info)
            : base(connectionFailure.ToString(), uniqueNetworkId)
        {
            ConnectionFailure = connectionFailure;
            ConnectionFailureInfo = info;
        }

        public ConnectionFailure ConnectionFailure { get; private set; }
        public AbstractConnectionFailureInfo ConnectionFailureInfo { get; private set; }
    }

    public class AuthenticationFailoverEvent : AbstractConnectionStateProgressEvent
    {
        /// <summary>
        /// NextNetwork is the network the failover moves to. SqmErrorCode is the code that caused
        /// the failover.
        /// </summary>
        public AuthenticationFailoverEvent(UniqueNetworkId uniqueNetworkId, AuthenticatedNetwork nextNetwork, int sqmErrorCode) : base("AuthenticationFailover", uniqueNetworkId)
        {
            NextNetwork = nextNetwork;
            SqmErrorCode = sqmErrorCode;
        }

        public AuthenticatedNetwork NextNetwork { get; private set; }
        public int SqmErrorCode { get; private set; }
    }

    public class AuthenticationFailureEvent : AbstractConnectionStateProgressEvent
    {
        public AuthenticationFailureEvent(UniqueNetworkId uniqueNetworkId, int sqmErrorCode) : base("AuthenticationFailure", uniqueNetworkId)
        {
            SqmErrorCode = sqmErrorCode;
        }

        public int SqmErrorCode { get; private set; }
    }

    public class ExternalAuthenticationEvent : AbstractConnectionStateProgressEvent
    {
        /// <summary>
        /// The event is named after the status value's ToString(), while the other authentication
        /// events use fixed names.
        /// </summary>
        public ExternalAuthenticationEvent(UniqueNetworkId uniqueNetworkId, ExternalAuthenticationStatus status)
            : base(status.ToString(), uniqueNetworkId)
        {
            Status = status;
        }

        public ExternalAuthenticationStatus Status { get; private set; }
    }

    public class CaptchaRequestEvent : AbstractConnectionStateProgressEvent
    {
        public CaptchaRequestEvent(UniqueNetworkId uniqueNetworkId, string url, ExternalAuthenticationStatus status)
            : base("CaptchaRequestEvent", uniqueNetworkId)
        {
            CaptchaUrl = url;
            Status = status;
        }
        public string CaptchaUrl { get; private set; }
        public ExternalAuthenticationStatus Status { get; private set; }
    }

    public class LaunchUrlRequestEvent : AbstractConnectionStateProgressEvent
    {
        public LaunchUrlRequestEvent(UniqueNetworkId uniqueNetworkId, string url)
            : base("LaunchUrlRequestEvent", uniqueNetworkId)
        {
            LaunchUrl = url;
        }
        public string LaunchUrl { get; private set; }
    }
    #endregion

    public abstract class AbstractMiscellaneousRequestEvent : AbstractMobilityEngineEvent
    {
        protected AbstractMiscellaneousRequestEvent() { }
    }

    /// <summary>
    /// Request to trigger CNC
    /// </summary>
    public class TriggerCNDRequestEvent : AbstractMiscellaneousRequestEvent
    {
        public TriggerCNDRequestEvent() { }
    }

    /// <summary>
    /// Holds the id of the network the check applies to.
    /// </summary>
    public class TriggerPreAmIOnEvent : AbstractMiscellaneousRequestEvent
    {
        public TriggerPreAmIOnEvent(UniqueNetworkId uniqueNetworkId)
        {
            NetworkId = uniqueNetworkId;
        }
        public UniqueNetworkId NetworkId { get; private set; }
    }
}
