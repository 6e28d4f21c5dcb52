/*
 * Defines the handler shape for connection-status callbacks: one CDialConnectionStatusEventArg in,
 * nothing returned.
 */
namespace sydeTix.DialSDK
{
    public delegate void DialConnectionStatusEventDelegate(sydeTix.ClientDefinitions.CDialConnectionStatusEventArg eventArg);
}
