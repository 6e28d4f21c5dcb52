namespace sydeTix.Updater
{
    /// <summary>
    /// Called when important information about a config update is available.
    /// </summary>
    /// <param name="updateNotificationArg">The notification details.</param>
    public delegate void UpdateNotificationCallback(UpdateNotificationArg updateNotificationArg);
}
