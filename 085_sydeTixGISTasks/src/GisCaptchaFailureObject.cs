/*
 * Pairs a failure reason with an integer response code behind the authentication failure
 * interface.
 */
using sydeTix.Authentication;

namespace sydeTix.GISTasks
{
    public class GisCaptchaFailureObject : IAuthenticationFailureObject
    {
        public readonly GisCaptchaFailure NativeError;
        public readonly int ResponseCode;

        public GisCaptchaFailureObject(GisCaptchaFailure failure, int responseCode)
        {
            NativeError = failure;
            ResponseCode = responseCode;
        }

        public string GetMessage()
        {
            // The message holds only the reason's name, not ResponseCode.
            return NativeError.ToString();
        }
    }
}
