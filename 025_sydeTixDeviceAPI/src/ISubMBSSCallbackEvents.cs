namespace sydeTix.DeviceAPI
{
    /// <summary>
    /// The subscription of mobile broadband callback notifications to their processor; getting the
    /// instance subscribes it.
    /// </summary>
    public interface ISubMBSSCallbackEvents
    {
    }
}
