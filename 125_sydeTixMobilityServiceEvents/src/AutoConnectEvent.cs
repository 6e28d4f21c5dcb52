/*
 * Defines the auto-connect family of engine events. Each one only stores its constructor arguments
 * in readonly fields and does no other work. All of them derive from AutoConnectEvent, so a type
 * check against that base also matches the execute, inherited-network, forced, pause, resume,
 * failure and empty-credentials variants. Events that take a network list keep the caller's list
 * object itself, not a copy.
 */
using System.Collections.Generic;
using sydeTix.EventDispatchAndSink;
using sydeTix.EngineDefinitions;
using sydeTix.BasicStructs;

namespace sydeTix.MobilityService.Events
{
    /// <summary>
    /// Carries no data of its own; the subclasses differ only by type and payload.
    /// </summary>
    public class AutoConnectEvent : AbstractMobilityEngineEvent
    {
        public AutoConnectEvent()
            : base()
        {
        }
    }

    public class ExecuteAutoConnectEvent : AutoConnectEvent
    {
        /// <summary>
        /// Assigning a List reference shares it, so if the caller changes that list later, the
        /// change shows through this field.
        /// </summary>
        public readonly List<OpenMobileNetwork> Networks;   
        public ExecuteAutoConnectEvent(List<OpenMobileNetwork> omNetworks)
        {
            this.Networks = omNetworks;
        }
    }

    public class AutoConnectOnInheritedNetworkEvent : AutoConnectEvent
    {
        public readonly List<OpenMobileNetwork> Networks;
        /// <summary>
        /// Stored next to Networks, but the constructor does not check that this network is an
        /// element of that list, or that either is non-null.
        /// </summary>
        public readonly OpenMobileNetwork Network2AutoConnect;
        public AutoConnectOnInheritedNetworkEvent(List<OpenMobileNetwork> omNetworks, OpenMobileNetwork network2Autoconnect)
        {
            this.Networks = omNetworks;
            this.Network2AutoConnect = network2Autoconnect;
        }
    }

    public class ExecuteForceAutoConnectEvent : AutoConnectEvent
    {
        /// <summary>
        /// Carries one network and no list, unlike the other two execute-style events here.
        /// </summary>
        public readonly OpenMobileNetwork Network2ForceAutoConnect;
        public ExecuteForceAutoConnectEvent(OpenMobileNetwork network2ForceAutoconnect)
        {
            this.Network2ForceAutoConnect = network2ForceAutoconnect;
        }
    }

    /// <summary>
    /// Pause and resume carry nothing; the event type alone is the signal.
    /// </summary>
    public class PauseAutoConnectEvent : AutoConnectEvent
    {
        public PauseAutoConnectEvent()
            : base()
        {
        }
    }
    
    public class ResumeAutoConnectEvent : AutoConnectEvent
    {
        public ResumeAutoConnectEvent()
            : base()
        {
        }
    }

    /// <summary>
    /// Carries no failure details; compare ConnFailureEvent, which holds a reason and error code.
    /// </summary>
    public class AutoConnectFailedEvent : AutoConnectEvent
    {
        public AutoConnectFailedEvent()
            : base()
        {
        }
    }

    /// <summary>
    /// Holds the whole network object plus account name, auth method and failure.
    /// NotifyEmptyCredsAutoConnectRequestEvent carries the same three values but only the network's
    /// id.
    /// </summary>
    public class EmptyCredentialsAutoconnectRequestEvent : AutoConnectEvent
    {
        public readonly OpenMobileNetwork Network;
        public readonly ConnectionFailure EmptyCredentialsFailure;
        public readonly string AccountName;
        public readonly Constants.AuthenticationMethod AuthMethod;

        public EmptyCredentialsAutoconnectRequestEvent(OpenMobileNetwork network, string accountName, Constants.AuthenticationMethod authMethod, ConnectionFailure emptyCredentialsFailure)
        {
            this.Network = network;
            this.EmptyCredentialsFailure = emptyCredentialsFailure;
            this.AccountName = accountName;
            this.AuthMethod = authMethod;
        }
    }
}
