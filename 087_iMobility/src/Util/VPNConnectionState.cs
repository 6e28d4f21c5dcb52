/*
 * Declares four connection states; Disconnected is 0, the enum's default value.
 */
namespace iMobility.Util
{
    public enum VpnConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }
}
