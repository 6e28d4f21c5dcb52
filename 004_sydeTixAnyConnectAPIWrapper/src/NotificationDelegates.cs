/*
 * Declares the callback signatures through which callers receive VPN state changes, exit events
 * and notice messages.
 */
using VpnApiLib;

namespace sydeTix.AnyConnectAPIWrapper
{
    public delegate void StateNotificationDelegate(VPNState eState, string stateString);

    public delegate void ExitNotificationDelegate();

    public delegate void NoticeNotificationDelegate(string noticeString, MessageType eMessageType, bool IsAuthFailure); // Forwards notices from Cisco API

}
