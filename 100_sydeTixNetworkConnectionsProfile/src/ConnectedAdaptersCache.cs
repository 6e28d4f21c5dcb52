/*
 * Keeps one process-wide map from AdapterId to ConnectedAdapterProperties, reached through the
 * static Instance. Whenever an entry leaves the map, whether it is replaced in Save, removed by
 * Delete or dropped by ClearCache, its Exit event is set first. That releases any thread waiting
 * on the event; a ConnectionQualityMonitor loop that sees Exit, for example, returns. Null keys
 * are ignored by lookups, saves and deletes.
 */
using sydeTix.BasicStructs;
using System.Collections.Generic;

namespace sydeTix.NetworkConnectionsProfiler
{
    public class ConnectedAdaptersCache
    {
        #region Constructors

        private static readonly ConnectedAdaptersCache _instance = new ConnectedAdaptersCache();
        
        #endregion

        #region Properties
       
        private readonly Dictionary<AdapterId, ConnectedAdapterProperties> _cache =
                                        new Dictionary<AdapterId, ConnectedAdapterProperties>();

        #endregion

        #region Constructors

        private ConnectedAdaptersCache() { }

        #endregion

        #region Methods

        public static ConnectedAdaptersCache Instance
        {
            get
            {
                return _instance;
            }
        }

        public int Count()
        {
            return _cache.Count;
        }

        public List<ConnectedAdapterProperties> GetAllAdapters()
        {
            // The list is new on each call, so callers can change it without touching the map, but
            // the property objects in it are the same instances the cache holds.
            List<ConnectedAdapterProperties> CAPList=new List<ConnectedAdapterProperties>();
            foreach (var kvp in _cache)
            {
                CAPList.Add(kvp.Value);
            }
            return CAPList;
        }

        public void ClearCache()
        {
            foreach (var kvp in _cache)
            {
                // Exit is signalled for every entry before the map is emptied, so each waiter is
                // released.
                kvp.Value.Exit.Set();
            }

            _cache.Clear();
        }


        public ConnectedAdapterProperties GetValue(AdapterId key)
        {
            ConnectedAdapterProperties value;

            // A null key and a missing key both give null rather than throwing.
            return (key != null && _cache.TryGetValue(key, out value))
                ? value 
                : null;
        }

        public void Save(AdapterId key, ConnectedAdapterProperties value)
        {
            if (key != null && value != null)
            {
                // A duplicate key replaces the old entry: its Exit is set and it is removed first,
                // because Dictionary.Add throws on an existing key.
                if (_cache.ContainsKey(key))
                {
                    _cache[key].Exit.Set();
                    _cache.Remove(key);
                }

                _cache.Add(key, value);
            }
        }

        public void Delete(AdapterId key)
        {
            if (key != null && _cache.ContainsKey(key))
            {
                _cache[key].Exit.Set();
                _cache.Remove(key);
            }
        }

        #endregion
    }
}
