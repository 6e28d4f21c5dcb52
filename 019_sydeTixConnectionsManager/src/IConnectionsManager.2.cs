using System.Collections.Generic;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;

namespace sydeTix.ConnectionsManager
{
  public interface IConnectionsManager
  {
    void Start();
    void SystemInitializationComplete();
    void Uninitialize(bool isStoppingService);
    void EnableMedia(EnumMediaType media);
    void ShutdownMedia(EnumMediaType media);
    void RequestEngineState();

    List<OpenMobileNetwork> GetAvailableNetworks();
    List<OpenMobileNetwork> GetWarmNetworks();

    void AutoConnect();
    void ForceAutoConnect();
    void AutoDisconnect();
    /// <summary>
    /// The failure value is passed in, so an autoconnect attempted with empty credentials can still
    /// report what went wrong.
    /// </summary>
    void EmptyCredentialsAutoconnect(OpenMobileNetwork network, string accountName, AuthenticationMethod authMethod, ConnectionFailure emptyCredentialsFailure);
    /// <summary>
    /// Two overloads accept either a network object or only its unique id, so callers holding just
    /// an id can connect too.
    /// </summary>
    void Connect(OpenMobileNetwork network, AuthenticationMethod authMethod);
    void Connect(UniqueNetworkId uniqueNetworkId, AuthenticationMethod authMethod);
    void PauseAutoConnect(OpenMobileNetwork network);
    void ResumeAutoConnect();

    void Disconnect(UniqueNetworkId uniqueNetworkId);
    void CancelConnect(UniqueNetworkId uniqueNetworkId);
    void CancelNewAuthenticationMethodRequest(UniqueNetworkId uniqueNetworkId);
    void RemoveHotNetwork(UniqueNetworkId uniqueNetworkId);

    void NewCredentialsProvided(UniqueNetworkId uniqueNetworkId);
    void WiFiNetworkKeyProvided(string key, int keyIndex);
    void UserConsentProvided(bool userConsent);
    void NetworkProfileProvided();

    /// <summary>
    /// The process id is passed with the flag, so readiness can be tracked for each UI process.
    /// </summary>
    void SetUIReady(int processId, bool initialized);
    bool AllAdaptersAreReady();

    void CreateApplicationRecord(string xmlAppRecordString);
    void CreateEvenAuditRecord(string xmlEventAuditRecordString);

    List<ConnectionHistory> GetConnectionHistory();
    ConnectionHistory GetCurrentSessionStats();

    void CreateUserAcceptanceRecord(EnumUserAcceptanceSource source, EnumUserAccepted acceptype);
    /// <summary>
    /// The flag separates a real user response from other input, and the server message comes along
    /// for context.
    /// </summary>
    void UserInputProvided(string response, string serverMessage, bool IsUserResponse, EnumWlanInputRequestType InputRequestType);

    /// <summary>
    /// The flag picks whether the check uses the AmIOn test or not.
    /// </summary>
    bool IsInternetAvailable(bool useAmIOn);
    void ConnectToNetwork(string networkName);
    string GetAllNetworksStr();
    string GetAvailableProvisionedNetworksStr();
    /// <summary>
    /// These test methods take their options as strings and return their results as strings.
    /// </summary>
    string TestCND(string verboseMode);
    string TestAmIOn(string verboseMode);
    string TestServers(string testParams);
    void TestConnectionQuality();
    void CancelConnectionQualityTest();

    bool IsAutoConnectionQualityTestEnabled();

    bool IsManualConnectionQualityTestEnabled();
    /// <summary>
    /// Shared connection calls return an error code instead of throwing.
    /// </summary>
    EnumSCError CreateSharedConnection(UniqueNetworkId targetNetwork);
    EnumSCError StopSharedConnection();
    void CBLConnectionInit();
  }
}
