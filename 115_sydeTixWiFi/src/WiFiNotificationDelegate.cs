using sydeTix.EngineDefinitions;

namespace sydeTix.WiFi
{
    /// <summary>
    /// Receives the adapter's Wi-Fi notifications; NotifyCode holds an EnumNetworkEventType value.
    /// </summary>
    public delegate void WiFiNotificationDelegate(WiFiNotifyData notify);
}
