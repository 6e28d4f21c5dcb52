namespace sydeTix.WiFi.NonBroadcast
{
    /// <summary>
    /// Where a non-broadcast network to probe comes from.
    /// </summary>
    public enum NBNetworkSource
    {
        Unknown = 0,
        WindowsProfileStore,
        NetworkDirectory,
        OCRStore,
    }
}
