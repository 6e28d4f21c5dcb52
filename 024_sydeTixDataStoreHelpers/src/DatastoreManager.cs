/*
 * Keeps a process-wide registry of store descriptors keyed by name and sets up the store folders
 * on disk. Every instance shares the same static dictionary and init flag, so an add or removal by
 * one instance is seen by all, and Dispose on any instance empties the registry. Dictionary access
 * is serialized by locking on the dictionary itself. CreateAllStores picks the store directory and
 * passes it, with the active config path and the per-user preferences folder, to InitDataStores,
 * whose result becomes InitSuccessful.
 */
using System;
using System.Collections.Generic;
using System.IO;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.DataStoreHelpers
{
    public class DataStoreManager : IDataStoreManager
    {
        private const string USERPREF_FOLDER = "Preferences";
        private static readonly IAppLog _log = new AppLog("", true);
        private static readonly Dictionary<string, IDatastoreDescriptor> _clientDataStores = new Dictionary<string, IDatastoreDescriptor>();
        private static bool _initSuccessful;

        public int DataStoreCount
        {
            get { return _clientDataStores.Count; }
        }

        public bool InitSuccessful
        {
            get { return _initSuccessful; }
        }

        /// <summary>
        /// Lookup uses the dictionary's default comparer, so it is case-sensitive. An unknown name
        /// gives null and a null name throws.
        /// </summary>
        public IDatastoreDescriptor FindStore(string storeName)
        {
            if (storeName == null)
            {
                throw new ArgumentNullException("storeName");
            }
            IDatastoreDescriptor descriptor;
            lock (_clientDataStores)
            {
                return _clientDataStores.TryGetValue(storeName, out descriptor) ? descriptor : null;
            }
        }

        /// <summary>
        /// A null name or null store throws. An empty name returns false and adds nothing. A name
        /// that is already present triggers Logic.Fail and then AlreadyExistException, so the
        /// method returns true only when the add actually happens.
        /// </summary>
        public bool AddStore(string storeName, IDatastoreDescriptor store)
        {
            if (storeName == null)
            {
                throw new ArgumentNullException("storeName");
            }
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }
            var isAdded = false;

            if (storeName != String.Empty && store != null)
            {
                lock (_clientDataStores)
                {
                    // The assignment inside the condition records whether the key was absent, and
                    // that value is what the method returns after adding.
                    if (isAdded = !_clientDataStores.ContainsKey(storeName))
                    {
                        _clientDataStores.Add(storeName, store);
                        _log.Info("store: {0} with {1} is initialized", storeName, store.PhysicalResource);
                    }
                    else
                    {
                        Logic.Fail("Store: {0} already exists", storeName);
                        throw new AlreadyExistException();
                    }
                }
            }

            return isAdded;
        }

        /// <summary>
        /// Returns false when the name was not registered, and logs only when something was
        /// removed.
        /// </summary>
        public bool RemoveStore(string storeName)
        {
            if (storeName == null)
            {
                throw new ArgumentNullException("storeName");
            }

            bool isRemoved;
            lock (_clientDataStores)
            {
                if (isRemoved = _clientDataStores.Remove(storeName))
                {
                    _log.Info("store: {0} is uninitialized", storeName);
                }
            }

            return isRemoved;
        }

        public void Dispose()
        {
            RemoveAllStores();
        }

        /// <summary>
        /// Clears the shared init flag first. It then removes names from a copied key list, because
        /// removing entries while enumerating Keys would throw. It returns true when at least one
        /// store was present and false when the registry was already empty.
        /// </summary>
        public bool RemoveAllStores()
        {
            var isRemoved = false;
            _initSuccessful = false;

            lock (_clientDataStores)
            {
                var stores = new List<string>(_clientDataStores.Keys);

                foreach (var store in stores)
                {
                    isRemoved = _clientDataStores.Remove(store);
                    isRemoved = true;
                    _log.Info("store: {0} is uninitialized", store);
                }
            }

            return isRemoved;
        }

        public bool CreateStore(string name, StoreType type)
        {
            var isSuccess = true;
            string currentUserAppDataPath;

            // Only USER_PREF_STORE is handled; any other type leaves isSuccess at true and touches
            // nothing.
            switch (type)
            {
                case StoreType.USER_PREF_STORE:
                    _log.Info("Creating store of USER_PREF_STORE type");

                    currentUserAppDataPath = CurrentUserUtils.GetCurrentUserAppDataPath();
                    currentUserAppDataPath = Path.Combine(currentUserAppDataPath, USERPREF_FOLDER);

                    if (!Directory.Exists(currentUserAppDataPath))
                    {
                        Directory.CreateDirectory(currentUserAppDataPath);
                    }
                    _log.Info("Path for EngineUserPref store: {0}", currentUserAppDataPath);

                    // Runs after the preferences folder exists. Its result becomes both the return
                    // value and the shared InitSuccessful flag.
                    isSuccess = _initSuccessful = new InitDataStores().InitializeUserPrefStore(currentUserAppDataPath);

                    _log.Info("Initialized user preferences store with result {0}", isSuccess);

                    break;
            }

            return isSuccess;
        }

        public void CreateAllStores()
        {
            IInitDataStores dataStoreInitiator;
            FromRegistry storePathFromRegistry;
            FromApplicationInstalledPath pathFromApplication;
            FromActiveConfigPath pathFromConfig;
            string currentUserAppDataPath;
            IDataStorePath path;

            // The registry lock is held for the whole setup, so lookups and adds from other
            // threads wait until it ends.
            lock (_clientDataStores)
            {
                dataStoreInitiator = new InitDataStores();
                // Each path source reads its location inside its constructor, so the registry and
                // the assembly location are queried right here.
                storePathFromRegistry = new FromRegistry(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
                pathFromApplication = new FromApplicationInstalledPath("iMobilityService.exe");
                pathFromConfig = new FromActiveConfigPath(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active");
                currentUserAppDataPath = string.Empty;

                // With no logged-in user, the preferences path stays an empty string, no folder is
                // created, and the empty string is passed on to the initializer.
                if (!string.IsNullOrEmpty(CurrentUserUtils.GetCurrentLoggedInUsername()))
                {
                    currentUserAppDataPath = CurrentUserUtils.GetCurrentUserAppDataPath();
                    currentUserAppDataPath = Path.Combine(currentUserAppDataPath, USERPREF_FOLDER);

                    if (!Directory.Exists(currentUserAppDataPath))
                    {
                        Directory.CreateDirectory(currentUserAppDataPath);
                    }
                }

                _log.Info("currentUserAppDataPath is {0}", currentUserAppDataPath);

                // A non-empty registry value wins. Otherwise the directory of this assembly is
                // used and written back to the registry value so that later runs find it there.
                // For example, an empty AppDataPath with the assembly in C:\App uses C:\App and
                // stores it.
                if (storePathFromRegistry != null && !string.IsNullOrEmpty(storePathFromRegistry.GetStorePath()))
                {
                    path = storePathFromRegistry;
                }
                else if (storePathFromRegistry != null && string.IsNullOrEmpty(storePathFromRegistry.GetStorePath()))
                {
                    path = pathFromApplication;
                    storePathFromRegistry.SetStorePath(pathFromApplication.GetStorePath());
                }
                else
                {
                    path = pathFromApplication;
                }
                _initSuccessful = dataStoreInitiator.InitializeAllStores(path.GetStorePath(), 
                    pathFromConfig.GetStorePath(), currentUserAppDataPath);
            }
        }
    }


}
