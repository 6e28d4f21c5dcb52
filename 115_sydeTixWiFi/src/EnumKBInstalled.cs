/*
 * Three-state flag whose default, Undefined, has the value 0.
 */
namespace sydeTix.WiFi
{
    public enum EnumKBInstalled
    {
        Undefined = 0,
        Yes = 1,
        No = 2
    }
}
