/*
 * Keeps key/value pairs in a dictionary in memory behind a single lock, so that reads and writes
 * from several threads do not interleave. Open and Close do nothing and report success. Writes are
 * refused unless the descriptor grants ReadWrite, while reads are always allowed.
 */
using System;
using System.Collections.Generic;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;

namespace sydeTix.DataStoreHelpers
{
    public class MemoryDataStore : AbstractDataStore, IMap
    {
        readonly Dictionary<string, object> _rawDataStore = new Dictionary<string, object>();

        // Object for synchronizing access to the raw datastore
        readonly object _lockThis = new object();

        public MemoryDataStore(IDatastoreDescriptor datastoreDescriptor)
            : base(datastoreDescriptor)
        { }

        public MemoryDataStore(IDatastoreDescriptor datastoreDescriptor, IAppLog log)
            : base(datastoreDescriptor, log)
        { }

        ~MemoryDataStore()
        {
            ClearStore();
        }

        /// <summary>
        /// Close does nothing here, so Dispose leaves the entries in place. They are cleared only
        /// by ClearStore or by the finalizer.
        /// </summary>
        public override void Dispose()
        {
            Close();
        }

        public void ClearStore()
        {
            lock (_lockThis)
            {
                _rawDataStore.Clear();
            }
        }

        public override bool Open(accessType access)
        {
            return true;
        }

        public override bool Close()
        {
            return true;
        }

        #region Common method implementation

        public bool GetItem(string key, out object value)
        {
            bool ret = false;
            value = null;
            
            lock (_lockThis)
            {
                // String keys compare case-sensitively. A missing key returns false with value set
                // to null.
                ret = _rawDataStore.TryGetValue(key, out value);
            }

            return ret;
        }

        public bool SetItem(string key, object value)
        {
            bool ret = false;
            if (DatastoreInfo.AllowedAccess != accessType.ReadWrite)
            {
                ret = false;
            }
            else
            {
                lock (_lockThis)
                {
                    // An existing key is overwritten. A null key throws, because Dictionary
                    // rejects null keys.
                    _rawDataStore[key] = value;
                    ret = true;
                }
            }
            return ret;
        }
        #endregion

    }
}
