/*
 * Outcome of an IP check, as returned by INativeWifiContext.IsValidIP.
 */
namespace sydeTix.WiFi
{
    public enum EnumIPAcquireState
    {
        IPunavailable = 0,
        SameIPAcquired = 1,
        ValidIPAcquired = 2,
    }
}
