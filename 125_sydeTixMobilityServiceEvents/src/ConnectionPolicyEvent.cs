/*
 * Defines the outcomes of a connection policy decision for one network. The outcomes are proceed
 * to connect, alert the user, connection not allowed, user consent required, and proceed or ignore
 * for AmIOn. Each subclass of ConnectionPolicyEvent stores its arguments in readonly fields, and
 * the constructors do no null checks.
 */
using sydeTix.EventDispatchAndSink;
using sydeTix.EngineDefinitions;
using sydeTix.Constants;

namespace sydeTix.MobilityService.Events
{
    /// <summary>
    /// Carries nothing; the subclasses hold the network and any message.
    /// </summary>
    public class ConnectionPolicyEvent : AbstractMobilityEngineEvent
    {
        public ConnectionPolicyEvent() : base() { }
    }
    
    /// <summary>
    /// Pairs the network with the authentication method to use for it.
    /// </summary>
    public class ProceedToConnectEvent : ConnectionPolicyEvent
    {
        
        public readonly OpenMobileNetwork OpenMobileNetwork;
        public readonly AuthenticationMethod AuthMethod;

        public ProceedToConnectEvent(OpenMobileNetwork omNtwk ,AuthenticationMethod authMethod)
        {

            this.OpenMobileNetwork = omNtwk;
            this.AuthMethod = authMethod;   
        }

    }
    /// <summary>
    /// Alert and not-allowed carry the same two fields; only their type tells them apart.
    /// </summary>
    public class AlertToUserEvent : ConnectionPolicyEvent
    {
        public readonly OpenMobileNetwork OpenMobileNetwork;
        public readonly string UserMessage;

        public AlertToUserEvent(OpenMobileNetwork omNtwk, string userMessage)
        {
            this.OpenMobileNetwork = omNtwk;
            this.UserMessage = userMessage;
        }
    }

    public class PolicyEnforcedConnectionNotAllowed : ConnectionPolicyEvent
    {
        public readonly OpenMobileNetwork OpenMobileNetwork;
        public readonly string UserMessage;
        
        public PolicyEnforcedConnectionNotAllowed(OpenMobileNetwork omNtwk, string userMessage)
        {
            this.OpenMobileNetwork = omNtwk;
            this.UserMessage = userMessage;
        }
    }

    /// <summary>
    /// The one outcome that carries both an auth method and a message for the user.
    /// </summary>
    public class UserConsentRequiredEvent : ConnectionPolicyEvent
    {
        public readonly OpenMobileNetwork OpenMobileNetwork;
        public readonly AuthenticationMethod AuthMethod;
        public readonly string UserMessage;

        public UserConsentRequiredEvent(OpenMobileNetwork omNtwk, AuthenticationMethod authMethod, string userMessage)
        {
            this.OpenMobileNetwork = omNtwk;
            this.AuthMethod = authMethod;
            this.UserMessage = userMessage;

        }
    }

    /// <summary>
    /// The proceed and ignore AmIOn outcomes carry only the network, so the type is the decision.
    /// </summary>
    public class ProceedAmIOnEvent : ConnectionPolicyEvent
    {
        public readonly OpenMobileNetwork OpenMobileNetwork;

        public ProceedAmIOnEvent(OpenMobileNetwork omNtwk)
        {
            this.OpenMobileNetwork = omNtwk;
        }
    }

    public class IgnoreAmIOnEvent : ConnectionPolicyEvent
    {
        public readonly OpenMobileNetwork OpenMobileNetwork;

        public IgnoreAmIOnEvent(OpenMobileNetwork omNtwk)
        {
            this.OpenMobileNetwork = omNtwk;
        }
    }
}
