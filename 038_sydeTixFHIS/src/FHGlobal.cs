using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using System.Net.NetworkInformation;

namespace sydeTix.FHIS
{
  /// <summary>
  /// Negative values are progress states; codes from 22000 up are outcomes. Within a lookup-failure
  /// group, the even code means login still succeeded and the odd code means it failed.
  /// </summary>
  public enum FHAuthStatusCode
  {
    None = 0,
    NetworkConfigured = -1,
    LoginSucceeded = 22000,
    CaptivePageFound = -2,
    CaptivePageNotFoundLoginFailed = 22002,
    AmiOnFailed = 22005,
    UnknownError = 22009,
    LookupTimedOut = 22010,
    WebviewLoadFailed = 22011,

    /// <summary>
    /// 221xx: SSID lookup; 222xx: regex; 223xx: action id; 224xx: database availability.
    /// </summary>
    SSIDNotFoundLoginSucceeded = 22100,
        
    SSIDNotFoundLoginFailed = 22101,
    RegexNotFoundLoginSucceeded = 22200,
    RegexNotFoundLoginFailed = 22201,
    ActionIDNotFoundLoginSucceed = 22300,
    ActionIDNotFoundLoginFailed = 22301,
    DatabaseNotAvailableLoginSucceed = 22400,
    DatabaseNotAvailableLoginFailed = 22401,
  };
  public enum FHCloseResult
  {
    /// <summary>
    /// Indicates that there is an error
    /// </summary>
    InternalError,
    /// <summary>
    /// indication that there is no need to perform authentication
    /// </summary>
    LogoffNotNeeded,
    /// <summary>
    /// Indication that logoff is success.
    /// </summary>
    LogoffSuccess,
    /// <summary>
    /// Indication that unable to logoff.
    /// </summary>
    LogoffFailure,
    /// <summary>
    /// Http error occured.
    /// </summary>
    LogoffHttpError,
    /// <summary>
    /// Receive the unkonwn event in logoff and diconnect the session. 
    /// </summary>
    UnexpectedLogoffEvent,
  };
	/// <summary>
	/// Gives authentication steps the network, browser view and sign-in action lookup for the
	/// current connection.
	/// </summary>
	public interface ISMTask
	{
    void PostEvent(IMobilityEngineEvent evt);
    string NetworkName { get; }
    string UserAgent { get; }
    NetworkInterface NetInterface { get; }
    IFHWebView WebBrowser { get; }
    IFHDBUtil FHDBManager {get;}
  }
  public enum FHDBStatus
  {
    FH_DB_NOTFOUND,
    FH_SSID_AVAILABLE_DB,
    FH_SSID_NOT_AVAILABLE_DB,
    FH_AUTH_AVAILABLE_IN_PAGE,
    FH_AUTH_NOT_AVAILABLE_IN_PAGE
  };
  public interface IFHDBUtil
  {
    FHDBStatus IsFHISDataAvailableInDirectory(string strSSID);
    /// <summary>
    /// config and regex are out values filled by the lookup along with the action.
    /// </summary>
    FHAction FindAction(string ssid, string pageContent, out string config, out string regex);
    FHAction FindResponseAction(Response resp, string ssid, string pageContent, out string config, out string regex);
    FHAction CreateDefaultAction(string body);
    string SelectedTag { get; }
    bool RegexMatch { get; }
}

}
