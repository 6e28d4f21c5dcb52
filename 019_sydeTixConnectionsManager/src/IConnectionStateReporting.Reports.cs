/*
 * Declares two enums and the reporting half of the partial IConnectionStateReporting interface,
 * through which connection states, failures, authentication outcomes, GIS parameters and
 * diagnostic records are passed on, most calls keyed by UniqueNetworkId.
 */
using System.Collections.Generic;
using sydeTix.BasicStructs;
using sydeTix.Constants;

namespace sydeTix.ConnectionsManager
{
  // describes failure causes of "permanent" or "transient" nature
  public enum LinkFailureCategory
  {
    Transient,
    Permanent
  }

  public enum PeriodicCheckLogonStatus
  {
    NotLoggedOn,
    NotLinkedUp,
    InternetStatusChanged,
    LoggedOn
  }

  public partial interface IConnectionStateReporting
  {
    void ReportConnectionState(UniqueNetworkId uniqueNetworkId, ConnectionState state, AbstractConnectionStateInfo stateInfo, bool isFinalState);
    void ReportConnectionFailure(UniqueNetworkId uniqueNetworkId, ConnectionFailure failure, AbstractConnectionFailureInfo failureInfo);
    /// <summary>
    /// The failure is an untyped object paired with an IAuthenticatorPlugin, whose
    /// GetSqmAuthenticationFailureCode can turn it into an int code.
    /// </summary>
    void ReportAuthenticationFailure(UniqueNetworkId uniqueNetworkId, IAuthenticatorPlugin authenticator, object failure);
    void ReportAuthenticationSuccess(UniqueNetworkId uniqueNetworkId, int statusCode);
    void ReportIAmOn(UniqueNetworkId uniqueNetworkId, int statusCode);
    /// <summary>
    /// Takes the next AuthenticatedNetwork rather than a UniqueNetworkId, with the same
    /// authenticator and failure pair as ReportAuthenticationFailure.
    /// </summary>
    void ReportAuthenticationFailover(AuthenticatedNetwork nextNetwork, IAuthenticatorPlugin authenticator, object failure);
    void ReportExternalAuthenticationStatus(UniqueNetworkId uniqueNetworkId, ExternalAuthenticationStatus status);
    void RequestForCaptchaStatus(UniqueNetworkId uniqueNetworkId, string url, ExternalAuthenticationStatus status);
    void SetPostConnectLaunchUrl(UniqueNetworkId uniqueNetworkId, string url);

    //GIS parameters
    void ReportGISParameters(UniqueNetworkId uniqueNetworkId, string accessLocation, string locationName, string loginURL);

    /// <summary>
    /// Keyed by AuthenticationMethod rather than by network; diagRecord maps string keys to values
    /// of any type.
    /// </summary>
    void ReportDiagnosticRecord(AuthenticationMethod authMethod, Dictionary<string, object> diagRecord);
  }
}
