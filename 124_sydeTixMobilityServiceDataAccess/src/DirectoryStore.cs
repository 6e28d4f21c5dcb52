/*
 * Looks up networks in the NEPWIFI table of the "MobilityDB" store, either by SSID and security
 * value or by NEP_ID. The parameterless constructor opens the store itself, while the other
 * constructor takes an IRelationalDB that is already open. Both lookups run through GetView with
 * positional parameters, read only the first returned row and then close the reader.
 */
using System;
using System.Linq;
using sydeTix.DataStoreHelpers;
using sydeTix.Constants;
using sydeTix.Logger;
using System.Data.SQLite;
using System.IO;

namespace sydeTix.MobilityServiceDataAccess
{
    public class DirectoryStore
    {
        private const string selectClause = "select * from ";
        private const string whereClause = " where ";

        private DataStoreFactory _dataFactory;
        private IRelationalDB _sqlLiteDb;
        private IAppLog log_;

        public DirectoryStore()
        {
            log_ = new AppLog(String.Empty, true);
            //use datastorefactory and opendata
            _dataFactory = new DataStoreFactory();
            IDataStore dataStore = _dataFactory.CreateStore("MobilityDB");
            if (dataStore != null)
            {
                dataStore.Open(accessType.ReadWrite);
                // _sqlLiteDb stays null when the opened store is not an IRelationalDB.
                _sqlLiteDb = dataStore as IRelationalDB;
            }
        }

        /// <summary>
        /// The dataFactory argument is not kept, so _dataFactory stays null and Dispose closes
        /// nothing for this instance. Closing sqlLiteDb is left to whoever opened it.
        /// </summary>
        public DirectoryStore(IAppLog log, IRelationalDB sqlLiteDb, IDataStoreFactory dataFactory)
        {
            log_ = log;
            _sqlLiteDb = sqlLiteDb;
        }

        /// <summary>
        /// Returns true when any row matches, even if NEP_ID does not parse as an int, in which
        /// case NetworkID is 0. NetworkID is also 0 when nothing matches, so only the return value
        /// tells the two cases apart.
        /// </summary>
        public bool SearchDirectory(string ssid, long securityBit, out int NetworkID)
        {
            bool retVal = false;

            object readerObj = null;
            int networkId = 0;
            log_.Info ("Searching in Network Directory for SSID = {0} and Security = {1}",ssid,securityBit);
            
            string query = "select * from NEPWIFI where SSID ='?' and SECURITY = ?";

            object[] param = new object[2] { ssid, securityBit };
            _sqlLiteDb.GetView(query, out readerObj, param);
            SQLiteDataReader reader = (SQLiteDataReader)readerObj;
            if (reader.Read())
            {
                retVal = true;
                string tmpNetworkIDStr = reader.GetValue(reader.GetOrdinal("NEP_ID")).ToString();
                // TryParse leaves networkId at 0 when the text is not an integer.
                Int32.TryParse(tmpNetworkIDStr, out networkId);
                log_.Info("Network ID for SSID = {0} is {1}", ssid, networkId);
                
            }
            reader.Close();
            NetworkID = networkId;
            return retVal;
        }

        /// <summary>
        /// Always reports no match: NetworkID is 0 and the result is false, whatever the arguments.
        /// </summary>
        public bool ApplyWildCardsOnNetwork(string ssid, long securityBit, out int NetworkID)
        {

            NetworkID = 0;
            return false;
        }

        /// <summary>
        /// Returns DIRECTORY_PRIORITY for the given NEP_ID, or 0.0 when there is no row. In this
        /// code, type is always UNKNOWN.
        /// </summary>
        public double GetScoreForNetwork(int NetworkID, out EnumProviderType type)
        {
            object readerObj = null;
            string query = "select * from NEPWIFI where NEP_ID =?";
            
            object[] param = new object[1] { NetworkID };
            _sqlLiteDb.GetView(query, out readerObj, param);
            SQLiteDataReader reader = (SQLiteDataReader)readerObj;
 
            double priory=DirectoryPriority(reader, out type);
            reader.Close();
            return priory;
        
        }

        /// <summary>
        /// Reads the first row only. A missing row and a DIRECTORY_PRIORITY that double.TryParse
        /// rejects both give 0: "0.75" yields 0.75, while "high" yields 0.
        /// </summary>
        private double DirectoryPriority(SQLiteDataReader NetworkPolicyTableReader, out EnumProviderType type)
        {
            double filteredPriority = 0.00;
            type = EnumProviderType.UNKNOWN;

            if (NetworkPolicyTableReader.Read())
            {
                double.TryParse(NetworkPolicyTableReader.GetValue(NetworkPolicyTableReader.GetOrdinal("DIRECTORY_PRIORITY")).ToString(), out filteredPriority);
            }
            log_.Info("Network directory Priority configured in DB = {0}", filteredPriority);
            return filteredPriority;
        }

        /// <summary>
        /// Closes the store only when the parameterless constructor created the factory.
        /// </summary>
        public void Dispose()
        {
            if (_dataFactory != null)
            {
                _dataFactory.DataStore.Close();
            }
        }

    }

}
