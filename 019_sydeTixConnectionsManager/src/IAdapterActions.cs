/*
 * Declares the actions a network adapter exposes for connecting, holding a pending connection,
 * disconnecting, link-up, usage statistics and stop records; no implementation is shown here.
 */
using System.Security;
using System.Collections.Generic;
using sydeTix.BasicStructs;
using sydeTix.NetworkStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.MobilityService.Events;
using sydeTix.StateMachine;

namespace sydeTix.ConnectionsManager
{
  public interface IAdapterActions
  {
    void Connect(UniqueNetworkId uniqueNetworkId, AuthenticationMethod requestedAuthMethod, List<AuthenticatedNetwork> matchingNetworks);
    void SetPendingConnection(UniqueNetworkId uniqueNetworkId, AuthenticationMethod requestedAuthMethod, List<AuthenticatedNetwork> matchingNetworks);
    /// <summary>
    /// ConnectPending and CancelPending take no arguments, so the target given to
    /// SetPendingConnection must be kept by the implementer between these calls.
    /// </summary>
    void ConnectPending();
    void CancelPending();
    void ConnectDone(OpenMobileNetwork omNetwork, bool connectingPerRequest);
    void Disconnect(EnumDisconnectReason disconnectReason);
    void Disconnecting();
    /// <summary>
    /// Takes the same EnumDisconnectReason type as Disconnect, so a reason can be carried from the
    /// request through to its completion.
    /// </summary>
    void DisconnectDone(EnumDisconnectReason disconnectReason);
    void LinkUpDone(ConnectionStateEvent evt);
    void UpdateUsageStatistics(NetworkMonitoringEvent evt);
    void CreateConnectionStopRecord(bool isStoppingService);
    /// <summary>
    /// The only member that returns a value.
    /// </summary>
    bool DetectVenue();
  }
}
