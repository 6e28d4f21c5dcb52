/*
 * Declares two delegate types, one taking a CBaseEventArgs and one returning a bool.
 */
using sydeTix.ClientDefinitions;

namespace sydeTix.EventSDK {
    public delegate void EventsManagerDelegate(CBaseEventArgs arg);

    public delegate bool KeepAliveDelegate();
}
