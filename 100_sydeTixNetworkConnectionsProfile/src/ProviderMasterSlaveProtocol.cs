/*
 * Defines enums for the kinds of speed-test parameter, the units of measurement and the monitor
 * role, with XML serialization attributes on some members.
 */
using System.Xml.Serialization;

namespace sydeTix.NetworkConnectionsProfiler
{
    public enum SpeedTestParamType
    {
        [XmlIgnore]
        Undefined = 0,
        Upload,
        Download,
        Latency,
        PacketLoss,
    }

    public enum SpeedUnit
    {
        [XmlIgnore]
        Undefined = 0,
        Bits,
        BitsPerSecond,
        Bytes,
        BytesPerSecond,
        Kilobits,
        KilobitsPerSecond,
        Kilobytes,
        KilobytesPerSecond,
        Megabits,
        MegabitsPerSecond,
        Megabytes,
        MegabytesPerSecond,
        /// <summary>
        /// XML serialization writes and reads this member as "ms" rather than by its member name.
        /// </summary>
        [XmlEnum("ms")]
        Milliseconds,
        Seconds,
        Percent,
    }
    public enum MONITORROLE
    {
        /// <summary>
        /// Zero is the enum's default value, so a role that is never set reads as UNDEFINED.
        /// </summary>
        UNDEFINED = 0,
        MASTER = 1,
        SLAVE
    }


}
