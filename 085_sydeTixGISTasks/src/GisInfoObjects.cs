/*
 * Value holders used with authentication results: a network name paired with its logoff URL, a GIS
 * failure with its numeric response code, and a close result that can say whether it counts as
 * success.
 */
using sydeTix.Authentication;

namespace sydeTix.GISTasks
{
    /// <summary>
    /// Class to help pass the network name and the logoff URL.
    /// Stored in authenticationEvent object
    /// </summary>
    public class LogonState
    {
        /// <summary>
        /// Public mutable fields; the parameterless constructor leaves both null.
        /// </summary>
        public string NetworkName;
        public string LogoffUrl;

        public LogonState()
        {
        }

        public LogonState(string networkName, string logoffUrl)
        {
            NetworkName = networkName;
            LogoffUrl = logoffUrl;
        }
    }

    public class GisFailureObject : IAuthenticationFailureObject
    {
        public GisFailureObject(GisFailure failure, int responseCode)
        {
            NativeError = failure;
            ResponseCode = responseCode;
        }

        public GisFailure NativeError { get; private set; }
        public int ResponseCode { get; private set; }

        public string GetMessage()
        {
            // The message is the enum member's name, and ToString returns the same text.
            return NativeError.ToString();
        }

        public override string ToString()
        {
            return GetMessage();
        }
    }

    public class GisCloseResultObject : IAuthenticationCloseResultObject
    {
        public readonly GisCloseResult NativeResult;

        public GisCloseResultObject(GisCloseResult result)
        {
            NativeResult = result;
        }

        public bool IsSuccessful()
        {
            // Both LogoffNotNeeded and LogoffSuccess count as success; every other GisCloseResult
            // value counts as a failure.
            return NativeResult == GisCloseResult.LogoffNotNeeded || NativeResult == GisCloseResult.LogoffSuccess;
        }

        public string GetMessage()
        {
            return NativeResult.ToString();
        }
    }
}
