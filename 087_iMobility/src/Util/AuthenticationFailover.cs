/*
 * Declares two enums of actions: a public one in iMobility.Util and an internal one in
 * iMobility.View.
 */
namespace iMobility.Util
{
    public enum EnumAuthAction
    {
        Cancel,
        ProceedToSave,
        ProceedToConnect,
        RepeatAuthentication,
        Ignore
    }
}

namespace iMobility.View
{
    internal enum EnumFailoverAction
    {
        Ignore,
        Cancel,
        Retry,
        Manual
    }
}
