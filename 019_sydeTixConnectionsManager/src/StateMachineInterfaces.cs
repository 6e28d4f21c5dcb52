/*
 * Declares a hierarchy of connection state machine interfaces: a base with connect, disconnect,
 * pause and resume, an authenticated layer that adds credential and account queries, and one
 * interface per medium, of which only the WiFi one adds members.
 */
using System.Security;
using System.Collections.Generic;
using sydeTix.BasicStructs;
using sydeTix.NetworkStructs;
using sydeTix.Constants;
using sydeTix.StateMachine;

namespace sydeTix.ConnectionsManager
{
  public interface IAbstractConnectionStateMachine
  {
    /// <summary>
    /// Has the same signature as IAdapterActions.Connect, so a request can be forwarded unchanged.
    /// </summary>
    void Connect(UniqueNetworkId uniqueNetworkId, AuthenticationMethod requestedAuthMethod, List<AuthenticatedNetwork> matchingNetworks);
    void Disconnect(bool RemberToRestore);
    void Pause();
    void Resume();
  }

  public interface IAbstractAuthenticatedStateMachine : IAbstractConnectionStateMachine
  {
    void NewCredentialsProvided(UniqueNetworkId uniqueNetworkId, List<AuthenticatedNetwork> matchingNetworks);
    int GetCurrentAuthNetworkIndex();
    string GetAccountNameOfHotNetwork();
    /// <summary>
    /// ProceedAmIOn and IgnoreAmIOn take no arguments and return nothing, so they act only on state
    /// the implementer already holds.
    /// </summary>
    void ProceedAmIOn();
    void IgnoreAmIOn();
  }
  public interface IWiFiConnectionStatemachine : IAbstractAuthenticatedStateMachine
  {
    void WiFiNetworkKeyProvided(string key, int keyIndex);
    void NetworkProfileProvided();
    void UserInputProvided(string response, EnumWlanInputRequestType InputRequestType);
  }
  /// <summary>
  /// The Ethernet, mobile data and DSL interfaces add no members and differ from the authenticated
  /// base only by type.
  /// </summary>
  public interface IEthernetConnectionStatemachine : IAbstractAuthenticatedStateMachine
  {
  }
  public interface IMobileDataConnectionStatemachine : IAbstractAuthenticatedStateMachine
  {
  }
  public interface IDSLConnectionStatemachine : IAbstractAuthenticatedStateMachine
  {
  }
}
