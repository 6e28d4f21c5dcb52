/*
 * Defines events that hand lists of networks, or a single network, between parts of the engine.
 * There are per-type lists (WiFi, Ethernet, MB, DSL) and combined, transformed and ready lists,
 * plus single-network assessed and history-updated notices. Each event keeps the list reference it
 * was given, with no copy and no null check. Properties have private setters, so the reference is
 * fixed at construction. ConnectionHistoryUpdatedEvent is the one exception.
 */
using System.Collections.Generic;
using sydeTix.EventDispatchAndSink;
using sydeTix.EngineDefinitions;

namespace sydeTix.MobilityService.Events
{
    public class AvailableNetworksEvent : AbstractMobilityEngineEvent
    {
        /// <summary>
        /// Carries no payload; only its type has meaning.
        /// </summary>
        public AvailableNetworksEvent() : base() { }
    }

    /// <summary>
    /// Has no members, so it gets only the implicit parameterless constructor.
    /// </summary>
    public class RequestForNetworksToAutoConnect : AbstractMobilityEngineEvent
    {
    }
    public class WiFiNetworksEvent : AbstractMobilityEngineEvent
    {
        public WiFiNetworksEvent(List<OpenMobileNetwork>  wifiNetworks)
        {
            // Stored as given, so a null or empty list reaches handlers unchanged.
            OpenMobileNetworks = wifiNetworks;   
        }
        public List<OpenMobileNetwork> OpenMobileNetworks { get; private set; }
    }
    public class EthernetNetworksEvent : AbstractMobilityEngineEvent
    {
        public EthernetNetworksEvent(List<OpenMobileNetwork> enetNetworks)
        {
            OpenMobileNetworks = enetNetworks;
        }
        public List<OpenMobileNetwork> OpenMobileNetworks { get; private set; }
    }
    public class MBNetworksEvent : AbstractMobilityEngineEvent
    {
        public MBNetworksEvent(List<OpenMobileNetwork> mbNetworks)
        {
            OpenMobileNetworks = mbNetworks;
        }
        public List<OpenMobileNetwork> OpenMobileNetworks { get; private set; }
    }
    public class DSLNetworksEvent : AbstractMobilityEngineEvent
    {
        public DSLNetworksEvent(List<OpenMobileNetwork> dslNetworks)
        {
            OpenMobileNetworks = dslNetworks;
        }
        public List<OpenMobileNetwork> OpenMobileNetworks { get; private set; }
    }
    public class NetworksAvailableEvent : AbstractMobilityEngineEvent
    {
        public NetworksAvailableEvent(List<OpenMobileNetwork> networks)
        {
            OpenMobileNetworks = networks;
        }
        
        public List<OpenMobileNetwork> OpenMobileNetworks { get; private set; }
    }
    /// <summary>
    /// Exposes its list as TransformedNetworks rather than OpenMobileNetworks. Code that reads the
    /// list by property name must handle this class separately from its siblings.
    /// </summary>
    public class TransformedNetworksEvent : AbstractMobilityEngineEvent
    {
        public TransformedNetworksEvent(List<OpenMobileNetwork> transformedNetworks)
        {
            TransformedNetworks = transformedNetworks;
        }

        public List<OpenMobileNetwork> TransformedNetworks { get; private set; }
    }
    public class NetworksReadyEvent : AbstractMobilityEngineEvent
    {
        public NetworksReadyEvent(List<OpenMobileNetwork> omNetworks)
        {
            OpenMobileNetworks = omNetworks;
        }

        public List<OpenMobileNetwork> OpenMobileNetworks { get; private set; }
    }
    /// <summary>
    /// Wraps one network object rather than a list.
    /// </summary>
    public class NetworkAssessedEvent : AbstractMobilityEngineEvent
    {
        public NetworkAssessedEvent(OpenMobileNetwork omNetwork)
        {
            Network = omNetwork;
        }

        public OpenMobileNetwork Network { get; private set; }
    }
    public class ConnectionHistoryUpdatedEvent : AbstractMobilityEngineEvent
    {
        public ConnectionHistoryUpdatedEvent(OpenMobileNetwork omNetwork)
        {
            Network = omNetwork;
        }

        /// <summary>
        /// Unlike NetworkAssessedEvent, this setter is public, so any holder of the event can
        /// replace the network after construction.
        /// </summary>
        public OpenMobileNetwork Network { get; set; }
    }
}
