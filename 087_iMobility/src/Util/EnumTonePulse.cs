/*
 * Declares two dialing values, with Tone as 0 and Pulse as 1.
 */
namespace iMobility.Util
{
    public enum EnumTonePulse
    {
        Tone,
        Pulse
    }
}
