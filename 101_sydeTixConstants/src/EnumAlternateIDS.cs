/*
 * Values take 0, 1 and 2 from declaration order, so reordering renumbers them.
 */
namespace sydeTix.Constants
{
    public enum EnumAlternateIDS
    {
        SystemUserName,
        DeviceName,
        ClientGeneratedId,
    }
}
