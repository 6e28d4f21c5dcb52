/*
 * Two-value switch with implicit numbers: NoProxy is 0, UseProxy 1.
 */
using System;

namespace sydeTix.Constants
{
    [Serializable()]
    public enum EnumProxyState
    {
        NoProxy,
        UseProxy
    };
}
