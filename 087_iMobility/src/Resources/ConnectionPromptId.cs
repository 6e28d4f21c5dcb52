/*
 * Defines numbered connection prompt identifiers, plus a second enum that reuses four of those
 * numbers.
 */
namespace iMobility.Resources
{
    public enum ConnectionPromptId
    {
        /// <summary>
        /// Illegal value
        /// </summary>
        Undefined = 0,

        NetworkConnectionFailed = 1,

        NoNetworksDetected      = 2,

        NoUsageLimitsSet        = 3,

        SearchingForService     = 4,

        ServiceNotRunning       = 5,

        UpdateAvailable         = 6,

        WifiKeyRequired         = 7,

        UserConsentRequired     = 8,

        GenericTokenRequired    = 9,

        CredentialsRequired     = 10,

        SmartCardPinRequired    = 11,

        AuthenticationFailover  = 12,

        SpeedTestFailed         = 13,

        BearerSelectionFailed   = 14
    }

    /// <summary>
    /// Each member takes its number from ConnectionPromptId, so a cast either way keeps the same
    /// value; for example, NoNetworksDetected is 2 in both enums.
    /// </summary>
    public enum CPID
    {
        /// <summary>
        /// Zero is Undefined in both enums, so a default CPID matches ConnectionPromptId.Undefined.
        /// </summary>
        Undefined               = ConnectionPromptId.Undefined,

        NoNetworksDetected      = ConnectionPromptId.NoNetworksDetected,

        NoUsageLimitsSet        = ConnectionPromptId.NoUsageLimitsSet,

        SpeedTestFailed         = ConnectionPromptId.SpeedTestFailed
    }
}
