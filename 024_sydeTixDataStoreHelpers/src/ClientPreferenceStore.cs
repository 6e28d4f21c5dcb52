using System;
using System.Collections.Generic;
using System.Threading;
using sydeTix.EngineDefinitions;

namespace sydeTix.DataStoreHelpers
{
    /// <summary>
    /// All instances share one static map and lock, so every store sees the same client data
    /// regardless of its descriptor.
    /// </summary>
    public  class ClientPreferenceStore : AbstractDataStore,IClientPreferenceStore
    {

        #region  --Private Members --
        /// <summary>
        /// Keys are compared with CookieInfo.EqualityComparer, not by reference.
        /// </summary>
        private static Dictionary<CookieInfo, List<ClientPreference>> _cookie_UserPreferenceMap =
            new Dictionary<CookieInfo, List<ClientPreference>>(new CookieInfo.EqualityComparer());
        private static readonly ReaderWriterLockSlim _readWriteLock = new ReaderWriterLockSlim();

        #endregion

        #region Constructor
        public ClientPreferenceStore(IDatastoreDescriptor datastoreDescriptor)
            : base(datastoreDescriptor)
        {
        }

        public ClientPreferenceStore(IDatastoreDescriptor datastoreDescriptor, sydeTix.Logger.IAppLog log)
            : base(datastoreDescriptor, log)
        {

        }
        #endregion

        #region IClientPreferenceStore Implementation
        /// <summary>
        /// To add a new Client in the Store
        /// </summary>
        /// <param name="cookie">Client info</param>
        /// <param name="clientPreferenceList"> List of new user preferences </param>
        /// <returns>Returns true if client is added in store</returns>
        public bool AddNewClientEntry(CookieInfo cookie, List<ClientPreference> clientPreferenceList)
        {
            bool successful = false;
            if (cookie != null && clientPreferenceList != null)
            {
                try
                {
                    _readWriteLock.EnterWriteLock();
                    if (!_cookie_UserPreferenceMap.ContainsKey(cookie))
                    {
                        // The caller's list is stored by reference; later changes the caller makes
                        // to that list show up in the store.
                        _cookie_UserPreferenceMap.Add(cookie, clientPreferenceList);
                        _log.Info("Entry added for new client");
                        successful = true;
                    }
                    else
                    {
                        _log.Info("Client already registered");
                        // A duplicate cookie still returns true, and the existing preferences are
                        // kept instead of being replaced.
                        successful = true;
                    }
                }
                catch (Exception ex)
                { _log.Error(ex); }
                finally
                {
                    _readWriteLock.ExitWriteLock();
                }
            }

            return successful;
        }

        /// <summary>
        /// To add a single value in the user preferences 
        /// </summary>
        /// <param name="cookie">Client info</param>
        /// <param name="clientPreference">ClientPreference Value with key and decription</param>
        /// <returns>True if user preference is added to existing list </returns>
        public bool AddNewUserPrefSubEntry(CookieInfo cookie, ClientPreference clientPreference)
        {
            bool successful = false;
            if (cookie != null && clientPreference != null)
            {
                List<ClientPreference> _userPrefList;
                try
                {
                    // An upgradeable read lock lets the lookup run alongside readers; only one
                    // upgradeable holder is allowed at a time, which makes the upgrade to a write
                    // lock below safe.
                    _readWriteLock.EnterUpgradeableReadLock();
                    if (_cookie_UserPreferenceMap.TryGetValue(cookie, out _userPrefList))
                    {
                        try
                        {
                            _readWriteLock.EnterWriteLock();
                            // An empty preference name is rejected after the write lock is taken;
                            // duplicate names are not checked, so the same name can be added
                            // twice.
                            if (!String.IsNullOrEmpty(clientPreference.PreferenceName)
                                && _cookie_UserPreferenceMap.TryGetValue(cookie, out _userPrefList))
                            {
                                _userPrefList.Add(clientPreference);
                                successful = true;
                                _log.Info("Entry added for new client");
                            }
                        }
                        finally
                        {
                            _readWriteLock.ExitWriteLock();
                        }
                    }
                    else
                    {
                        _log.Info("Entry not found for given cookie");
                    }
                }
                finally
                {
                    _readWriteLock.ExitUpgradeableReadLock();
                }
            }
            return successful;
        }

        /// <summary>
        /// To delete the entry of the given cookie from the store.
        /// </summary>
        /// <param name="cookie">Cookie which identifies the client entry </param>
        /// <returns> True if the given Client Entry is deleted</returns>
        public bool DeleteClientEntry(CookieInfo cookie)
        {
            var successfull = false;
            try
            {
                _readWriteLock.EnterUpgradeableReadLock();
                // A null cookie is not checked here and makes the dictionary throw; the finally
                // block still releases the lock.
                if (_cookie_UserPreferenceMap.ContainsKey(cookie))
                {
                    try
                    {
                        _readWriteLock.EnterWriteLock();
                        successfull = _cookie_UserPreferenceMap.Remove(cookie);
                        _log.Info("Entry pointed by cookie deleted");
                    }
                    finally
                    {
                        _readWriteLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                _readWriteLock.ExitUpgradeableReadLock();
            }
            return successfull;
        }

        /// <summary>
        /// To delete a specific user Preference from Client Preference collection 
        /// </summary>
        /// <param name="cookie">Cookie which identifies a client</param>
        /// <param name="preferenceName">Name of the value to be deleted</param>
        /// <returns>True if the value has been deleted</returns>
        public bool DeleteUserPrefSubEntry(CookieInfo cookie, string preferenceName)
        {
            var successfull = false;

            if (cookie != null && preferenceName != null)
            {
                List<ClientPreference> userPrefList = null;
                try
                {
                    _readWriteLock.EnterUpgradeableReadLock();
                    if (_cookie_UserPreferenceMap.TryGetValue(cookie, out userPrefList))
                    {
                        try
                        {
                            _readWriteLock.EnterWriteLock();
                            // The match is ordinal and ignores case, so every entry whose name
                            // differs only in case is removed too.
                            int updateCount = userPrefList.RemoveAll(o=> preferenceName.Equals(o.PreferenceName, StringComparison.OrdinalIgnoreCase));
                            if (updateCount > 0)
                            {
                                successfull = true;
                                _log.Info("Sub Entry pointed by cookie deleted client");
                            }
                        }
                        finally
                        {
                            _readWriteLock.ExitWriteLock();
                        }
                    }
                }
                finally
                {
                    _readWriteLock.ExitUpgradeableReadLock();
                }
            }
            return successfull;
        }

        /// <summary>
        /// To update the existing entry of the given client.
        /// </summary>
        /// <param name="cookie">Client info</param>
        /// <param name="clientPreferenceList">List of User preferences</param>
        /// <returns>True if the user preference updated, otherwise adds entry for new client</returns>
        public bool UpdateClientEntry(CookieInfo cookie, List<ClientPreference> clientPreferenceList)
        {
            var successfull = false;
            try
            {
                _readWriteLock.EnterWriteLock();
                var isContain = _cookie_UserPreferenceMap.ContainsKey(cookie);
                // Adds the entry when the cookie is new, otherwise replaces the whole list; a null
                // list is stored as it is.
                _cookie_UserPreferenceMap[cookie] = clientPreferenceList;
                successfull = true;
                _log.Info(isContain ? "Entry pointed by cookie updated" : "Entry added for new client");
            }
            catch (Exception ex)
            { _log.Error(ex); }
            finally
            {
                _readWriteLock.ExitWriteLock();
            }
            return successfull;
        }

        /// <summary>
        /// To update a specific user Preference in Client Preference collection 
        /// </summary>
        /// <param name="cookie">Cookie which identifies a client</param>
        /// <param name="preferenceName">Name of the value to be updated</param>
        /// <returns>True if the value has been updated</returns>

        public bool UpdateNewUserPrefSubEntry(CookieInfo cookie, string preferenceName, object preferenceValue)
        {
            var successful = false;
            if (cookie != null && !String.IsNullOrEmpty(preferenceName))
            {
                List<ClientPreference> userPrefList = null;
                try
                {
                    _readWriteLock.EnterUpgradeableReadLock();
                    if (_cookie_UserPreferenceMap.TryGetValue(cookie, out userPrefList))
                    {
                        try
                        {
                            _readWriteLock.EnterWriteLock();
                            // Only the first entry that matches while ignoring case is updated.
                            var userPreference = userPrefList.Find(o=> preferenceName.Equals(o.PreferenceName, StringComparison.OrdinalIgnoreCase));
                            if (userPreference != null)
                            {
                                userPreference.PreferenceValue = preferenceValue;
                                successful = true;
                                _log.Info("Sub Entry pointed by cookie updated ");
                            }
                        }
                        finally
                        {
                            _readWriteLock.ExitWriteLock();
                        }
                    }
                    else
                    {
                        _log.Info("Entry not found for given cookie");
                    }
                }
                finally
                {
                    _readWriteLock.ExitUpgradeableReadLock();
                }
            }
            return successful;
        }

        /// <summary>
        /// To read the entry for the given client
        /// </summary>
        /// <param name="cookie">Client info</param> 
        /// <param name="clientPreferenceList">List of user Preferences</param>
        /// <returns>True if the entry is found</returns>
        public bool ReadClientEntry(CookieInfo cookie, ref List<ClientPreference> clientPreferenceList)
        {
            var successful = false;
            // Results are appended, not assigned, so a list passed in keeps its existing items.
            clientPreferenceList = clientPreferenceList ?? new List<ClientPreference>();

            try
            {
                _readWriteLock.EnterReadLock();
                if (_cookie_UserPreferenceMap.ContainsKey(cookie))
                {
                    // Copies the list's items, but the preference objects themselves are shared
                    // with the store.
                    clientPreferenceList.AddRange(_cookie_UserPreferenceMap[cookie]);
                    successful = true;
                    _log.Info("Entry pointed by cookie found and read");
                }
            }
            finally
            {
                _readWriteLock.ExitReadLock();
            }
            return successful;
        }

        /// <summary>
        /// To get the matching user preference from collection. 
        /// </summary>
        /// <typeparam name="T">Type of Value to be returned </typeparam>
        /// <param name="cookie">Client info</param>
        /// <param name="key">Name of the user preference for matching</param>
        /// <param name="defaultValue">Default value to be used in case of pref is not found in collection. This defaultValue must be proper to return a value for user preference of type T. 
        /// Default coding of Generic types is not valid to use here since we have to pass the proper value for matching user preference with expected value.
        /// For example, if in collection there is user preference name that is "IsMobileDevice" has Value "True", but method is returning "bool" type, we have to pass value of true to get proper result.
        /// In normal case, when it would not found in collection, the default value of T is false, So method would lead to wrong result in this case.
        /// </param>
        /// <returns></returns>
        public T ReadUserPrefSubEntry<T>(CookieInfo cookie, string key, T defaultValue = default(T))
        {
            T returnValue;
            if (cookie != null && !String.IsNullOrEmpty(key))
            {
                List<ClientPreference> userPrefList;
                try
                {
                    _readWriteLock.EnterReadLock();
                    if (_cookie_UserPreferenceMap.TryGetValue(cookie, out userPrefList))
                    {
                        returnValue = ReadSubEntryValue(userPrefList, key, defaultValue);
                        _log.Info("Sub Entry pointed by cookie found and read");
                    }
                    else
                    {
                        returnValue = defaultValue;
                    }
                }
                finally
                {
                    _readWriteLock.ExitReadLock();
                }
            }
            else
            {
                returnValue = defaultValue;
            }
            return returnValue;
        }

        /// <summary>
        /// To get the value of user preference for all the cookies
        /// </summary>
        /// <typeparam name="T">Type of Value to be returned </typeparam>
        /// <param name="preferenceName">Name of the user preference for matching</param>
        /// <param name="defaultValue">Default value to be used in case of pref is not found in collection. This defaultValue must be proper to return a value for user preference of type T. 
        /// Default coding of Generic types is not valid to use here since we have to pass the proper value for matching user preference with expected value.
        /// For example, if in collection there is user preference name that is "IsMobileDevice" has Value "True", but method is returning "bool" type, we have to pass value of true to get proper result.
        /// In normal case, when it would not found in collection, the default value of T is false, So method would lead to wrong result in this case.
        /// </param>
        /// <returns>Dictionary which has ProcessId as key and value of user preference as T.</returns>
        public Dictionary<int, T> ReadUserPrefSubEntries<T>(string preferenceName, T defaultValue = default(T))
        {
            Dictionary<int, T> returnValues = new Dictionary<int, T>();
            try
            {
                _readWriteLock.EnterReadLock();

                foreach (var clientEntry in _cookie_UserPreferenceMap)
                {
                    // Add throws if two cookies share the same ClientProcessID; the read lock is
                    // still released.
                    returnValues.Add(clientEntry.Key.ClientProcessID, ReadSubEntryValue(clientEntry.Value, preferenceName, defaultValue));
                }
            }
            finally
            {
                _readWriteLock.ExitReadLock();
            }
            return returnValues;
        }


        /// <summary>
        /// A value that exists but is not of type T falls back to the default; for example "True"
        /// stored as a string, read as bool, returns defaultValue.
        /// </summary>
        private T ReadSubEntryValue<T>(List<ClientPreference> clientPrefList, string preferenceName, T defaultValue)
        {
            T returnValue;
            var clientPreference = clientPrefList == null ? null :
                clientPrefList.Find(o=> preferenceName.Equals(o.PreferenceName, StringComparison.OrdinalIgnoreCase));
            if (clientPreference != null && clientPreference.PreferenceValue is T)
            {
                returnValue = (T)clientPreference.PreferenceValue;
            }
            else
            {
                returnValue = defaultValue;
            }

            return returnValue;
        }

        /// <summary>
        /// ToCheck whether the store contains an entry for a given cookie
        /// </summary>
        /// <param name="cookie">Client info</param>
        /// <returns>True if store contains an entry for the given cookie</returns>
        public bool ContainsClientEntry(CookieInfo cookie)
        {
            var successful = false;
            if (cookie != null)
            {
                try
                {
                    _readWriteLock.EnterReadLock();
                    successful = _cookie_UserPreferenceMap.ContainsKey(cookie);
                }
                catch (Exception ex)
                { _log.Error(ex); }
                finally
                {
                    _readWriteLock.ExitReadLock();
                }
            }
            return successful;
        }
        #endregion

        #region AbstractDataStore Virtual Members -- No implementation required.
        /// <summary>
        /// Purely in-memory store: open and close never fail, and Close does not reset IsOpen.
        /// </summary>
        public override bool Open(accessType requestedAccess)
        {
            IsOpen = true;
            return true;
        }

        public override bool Close()
        {
            return true;
        }

        public override void Dispose()
        {
        }
        #endregion
    }
}
