namespace sydeTix.Constants
{
    /// <summary>
    /// Log tags of the engine's services.
    /// </summary>
    public static class LoggerServices
    {
        /// <summary>
        /// The WCF service host.
        /// </summary>
        public const string Server = "`Server: ";
    }
}
