/*
 * Builds a single concrete IDataStore from a store name registered with a store manager, choosing
 * the class by the descriptor's storage medium, and caches it. CreateStore looks up an existing
 * registration. InitializeStore first asks the manager to create the registration and then builds
 * the store the same way. Both write the same cached field, which Dispose clears, so the factory
 * holds at most one store at a time.
 */
using System;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.DataStoreHelpers
{
    public class DataStoreFactory : IDataStoreFactory
    {
        protected IDataStore _dataStore;
        protected readonly IAppLog _log;
        private readonly IDataStoreManager _dataStoreManager;

        public DataStoreFactory()
        {
            _dataStoreManager = new DataStoreManager();
            _log = new AppLog("DSH: ", true);  
        }

        public DataStoreFactory(IDataStoreManager dataStoreManager, IAppLog log)
        {
            _dataStoreManager = dataStoreManager;
            _log = log;
        }

        public IDataStore DataStore
        {
            get { return _dataStore; }
        }

        public IDataStore CreateStore(string name)
        {
            if (_dataStoreManager == null || name == null)
            {
                throw new ArgumentNullException();
            }

            // Once a store is cached, it is returned for any name, even a name registered for a
            // different store, until Dispose clears it.
            if (_dataStore != null)
            {
                return _dataStore;
            }

            IDatastoreDescriptor datastore = _dataStoreManager.FindStore(name);

            if (datastore == null)
            {
                Logic.Assert(false, "The specified datastore does not exist - {0}", name);
                throw new NotFoundException();
            }

            storageType storageMedia = datastore.StorageMedia;
            // Each supported medium maps to one store class, and every one of them gets this
            // factory's logger. Any other medium throws NotFoundException, the same as an unknown
            // name.
            switch (storageMedia)
            {
                case storageType.RelationalDB_SQLite:
                    _dataStore = new SQLiteStore(datastore, _log);
                    break;
                case storageType.XML:
                    _dataStore = new XMLStore(datastore, _log);
                    break;
                case storageType.Map_Memory:
                    _dataStore = new MemoryDataStore(datastore, _log);
                    break;
                case storageType.ClientPreferenceStore:
                    _dataStore = new ClientPreferenceStore(datastore, _log);
                    break;
                default:
                    Logic.Assert(false, "The specified datastore does not exist - {0}", name);
                    throw new NotFoundException();
            }
            return _dataStore;
        }

        /// <summary>
        /// Returns null rather than throwing when the name is null or empty, when the manager
        /// reports failure, or when no descriptor follows. An unsupported medium still throws. The
        /// new store replaces any cached one, so later CreateStore calls return it.
        /// </summary>
        public IDataStore InitializeStore(string storeName, StoreType type)
        {
            if (string.IsNullOrEmpty(storeName))
            {
                _log.Error("Store name is null");
                return null;
            }

            // With the default DataStoreManager, only USER_PREF_STORE does any work here; every
            // other type reports success without registering anything.
            if (!_dataStoreManager.CreateStore(storeName, type))
            {
                _log.Error("CreateStore for store {0} failed", storeName);
                return null;
            }

            _log.Error("CreateStore for store {0} was successful", storeName);

            // A store type the manager does not register leaves no descriptor, and no store is
            // built then.
            IDatastoreDescriptor datastoreDescriptor = _dataStoreManager.FindStore(storeName);
            if (datastoreDescriptor == null)
            {
                _log.Error("Store {0} was not found after CreateStore", storeName);
                return null;
            }
            switch (datastoreDescriptor.StorageMedia)
            {
                case storageType.RelationalDB_SQLite:
                    _dataStore = new SQLiteStore(datastoreDescriptor, _log);
                    break;
                case storageType.XML:
                    _dataStore = new XMLStore(datastoreDescriptor, _log);
                    break;
                case storageType.Map_Memory:
                    _dataStore = new MemoryDataStore(datastoreDescriptor, _log);
                    break;
                case storageType.ClientPreferenceStore:
                    _dataStore = new ClientPreferenceStore(datastoreDescriptor, _log);
                    break;
                default:
                    throw new NotFoundException();
            }

            return _dataStore;
        }

        /// <summary>
        /// The cached store is disposed only when it reports that it is open. In either case the
        /// reference is dropped, so the next CreateStore builds a new store.
        /// </summary>
        public void Dispose()
        {
            if (_dataStore != null)
            {
                if (_dataStore.IsOpen)
                {
                    _dataStore.Dispose();
                }
                _dataStore = null;
            }
        }
    }
}
