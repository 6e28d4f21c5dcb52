using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace sydeTix.Authentication
{
    /// <summary>
    /// Defines the common key strings used to call Authentication operations
    /// </summary>
    public enum AuthenticationKey
    {
        /// <summary>
        /// Keys index the argument dictionary given to Authenticate and Reauthenticate, so each
        /// value is boxed as object and its type is fixed only by agreement between caller and
        /// authenticator.
        /// </summary>
        UserName,
        Password,
        DomainName,
        NetworkName,
        iSEELEnabled,
        NetworkInterface,
        /// <summary>
        /// Keeps the response obtained while checking reachability so the authenticator can reuse
        /// it instead of issuing a fresh request.
        /// </summary>
        InitialRedirectResponse, // Use whatever response was given when determine reachability
        InitialRedirectHeader,
        DialerId,
        UserAgent,
        /// <summary>
        /// The value stored under this key is expected to be an HttpTimeoutMap instance.
        /// </summary>
        HttpTimeoutMap,
        /// <summary>
        /// New keys are appended here, because a key's numeric value shifts if members are inserted
        /// or reordered above it.
        /// </summary>
        BSSID,
        BaseUrl
    };

    // IAuthenticationProgress

    /// <summary>
    /// Interface that can be implemented by classes to allow managing the progress of
    /// an authentication/reauthentication process.
    /// The sessionId is provided as a parameter to all methods.
    /// </summary>
    public interface IAuthenticationProgress
    {
        /// <summary>
        /// Report that passed in credentials are not valid
        /// </summary>
        /// <param name="sessionId"></param>
        void ReportBadCredentials(uint sessionId);

        /// <summary>
        /// Report that the login attempt was successful but there still might be an active
        /// redirection URL and some final properties to get at.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="logonState"></param>
        /// <param name="redirectionUrl"></param>
        /// <param name="statusCode"></param>
        void ReportAuthenticationSuccess(uint sessionId, string logonState, string redirectionUrl, int statusCode);

        /// <summary>
        /// Report that the login attempt has failed.  It is an instance of a class that implements IAuthenticationFailureObject
        /// that contains the actual failure information.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="failure"></param>
        void ReportAuthenticationFailure(uint sessionId, IAuthenticationFailureObject failure);

        /// <summary>
        /// Report that the underlying authentication protocol has notified us that it is waiting
        /// for a captcha check and to notify it when it is done.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="captchaUrl"></param>
        void ReportWaitingForCaptcha(uint sessionId, string captchaUrl);
        /// <summary>
        /// Report that the passed in captcha has been checked (successfully or not) and an appropriate
        /// action should be taken
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="status"></param>
        void ReportCaptchaStatus(uint sessionId, sydeTix.BasicStructs.ExternalAuthenticationStatus status);

        /// <summary>
        /// Report that the currently logon protocol has shut itself down.  An instance of a class
        /// that implements IAuthenticationCloseResultObject provides detail about the result of the
        /// close.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="result"></param>
        void ReportClosed(uint sessionId, IAuthenticationCloseResultObject result);

        /// <summary>
        /// Report GIS parameters.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="accessLocation"></param>
        /// <param name="locationName"></param>
        /// <param name="loginURL"></param>
        void ReportGISParameters(uint sessionId, string accessLocation, string locationName, string loginURL);

        /// <summary>
        /// Passes a loosely typed record of diagnostic values tagged with the authentication method
        /// that produced it; the dictionary keys and value types carry no fixed schema in this
        /// contract.
        /// </summary>
        void ReportDiagnosticRecord(uint sessionId, sydeTix.Constants.AuthenticationMethod authMethod, Dictionary<string, object> diagRecord);
    }


    /// <summary>
    /// Interface that can be implemented by a class that represents a failed authentication attempt.
    /// </summary>
    public interface IAuthenticationFailureObject
    {
        /// <summary>
        /// Return the authentication failure message
        /// </summary>
        /// <returns></returns>
        string GetMessage();
    }

    /// <summary>
    /// Interface that can be implemented by classes that represent a closed authentication.
    /// </summary>
    public interface IAuthenticationCloseResultObject
    {
        /// <summary>
        /// Return whether the authentication was successful or not
        /// </summary>
        /// <returns></returns>
        bool IsSuccessful();

        /// <summary>
        /// Return the result message
        /// </summary>
        /// <returns></returns>
        string GetMessage();
    }

    // IAuthenticator

    /// <summary>
    /// Interface that an authenticating protocol must implement.
    /// </summary>
    public interface IAuthenticator
    {
        
        /// <summary>
        /// Return the list of AuthenticationKeys that require persisting in case of
        /// intra-session reauthentication being required.
        /// </summary>
        /// <returns></returns>
        AuthenticationKey[] GetAuthenticationKeys();

        /// <summary>
        /// Return the list of AuthenticationKeys that are required for reauthentication.
        /// </summary>
        /// <returns></returns>
        AuthenticationKey[] GetReauthenticationKeys();
        
        /// <summary>
        /// Perform an authentication with the passed in key/value pairs
        /// </summary>
        /// <param name="args"></param>
        void Authenticate(IDictionary<AuthenticationKey, object> args);

        /// <summary>
        /// Perform a reauthentication with the passed in key/value pairs.  This method may
        /// ignore a subset of the passed in values.
        /// </summary>
        /// <param name="args"></param>
        void Reauthenticate(IDictionary<AuthenticationKey, object> args);

        /// <summary>
        /// Restore (if possible) to a previous login state, passing in the NetworkInterface
        /// to use as well
        /// </summary>
        /// <param name="logonState"></param>
        /// <param name="networkInterface"></param>
        /// <returns></returns>
        bool RestoreLogonState(string logonState, NetworkInterface networkInterface);

        /// <summary>
        /// Close the current authenticator with a timeout period of milliseconds.
        /// </summary>
        /// <param name="msTimeout"></param>
        void Close(int msTimeout);

        /// <summary>
        /// Forcibly kill the current authenticator.
        /// </summary>
        void Kill();
    }
}
