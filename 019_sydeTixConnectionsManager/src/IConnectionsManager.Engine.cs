/*
 * Declares the engine-facing half of the partial IConnectionsManager interface: lifecycle calls,
 * media control, UI and adapter readiness, record creation, connection history, string-based test
 * queries and shared connection control.
 */
using System.Collections.Generic;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;

namespace sydeTix.ConnectionsManager
{
  public partial interface IConnectionsManager
  {
    /// <summary>
    /// The interface does not enforce any order on Start, SystemInitializationComplete and
    /// Uninitialize.
    /// </summary>
    void Start();
    void SystemInitializationComplete();
    void Uninitialize(bool isStoppingService);
    void EnableMedia(EnumMediaType media);
    void ShutdownMedia(EnumMediaType media);
    void RequestEngineState();

    List<OpenMobileNetwork> GetWarmNetworks();

    /// <summary>
    /// Readiness is reported per processId, separately from the adapter readiness that
    /// AllAdaptersAreReady answers.
    /// </summary>
    void SetUIReady(int processId, bool initialized);
    bool AllAdaptersAreReady();

    void CreateApplicationRecord(string xmlAppRecordString);
    void CreateEvenAuditRecord(string xmlEventAuditRecordString);

    List<ConnectionHistory> GetConnectionHistory();
    ConnectionHistory GetCurrentSessionStats();

    void CreateUserAcceptanceRecord(EnumUserAcceptanceSource source, EnumUserAccepted acceptype);

    bool IsInternetAvailable(bool useAmIOn);
    void ConnectToNetwork(string networkName);
    string GetAllNetworksStr();
    string GetAvailableProvisionedNetworksStr();
    /// <summary>
    /// TestCND, TestAmIOn and TestServers each take one string argument and return a string rather
    /// than structured data.
    /// </summary>
    string TestCND(string verboseMode);
    string TestAmIOn(string verboseMode);
    string TestServers(string testParams);

    bool IsAutoConnectionQualityTestEnabled();

    bool IsManualConnectionQualityTestEnabled();
    /// <summary>
    /// Both shared connection calls return EnumSCError, and only the create call names a target
    /// network.
    /// </summary>
    EnumSCError CreateSharedConnection(UniqueNetworkId targetNetwork);
    EnumSCError StopSharedConnection();
    void CBLConnectionInit();
  }
}
