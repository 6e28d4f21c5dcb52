/*
 * Network modes numbered implicitly from 0, with IBSS first.
 */
namespace sydeTix.WiFi
{
    public enum Enum_NDIS_802_11_NETWORK_INFRASTRUCTURE
    {
        Ndis802_11IBSS,
        Ndis802_11Infrastructure,
        Ndis802_11AutoUnknown,
        Ndis802_11InfrastructureMax,
    }
}
