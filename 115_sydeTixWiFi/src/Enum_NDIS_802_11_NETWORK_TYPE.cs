/*
 * Network types numbered implicitly 0, 1 and 2 in declaration order.
 */
namespace sydeTix.WiFi
{
    public enum Enum_NDIS_802_11_NETWORK_TYPE
    {
        Ndis802_11FH,
        Ndis802_11DS,
        Ndis802_11NetworkTypeMax,
    }
}
