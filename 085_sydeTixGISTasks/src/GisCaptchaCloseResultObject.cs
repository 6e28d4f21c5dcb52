/*
 * Wraps a logoff outcome code in an object behind the authentication close-result interface, so
 * callers can test success and read a message.
 */
using sydeTix.Authentication;

namespace sydeTix.GISTasks
{
    public enum GisCaptchaCloseResult
    {
        InternalError = 0,
        LogoffNotNeeded = 1,
        LogoffSuccess = 2,
        LogoffFailure = 3,
        LogoffHttpError = 4,
        UnexpectedLogoffEvent = 5,
    }

    public class GisCaptchaCloseResultObject : IAuthenticationCloseResultObject
    {
        public readonly GisCaptchaCloseResult NativeResult;

        public GisCaptchaCloseResultObject(GisCaptchaCloseResult result)
        {
            NativeResult = result;
        }

        public bool IsSuccessful()
        {
            // Only two outcomes count as success; all others fail, including InternalError, the
            // zero default.
            return (NativeResult == GisCaptchaCloseResult.LogoffNotNeeded) ||
                   (NativeResult == GisCaptchaCloseResult.LogoffSuccess);
        }

         public string GetMessage()
        {
            // Returns the member name, e.g. "LogoffHttpError" for 4.
            return NativeResult.ToString();
        }
    }
}
