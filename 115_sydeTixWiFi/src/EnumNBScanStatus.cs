/*
 * Scan progress states: idle, running, or finished with or without a match.
 */
namespace sydeTix.WiFi
{
    public enum EnumNBScanStatus
    {
        IDLE = 0,
        INPROGRESS = 1,
        COMPLETEDFOUND = 2,
        COMPLETEDNOTFOUND = 3,
    };
}
