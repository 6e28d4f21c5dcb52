/*
 * Opens and closes the "MobilityDB" data store. OpenDB builds a fresh DataStoreFactory and keeps
 * it in a field, then opens the store read-write and returns it as an IRelationalDB. CloseDB
 * closes that factory's store and clears the field, so each OpenDB pairs with one CloseDB on the
 * same instance.
 */
using System;
using System.Data.SQLite;
using sydeTix.DataStoreHelpers;
using sydeTix.Logger;
namespace sydeTix.MobilityServiceDataAccess
{
    public class DBUtil
    {

        private DataStoreFactory _dataFactory;
        private IAppLog log_;

        public DBUtil()
        {
            log_ = new AppLog(String.Empty, true);
        }
        public DBUtil(IAppLog log)
        {
            log_ = log;
        }
        public IRelationalDB OpenDB()
        {
            log_.TraceEnter();
            IRelationalDB retRelDB = null;
            _dataFactory = new DataStoreFactory();
            IDataStore dataStore = _dataFactory.CreateStore("MobilityDB");
            if (dataStore != null)
            {
                dataStore.Open(accessType.ReadWrite);
                // The result is null when the store is not relational, and also when CreateStore
                // returned no store.
                retRelDB = dataStore as IRelationalDB;
            }
            log_.TraceExit();
            return retRelDB;

        }

        public bool CloseDB()
        {
            log_.TraceEnter();
            bool retVal = false;
            // Returns false and closes nothing when no OpenDB is outstanding, for example on a
            // second CloseDB in a row.
            if (_dataFactory != null)
            {
                _dataFactory.DataStore.Close();
                _dataFactory = null;
                retVal = true;
            }
            log_.TraceExit();
            return retVal; 

        }

    }
}
