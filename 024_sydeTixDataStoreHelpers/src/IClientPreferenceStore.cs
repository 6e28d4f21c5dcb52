/*
 * Declares a store of client preference lists keyed by CookieInfo. It pairs whole-entry add,
 * update, read and delete with per-preference sub-entry operations that are addressed by
 * preference name.
 */
using System.Collections.Generic;
using sydeTix.Logger;
using sydeTix.EngineDefinitions;


namespace sydeTix.DataStoreHelpers
{
    public interface IClientPreferenceStore
    {
        bool AddNewClientEntry(CookieInfo cookie, List<ClientPreference> clientPreferenceMap);
        bool AddNewUserPrefSubEntry(CookieInfo cookie, ClientPreference clientPreference);
        bool DeleteClientEntry(CookieInfo cookie);
        bool DeleteUserPrefSubEntry(CookieInfo cookie, string preferenceName);
        bool UpdateClientEntry(CookieInfo cookie, List<ClientPreference> clientPreferenceList);
        bool UpdateNewUserPrefSubEntry(CookieInfo cookie, string preferenceName, object preferenceValue);
        /// <summary>
        /// The list is passed by ref, so an implementation can replace the caller's list; the bool
        /// reports success.
        /// </summary>
        bool ReadClientEntry(CookieInfo cookie, ref List<ClientPreference> clientPreferenceList);
        /// <summary>
        /// When omitted, defaultValue is default(T), for example 0 for int or null for a reference
        /// type.
        /// </summary>
        T ReadUserPrefSubEntry<T>(CookieInfo cookie, string preferenceName, T defaultValue = default(T));
        /// <summary>
        /// Takes no CookieInfo and returns one named preference as an int-keyed dictionary.
        /// </summary>
        Dictionary<int, T> ReadUserPrefSubEntries<T>(string preferenceName, T defaultValue = default(T));
        bool ContainsClientEntry(CookieInfo cookie);
    }
}
