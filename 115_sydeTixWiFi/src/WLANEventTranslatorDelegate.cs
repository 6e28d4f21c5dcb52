namespace sydeTix.WiFi
{
    /// <summary>
    /// Receives the events WLANEventTranslator translates: an EnumNetworkEventType value and the
    /// event's data, which may be null.
    /// </summary>
    public delegate void WLANEventTranslatorDelegate(long eventCode, WLANBaseEventData eventData);
}
