using sydeTix.ClientDefinitions;

namespace sydeTix.ConnectivitySDK
{
    /// <summary>
    /// This delegate abstracts use of an event to allow for asynchronous processing
    /// of device notifications.
    /// </summary>
    /// <param name="eventArg"> Connectivity event arguments </param>
    public delegate void ConnectionDelegate(CConnectivityEventArg eventArg);

    /// <summary>
    /// Delegate for connection-quality notifications; it takes one CConnectionQualityEventArg and
    /// returns nothing.
    /// </summary>
    public delegate void ConnectionQualityDelegate(CConnectionQualityEventArg eventArg);
}
