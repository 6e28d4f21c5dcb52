namespace sydeTix.TokenAuthProvider
{
    /// <summary>
    /// Initialization and cleanup hooks; each returns true on success.
    /// </summary>
    public interface IInitComponent
    {
        /// <summary>
        /// Perform intialization
        /// </summary>
        bool DoInitialize();

        /// <summary>
        /// Perform cleanup
        /// </summary>
        bool DoUnInitialize();
   
    }
}
