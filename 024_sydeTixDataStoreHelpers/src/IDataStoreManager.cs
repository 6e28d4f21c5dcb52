using System;

namespace sydeTix.DataStoreHelpers
{
	/// <summary>
	/// Registry of named datastore descriptors; disposing it is expected to release the stores it
	/// holds.
	/// </summary>
	public interface IDataStoreManager : IDisposable
	{
		/// <summary>
		/// Adds specific datastore to the map.
		/// </summary>
		/// <param name="name">Datastore name</param>
		/// <param name="store">Datastore descriptor</param>
		bool AddStore(string name, IDatastoreDescriptor store);

		/// <summary>
		/// Finds and returns specified datastore, else return null.
		/// </summary>
		/// <param name="name">Datastore name</param>
		/// <returns>Datastore</returns>
		IDatastoreDescriptor FindStore(string name);

		/// <summary>
		/// Removes specified datastore from the available map, if not present return false.
		/// </summary>
		/// <param name="name">Datastore name</param>
		bool RemoveStore(string name);

		/// <summary>
		/// Removes all the available datastore from the map.
		/// </summary>
		bool RemoveAllStores();

		/// <summary>
		/// Initializes all the necessary store and adds them into the map.
		/// </summary>
		void CreateAllStores();

		/// <summary>
		/// Creates and registers a store of the given StoreType under the given name.
		/// </summary>
		bool CreateStore(string name, StoreType type);

		/// <summary>
		/// Number of Datastore presents in the application.
		/// </summary>
		int DataStoreCount { get; }
	}
}
