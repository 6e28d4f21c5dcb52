/*
 * Two enums with explicit numeric values: one for the action to take after an authentication step,
 * and one for the mode a mobility service reports.
 */
namespace iMobility.Util
{
    public enum EnumAuthAction
    {
        Cancel = 0,
        ProceedToSave = 1,
        ProceedToConnect = 2,
        RepeatAuthentication = 3,
        Ignore = 4
    }

    public enum EnumMobilityServiceMode
    {
        Unknown = 0,
        SearchingForService = 1,
        NotRunning = 2,
        ProfileNotFound = 3,
        ProfileCorrupt = 4,
        Running = 5,
        Resume = 6, 
        Suspend = 7,
        SearchingForNetworks = 8,
    }
}
