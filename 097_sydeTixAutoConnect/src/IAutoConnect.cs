namespace sydeTix.AutoConnect
{
    /// <summary>
    /// The auto-connect task as other engine parts see it (AutoConnectTask.Instance); it asks
    /// nothing of them yet: auto-connect is driven by the engine events it registers for.
    /// </summary>
    public interface IAutoConnect
    {
    }
}
