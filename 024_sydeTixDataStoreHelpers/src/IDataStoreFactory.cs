using System;

namespace sydeTix.DataStoreHelpers
{
    /// <summary>
    /// Provides interfaces to Create DataStore Object
    /// </summary>
    public interface IDataStoreFactory : IDisposable
    {
        /// <summary>
        /// Factory method to create DataStore Instance
        /// </summary>
        /// <param name="name">Datastore Name</param>
        /// <returns>DataStore</returns>
        /// 
        IDataStore CreateStore(string name);

        /// <summary>
        /// Initializes the Datastore Instance
        /// </summary>
        /// <param name="storeName"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        IDataStore InitializeStore(string storeName, StoreType type);

        /// <summary>
        /// The store produced by this factory.
        /// </summary>
        IDataStore DataStore { get; }
    }
}
