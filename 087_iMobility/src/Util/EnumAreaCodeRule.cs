/*
 * Declares three int-backed rule values, numbered 0 to 2 in declaration order.
 */
namespace iMobility.Util
{
    public enum EnumAreaCodeRule : int
    {
        Normal,
        DialAreaCode,
        DialOneAreaCode,
    }
}
