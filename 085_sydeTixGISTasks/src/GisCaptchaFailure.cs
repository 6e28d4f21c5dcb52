/*
 * Lists the numbered reasons a captcha-based sign-in can fail: name lookup, redirect limits,
 * certificate checks, HTTP, gateway and protocol errors, captcha retries and timeouts, and
 * server-side refusals.
 */
using sydeTix.Authentication;
namespace sydeTix.GISTasks
{
    public enum GisCaptchaFailure
    {
        /// <summary>
        /// Zero means no failure, so a default-initialized value reads as None.
        /// </summary>
        None = 0,
        LookupFailure = 1,
        MaxRedirectCountExceeded = 2,
        CertificateValidationFailure = 3,
        RemoteCertificateNotAvailable = 4,
        RemoteCertificateNameMismatch = 5,
        RemoteCertificateChainErrors = 6,
        RemoteCertificateNoChain = 7,
        AuthenticationFailure = 8,
        HttpError = 9,
        CaptchaMaxRetry = 10,
        CaptchaTimeout = 11,
        CaptchaFailure = 12,
        LoginPostFailure = 13,
        InsecureGateway = 14,
        GisProtocolError = 15,
        RedirectUrlError = 16,
        AuthPollError = 17,
        LocationNotGisCapable = 18,
        ServerDisabled = 19,
        NoCaptchaPollUrl = 20,
        UnexpectedResponseToLoginPost = 21,
        AuthenticationServerError = 22,
        NoRedirectUrl = 23,
        GatewayError = 24,
        NoGisTagsFound = 25,
    }
}
