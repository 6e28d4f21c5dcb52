/*
 * Declares four internal credential kinds; Standard is 0, the default value.
 */
namespace iMobility.ViewModel
{
    internal enum EnumCredentialType   
    {
        Standard,
        VPN,
        RepeatAuthentication,
        Account
    }
}
