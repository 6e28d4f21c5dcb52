
/*
 * Declares the service mode values. Unknown is explicitly 0, so a field that was never assigned
 * reads as Unknown. Every later member takes the next number in declaration order.
 */
namespace iMobility.Util
{
    public enum EnumMobilityServiceMode
    {
        Unknown = 0,
        SearchingForService,
        NotRunning,
        ProfileCorruptOrNotFound,
        Running,
        Resume,
        Suspend,
        SearchingForNetworks,
        Restarting,
        WebWizardRequired,
        ActivationInProgress,
        AcaClientDeactivated,
        UserSuspendedDeactivated,
        DeviceUnregisteredDeactivated,
        AccountsUpdateInProgress,
        SWUpdateDuringActivation,
    }
}
