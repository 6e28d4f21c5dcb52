namespace sydeTix.DataStoreHelpers
{
    /// <summary>
    /// Provides interface to Import Profile
    /// </summary>
    public interface IProfileDataStore
    {
        #region Properties
        /// <summary>
        /// Name, file name and folder of the profile store.
        /// </summary>
        string DataStoreName { get; }
        string DataStoreFileName { get; }
        string DataStoreLocation { get; }
        #endregion
        /// <summary>
        /// Import DataStore from the provided datastore path.
        /// </summary>
        /// <param name="storePath"></param>
        /// <returns></returns>
        bool InitializeFrom(string storePath);
    }
}
