using System;
using System.Reflection;
using sydeTix.Constants;
using sydeTix.FHIS;
using sydeTix.Logger;

namespace sydeTix.ConnectionsManager {
    /// <summary>
    /// Maps authentication status codes onto SqmCode values that share the same integer.
    /// </summary>
    internal static class FHFailureExtension
    {
        /// <summary>
        /// Returns SqmCode.Unknown when the integer has no SqmCode member, so callers can tell "no
        /// mapping" from a real code.
        /// </summary>
        public static SqmCode AsSqmCode(this FHAuthStatusCode errorCode) {
            var value = (int) errorCode;
            return Enum.IsDefined(typeof(SqmCode), value)
                ? (SqmCode) value
                : SqmCode.Unknown;
        }
    }
    public class FHAuthPlugin: IAuthenticatorPlugin
    {
        int IAuthenticatorPlugin.GetSqmAuthenticationFailureCode(object failure) {
            var failureObject = (FHFailureObject) failure;
            var code = failureObject.StatusCode.AsSqmCode();
            // An unmapped status code is reported as its raw integer rather than as Success.
            return (code == SqmCode.Unknown) ? (int) failureObject.StatusCode : (int) code;
        }
    }
}
