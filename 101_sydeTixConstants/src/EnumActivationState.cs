/*
 * Activation states without a data contract; Activated is 0, so an unset value of this type reads
 * as Activated.
 */
namespace sydeTix.Constants
{
    public enum EnumActivationState
    {
        Activated = 0,
        WebWizardDeactivated = 1,
        AcaDeactivated = 2,
        UserSuspendedDeactivated = 3,
        DeviceUnregisteredDeactivated = 4,
        ActivationAwaitingSWUpdate = 5,
        ProfileCorruptOrNotFound = 6,
        CredentialsImportRequired = 7,
    }
}
