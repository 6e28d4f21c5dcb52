/*
 * Authentication modes numbered implicitly from 0 in declaration order, so Ndis802_11AuthModeOpen
 * is 0 and Ndis802_11AuthModeWPA2PSK is 7.
 */
namespace sydeTix.WiFi
{
    public enum Enum_NDIS_802_11_AUTHENTICATION_MODE
    {
        Ndis802_11AuthModeOpen,
        Ndis802_11AuthModeShared,
        Ndis802_11AuthModeAutoSwitch,
        Ndis802_11AuthModeWPA,
        Ndis802_11AuthModeWPAPSK,
        Ndis802_11AuthModeWPANone,
        Ndis802_11AuthModeWPA2,
        Ndis802_11AuthModeWPA2PSK,
    }
}
