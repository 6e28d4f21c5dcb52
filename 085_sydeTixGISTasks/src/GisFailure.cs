/*
 * Gives each failure kind a fixed numeric code, so that a reported number maps back to one named
 * case.
 */
namespace sydeTix.GISTasks
{
    public enum GisFailure
    {
        /// <summary>
        /// None is zero, which is the enum's default value, so an unassigned field reads as no
        /// failure.
        /// </summary>
        None = 0,
        /// <summary>
        /// The codes are set explicitly and leave gaps between them; changing one changes what an
        /// already reported number means.
        /// </summary>
        GisProtocolError = 17001,
        AuthenticationServerError = 17102,
        LocationNotGisCapable = 17103,
        ServerDisabled = 17105,
        GatewayError = 17255,
        LookupFailure = 17300,
        AuthPollError = 17301,
        NoRedirectUrl = 17302,
        NoCaptchaPollUrl = 17303,
        UnexpectedResponseToLoginPost = 17304,
        RedirectUrlError = 17402,
        NoGisTagsFound = 17501,
        MaxRedirectCountExceeded = 17502,
        InsecureGateway = 17503,
        LoginPostFailure = 19003,
        HttpError = 19103,
        CaptchaFailure = 20001,
        CaptchaTimeout = 20002,
        CaptchaMaxRetry = 20003,
        AuthenticationFailure = 23401,
        CertificateValidationFailure = 23415,
        RemoteCertificateNotAvailable = 23416,
        RemoteCertificateNameMismatch = 23417,
        RemoteCertificateChainErrors = 23418,
        RemoteCertificateNoChain = 23419
    }
}
