/*
 * Reads Wi-Fi network records from the mobility data store opened by the constructors and turns
 * them into network objects, and also reads per-machine settings from the registry. Each query
 * method builds SQL text, runs it through _sqlLiteDb.GetView and walks the returned DbDataReader
 * with GetRows, closing the reader afterwards. Provisioned-network lookup first adds entries from
 * the wildcard table whose SSID pattern matches a requested name, then adds the exact-SSID rows
 * joined with directory data. AddValuetoNEPDictionary builds both kinds, applying the registry
 * iSEEL bypass and ConfigManager account overrides. String values placed into SQL are quoted with
 * embedded single quotes doubled.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Data.SQLite;
using System.IO;
using Microsoft.Win32;
using sydeTix.EngineDefinitions;
using sydeTix.DataStoreHelpers;
using sydeTix.Logger;
using sydeTix.ConfigMgr;
using sydeTix.galroLor;
using sydeTix.Constants;
using sydeTix.NetworkStructs;
using System.Data.Common;
using sydeTix.Shared.MultiUserAccount;
using System.Text.RegularExpressions;

namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// This class will store and manage Networks. 
    /// </summary>
    public class NetworkStore : IDisposable
    {
        private const string SELECT_CLAUSE = "select * from ";
        private const string deleteClause = "delete from ";
        private const string insertCommand = "INSERT INTO ";
        private const string whereClause = " where ";
        private const string FILTER_CLAUSE = "with filter: ";
        private const string commaSeparator = ",";
        private const string quotes = "\'"; //single quotes
        private const string quotesCommaSeparator = "\',";
        private const string semiColon = ";";
        private const string yes = "Y";

        // variables for using interfaces to databases
        private sydeTix.DataStoreHelpers.DataStoreFactory _dataFactory;
        /// <summary>
        /// Set by CreateStore from the opened "MobilityDB" store. Every query in this class goes
        /// through its GetView, so a failed CreateStore leaves it unset.
        /// </summary>
        private IRelationalDB _sqlLiteDb;
        readonly IAppLog _log;
        #region init

        /// <summary>
        /// Initializes a new instance of the NetworkStore class.
        /// </summary>
        public NetworkStore()
        {
            // The default constructor builds its own log with a "NetStore: " prefix. The other
            // constructor uses the caller's log, which must be non-null because CreateStore logs
            // through it on failure.
            _log = new AppLog("NetStore: ", true);
            // The constructors ignore CreateStore's result, so creating the store only logs on
            // failure and never throws.
            CreateStore();
        }
        public NetworkStore(IAppLog log)
        {
            _log = log;
            CreateStore();
        }

        /// <summary>
        /// Creates and opens the Networks data store.
        /// </summary>
        /// <returns>True if created and opened.</returns>
        private bool CreateStore()
        {
            // Returns false when the factory yields no store or when creating or opening it
            // throws; the exception is only logged at Info level.
            bool success = false;

            try
            {
                _dataFactory = new sydeTix.DataStoreHelpers.DataStoreFactory();
                // The factory keeps the created store in its DataStore property, and Dispose
                // closes it through that property rather than through _sqlLiteDb.
                IDataStore ds = _dataFactory.CreateStore("MobilityDB");

                if (ds != null)
                {
                    ds.Open(sydeTix.DataStoreHelpers.accessType.ReadWrite);
                    // The "as" cast leaves _sqlLiteDb null if the store does not implement
                    // IRelationalDB, although success is still reported as true.
                    _sqlLiteDb = ds as IRelationalDB;
                    success = true;
                }
            }
            catch (Exception ex)
            {
                _log.Info("Exception: Failed to create NetworkStore -> {0}", ex);
            }
            return success;
        }

        #endregion init

        /// <summary>
        /// Disposes this instance; closing the data store.
        /// </summary>
        public void Dispose()
        {
            // close the Networks store
            if (_dataFactory != null && _dataFactory.DataStore != null)
            {
                // Closes only when both the factory and its store exist, so disposing after a
                // failed CreateStore does nothing.
                _dataFactory.DataStore.Close();
            }
        }

        /// <summary>
        /// Fetch the non-broadcast networks from the directory
        /// </summary>
        /// <returns>List of non-broadcast networks</returns>
        public NetworkList FetchNonBroadcastNetworks()
            {
            // An empty list is returned when the view yields no reader.
            NetworkList oNonBroadcastList = new NetworkList();

            // Selects only rows whose BROADCAST column is 0, meaning networks that must be
            // configured by name rather than discovered.
            string strDictionarySelect = "select * from NEPWIFI where BROADCAST = 0";
            object oViewObj = new object();

            _sqlLiteDb.GetView(strDictionarySelect, out oViewObj);

            DbDataReader dr = oViewObj as DbDataReader;

            if (dr != null)
            {
                foreach (DbDataRecordHelper row in dr.GetRows())
                {
                    sydeTix.NetworkStructs.WiFiNetwork theNetwork = new sydeTix.NetworkStructs.WiFiNetwork();
                // Every returned non-broadcast network is marked as allowed to connect.
                theNetwork.AllowConnect = true;
                    theNetwork.SecurityType = row.GetInt64("SECURITY");
                    theNetwork.NetworkName = row.GetString("SSID");

                    string keyValue = row.GetString("KEYVALUE");

                    // A null or empty KEYVALUE becomes an empty preshared key. Any other value is
                    // passed to KeyCrypto.Decrypt before being stored.
                    if (string.IsNullOrEmpty(keyValue))
                    {
                        theNetwork.PresharedKey = string.Empty;
                    }
                    else
                    {
                        theNetwork.PresharedKey = KeyCrypto.Decrypt(keyValue, false);
                    }

                    oNonBroadcastList.Add(theNetwork);
                }

                dr.Close();

            }
            // There is no try block here, so an exception from GetView or a row getter propagates
            // to the caller and the reader stays open.
            _log.TraceExit();
            return oNonBroadcastList;
        }

        public bool GetProvisionedNetworks( List<string> ssidList, out NepDictionary nepDict)
        { 
            // Returns false with nepDict null when ssidList is null or empty, because GetINClause
            // then yields an empty string. Otherwise it returns true even if the query found
            // nothing or failed inside the private overload.
            bool success = false;
            nepDict = null;
            string ssidNames = null;
            // If list is empty skip retreiving anything
            if (ssidList != null)
            {  
                ssidNames = this.GetINClause(ssidList); 
            }
            if (!string.IsNullOrEmpty(ssidNames))
            {
                StringBuilder sbQuery = new StringBuilder();
                sbQuery.Append("  SELECT nep.nep_id, nep.directory_id, nep.ssid, nep.media_type, nep.security,");
                sbQuery.Append("         nep.directory_priority, nep.directory_account, nep.keyindex, nep.keyvalue, ");
                sbQuery.Append("         nep.iseelenabled, nep.auth_method_code, nep.prefix, nep.suffix, nep.broadcast, nep.LocalContentURL , nep.INPR, dir.icon");
                sbQuery.Append("    FROM nepwifi nep, directory_data dir ");
                sbQuery.Append("   WHERE nep.directory_id = dir.directory_id "); 
                // ssidNames is a comma-separated list of quoted names with quotes escaped, for
                // example 'Cafe','Bob''s'.
                sbQuery.Append("   AND nep.ssid in (").Append(ssidNames).Append(")");  
                // Rows come back grouped by SSID, and within each SSID the highest
                // directory_priority comes first, so that order is the order they are added to the
                // dictionary.
                sbQuery.Append("ORDER BY nep.ssid, nep.directory_priority DESC");
                nepDict = GetProvisionedNetworks(sbQuery.ToString(), ssidList);

                success = true;
            }
                return success;
            }

        private NepDictionary GetProvisionedNetworks(string sqlQuery, List<string> ssidList)
            {
                // Wildcard matches are added before the exact-SSID rows. If anything throws, the
                // dictionary built so far is returned and the error is only logged.
                NepDictionary nepDict = new NepDictionary();
            object view = new object();
            DbDataReader dataReader = null;
            try
            {
                // Create nepList
                    bool bypassISEEL = ByPassiSEEL();
                // The bypass flag is read from the registry once and applied to both the wildcard
                // entries and the directory entries.
                nepDict = CheckWIldCardDB(nepDict, ssidList, bypassISEEL);
               
                _sqlLiteDb.GetView(sqlQuery, out view);
                dataReader = view as DbDataReader;
                if (dataReader != null)
                {
                    // The last two arguments are null, so UpdateNEPDictionary takes its branch
                    // that adds every row of this reader.
                    nepDict = UpdateNEPDictionary(dataReader, bypassISEEL, nepDict, null, null);
                }
            }
            catch (Exception ex)
            {
                _log.Info("Exception while getting networks from the directory - {0}", ex);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
                return nepDict;
            }

        /// <summary>
        /// For each wildcard row, the SSID column is treated as a regular expression anchored at
        /// the start. For example, a pattern "Cafe.*" becomes "^Cafe.*" and matches a requested
        /// "Cafe-Main". Each requested name that matches adds one entry under that requested name,
        /// so one wildcard row can add several entries.
        /// </summary>
        private NepDictionary CheckWIldCardDB(NepDictionary nepDict, List<string> ssidList, bool bypassISEEL)
        {
            object view = new object();
            string sqlQuery = "SELECT * FROM nepwifi_wildcard";
            _sqlLiteDb.GetView(sqlQuery, out view);
            DbDataReader dataReader = view as DbDataReader;
            if (dataReader != null)
            {
                string ssidNamePattern = string.Empty;
                foreach (DbDataRecordHelper dbHelper in dataReader.GetRows())
                {
                    ssidNamePattern = dbHelper.GetString("SSID");
                    // An empty SSID is left empty, and an empty regex matches every requested
                    // name.
                    if (!string.IsNullOrEmpty(ssidNamePattern))
                        ssidNamePattern = "^" + ssidNamePattern;
                    if (ssidList != null)
                    {
                        foreach (string ssidName in ssidList)
                        {
                            // Regex.IsMatch throws on an invalid pattern. That exception reaches
                            // the try block in the private GetProvisionedNetworks, which stops the
                            // lookup and returns what was added so far.
                            bool match = Regex.IsMatch(ssidName, ssidNamePattern);
                            if (match)
                            {
                                nepDict = UpdateNEPDictionary(dataReader, bypassISEEL, nepDict, ssidName, dbHelper);
                                _log.Info("provisioned network found from wildcard DB, wilcardSSId:{0}, networkSSID:{1}", ssidNamePattern, ssidName);
                            }
                        }
                    }
                }
                // This check is always true inside the outer if. The reader is closed only after
                // all wildcard rows are read, and only on the normal path.
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            return nepDict;
        }

        /// <summary>
        /// Works in two modes. With a non-empty ssidName and a current row, it adds just that row
        /// under ssidName and ignores dataReader. Otherwise it adds every remaining row of
        /// dataReader using each row's own SSID.
        /// </summary>
        private NepDictionary UpdateNEPDictionary(DbDataReader dataReader, bool bypassISEEL, NepDictionary nepDict, string ssidName = "", DbDataRecordHelper dbhelper = null)
        {

            if (!string.IsNullOrEmpty(ssidName) && dbhelper != null)
            {
                nepDict = AddValuetoNEPDictionary(nepDict, bypassISEEL, dbhelper, ssidName);               
            }
            else
            {
                foreach (DbDataRecordHelper dbHelper in dataReader.GetRows())
                {
                    nepDict = AddValuetoNEPDictionary(nepDict, bypassISEEL, dbHelper);                   
                }
            }
            return nepDict;
        }
      
        private NepDictionary AddValuetoNEPDictionary(NepDictionary nepDict, bool bypassISEEL, DbDataRecordHelper dbHelper, string ssidName = "")
        {
                // The requested name from a wildcard match replaces the stored SSID, so the entry
                // carries the real network name rather than the pattern.
                string strSsidName = dbHelper.GetString("SSID");
            if (!string.IsNullOrEmpty(ssidName))
            {
                strSsidName = ssidName;
            }
            int nNepID = dbHelper.GetInt32("NEP_ID");
            string strDirectoryID = dbHelper.GetString("DIRECTORY_ID");
                int nMediaType = dbHelper.GetInt32("MEDIA_TYPE");
                int nDirectoryPriority = dbHelper.GetInt32("DIRECTORY_PRIORITY");
            string strAccountName = dbHelper.GetString("DIRECTORY_ACCOUNT");
                int nSecurity = dbHelper.GetInt32("SECURITY");
                int nKeyIndex = dbHelper.GetInt32("KEYINDEX");
            string strKeyValue = dbHelper.GetString("KEYVALUE");
                // When the registry bypass is on, the entry has iSEEL disabled regardless of its
                // ISEELENABLED column. Otherwise only the value 1 enables it.
                bool isISEELEnable = true;
                if (bypassISEEL)
                {
                    isISEELEnable = false;
                }
                else
                {
                    isISEELEnable = dbHelper.GetInt32("ISEELENABLED") == 1 ? true : false;
                }
            string AuthMethodCode = dbHelper.GetString("AUTH_METHOD_CODE");
            string Prefix = dbHelper.GetString("PREFIX");
            string Suffix = dbHelper.GetString("SUFFIX");
                int Broadcast = dbHelper.GetInt32("BROADCAST");
                // ICON comes from the directory_data join. Wildcard rows come from "SELECT * FROM
                // nepwifi_wildcard", so that table must also have ICON and the other columns read
                // here.
                string iconFileName = dbHelper.GetString("ICON");
            string Localcontent_url = dbHelper.GetString("LOCALCONTENTURL");            
            EnumMediaType eMediaType = (EnumMediaType)nMediaType;
            string overrideAccountName, overridePassword;
            // Override credentials are looked up by directory ID first, and by media type only
            // when the directory lookup returns false.
            if(!ConfigManager.ConfigManagerInstance.GetAuthInfoByDirectory(strDirectoryID, out overrideAccountName,out overridePassword))
            {
                ConfigManager.ConfigManagerInstance.GetAuthInfoByMedia(eMediaType, out overrideAccountName, out overridePassword);               
            }
            // A non-empty override account replaces the directory account. The override password
            // is passed to NepInfo in either case.
            if (!string.IsNullOrEmpty(overrideAccountName))
            {
                strAccountName = overrideAccountName;
            }
                int inpr = dbHelper.GetInt32("INPR");
            NepInfo nep = new NepInfo(nNepID, strDirectoryID, strSsidName,
                eMediaType, nDirectoryPriority, strAccountName, nKeyIndex, strKeyValue,
                    isISEELEnable, AuthMethodCode, Prefix, Suffix, nSecurity, Broadcast, iconFileName, overridePassword, Localcontent_url, inpr);
            // The entry is stored under the key NepInfo computes, and the same dictionary instance
            // is returned so callers can chain additions.
            nepDict.Add(nep.Key, nep);
            return nepDict;
        }

        /// <summary>
        /// Sanitizes the value to remove vulnerabilities.
        /// Use this method to convert special characters like ASCII 
        /// characters to their respective escape sequences.
        /// </summary>
        private string FormatSpecialSqlChars(string val)
        {
            // Doubling each single quote lets the value sit inside a single-quoted SQL literal.
            // For example, Bob's becomes Bob''s.
            StringBuilder sb = new StringBuilder(val);
            sb = sb.Replace("'", "''");
            return sb.ToString();
        }

        /// <summary>
        /// This function is used to get the IN Clause for the DB Query from a List
        /// of Strings. It escapes any single quotes inside the list, the assumption
        /// being that all the list items need to be encapsulated in single quotes.
        /// </summary>
        private string GetINClause(List<string> list)
        {
            // Returns an empty string for a null or empty list, and callers use that as the signal
            // that there is nothing to query.
            string ret = string.Empty;
            if ((list != null) && (list.Count > 0))
            {
                int size = list.Count;
                int i = 1;
                IEnumerator ie = list.GetEnumerator();
                while (ie.MoveNext())
                {
                    string currItem = FormatSpecialSqlChars(ie.Current as string);
                    // Every item except the last is followed by a comma. For example, ["A","B's"]
                    // gives 'A','B''s'.
                    if (i < size)
                    {
                        ret += string.Format("{0},", String.Format("'{0}'", currItem));
                    }
                    else
                    {
                        ret += string.Format("{0}", String.Format("'{0}'", currItem));
                    }
                    i++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Counts connection-history attempts with the given result code for each SSID, joining
        /// history to venue Wi-Fi by VENUE_ID. SSIDs with no matching attempts are absent from the
        /// result rather than mapped to 0.
        /// </summary>
        public Dictionary<string, int> GetConnectionAttempts(List<string> networks, int resultCode)
        {
            Dictionary<string, int> attemptsBySsid = new Dictionary<string, int>();
            string inClause = GetINClause(networks);
            object view = new object();

            string dictionarySelect = string.Format("select vwifi.SSID networkName, count(attempt_id) attempts " +
                " from venue_connection_history vch, venue_wifi vwifi " +
                "where vch.VENUE_ID = vwifi.VENUE_ID " +
                "   and vch.result_code = {0} " +
                "   and vwifi.SSID in ({1}) " +
                " group by vwifi.SSID", resultCode, inClause);

            DbDataReader dataReader = null;
            try
            {
            _sqlLiteDb.GetView(dictionarySelect, out view);
            dataReader = view as DbDataReader;

                // GROUP BY yields at most one row per SSID, so Add sees each SSID only once. If an
                // exception occurs, the counts gathered so far are returned after logging.
                foreach (DbDataRecordHelper dbHelper in dataReader.GetRows())
            {
                    string strSsidName = dbHelper.GetString("networkName");
                    int attempts = dbHelper.GetInt32("attempts");

                    attemptsBySsid.Add(strSsidName, attempts);
                }
                // The reader may be closed twice, here and again in finally.
                dataReader.Close();
            }
            catch (Exception ex)
            {
                _log.Info("NBF: Failed to get Connection attempts from Venue Connection History  {0}", ex);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            return attemptsBySsid;
        }

        /// <summary>
        /// Returns true if any nepwifi row has exactly this SSID. omNetwork is set only for WiFi
        /// media rows, so a true result with only non-WiFi rows leaves it null.
        /// </summary>
        public bool GetNetworkFromDirectory(string networkName, out OpenMobileNetwork omNetwork)
        {
            bool retVal = false;
            omNetwork = null;

            object view = new object();

            // Prepare network name for query.
            string name = networkName;
            // A null or empty name is logged as an error and returns false without running a
            // query.
            if (string.IsNullOrEmpty(name))
            {
                this._log.Error("NetworkName is null or empty");
                return retVal;
            }
            name = FormatSpecialSqlChars(name);

            string directorySelect = string.Format("select ssid, media_type, directory_id, security, broadcast, keyindex, keyvalue " +
                " from nepwifi where ssid = \'{0}\'", name);

            DbDataReader dataReader = null;
            try
            {
                _sqlLiteDb.GetView(directorySelect, out view);
                dataReader = view as DbDataReader;

                foreach (DbDataRecordHelper dbHelper in dataReader.GetRows())
                {
                    string ssid = dbHelper.GetString("ssid");
                    string dirId = dbHelper.GetString("directory_id");
                    int nMediaType = dbHelper.GetInt32("media_type");
                    int security = dbHelper.GetInt32("security");
                    int broadcast = dbHelper.GetInt32("broadcast");
                    int keyIndex = dbHelper.GetInt32("keyindex");
                    string keyValue = dbHelper.GetString("keyvalue");

                    EnumMediaType eMediaType = (EnumMediaType)nMediaType;
                    // With several matching rows, each WiFi row replaces omNetwork, so the last
                    // one read is returned.
                    switch (eMediaType)
                    {
                        case EnumMediaType.WiFi:
                            WiFiNetwork newWifi = new WiFiNetwork();
                            newWifi.NetworkName = ssid;
                            omNetwork = new OpenMobileNetwork(newWifi);
                            omNetwork.DirID = dirId;
                            omNetwork.DirSecurity = security;
                            omNetwork.DirBroadcast = broadcast;
                            omNetwork.DirKeyIndex = keyIndex;
                            omNetwork.DirKeyValue = keyValue;

                            break;
                        default:
                            break;
                    }
                    // Set for every row read, whatever the media type.
                    retVal = true;
                }
                dataReader.Close();
            }
            catch (Exception ex)
            {
                _log.Info("NBF: Failed to get Directory information for network : {0} \n {1}", networkName, ex);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Compares case-insensitively against "TRUE". Any other value, including a missing
        /// setting, means no bypass.
        /// </summary>
        private bool ByPassiSEEL()
        {
            bool retVal = false;
            string iSeelByPass = GetiSEELByPassSetting();
            if (iSeelByPass.ToUpper().Equals("TRUE"))
            {
                retVal = true;
            }
            return retVal;
        }

        private string GetiSEELByPassSetting()
        {
            // Defaults to "false" when the key or the iseelBypass value is missing, or when
            // reading it throws.
            string retVal = "false";

            RegistryKey key = null;
            try
            {
                string keyName = Consts.LocalMachine_MobilityClientRegistryPath;

                key = Registry.LocalMachine.OpenSubKey(keyName);
                if (key != null)
                {
                    object name = key.GetValue("iseelBypass", null);
                    if (name != null)
                    {
                        // A value that is not a string throws here. The exception is logged, and
                        // the default stays in place.
                        retVal = (string)name;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            _log.Verbose("iSEELByPass={0}", retVal);
            return retVal;

        }

        /// <summary>
        /// Returns true only when three things hold: the registry maps this network to an account
        /// name, MultiAccountMgr knows that account, and the account has a non-empty password
        /// attribute. accountName is updated from the registry even when the result is false.
        /// </summary>
        public bool CheckRegForAccountOverride(string networkName, ref string accountName)
        {
            bool retVal = false;
            try
            {
                if (GetAccountOverrideFromReg(networkName, ref accountName))
                {
                    AccountInfo acctInfo = new AccountInfo();
                    if (!string.IsNullOrEmpty(accountName) && MultiAccountMgr.Instance.GetAccount(accountName, ref acctInfo))
                    {
                        IAccountAttribute attrOut;
                        if (acctInfo.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, out attrOut) && !string.IsNullOrEmpty(attrOut.Value))
                        {
                            retVal = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex);
            }
            _log.Verbose("AccountOverride from Registry for network = {0} : found = {1}, account={2}", networkName, retVal, accountName);
            return retVal;
        }

        /// <summary>
        /// Looks up a value named after the network under the account-override registry key. When
        /// the value exists it is copied into accountOverride and true is returned; otherwise
        /// accountOverride keeps the caller's value.
        /// </summary>
        private bool GetAccountOverrideFromReg(string networkName, ref string accountOverride)
        {
            bool retVal = false;

            RegistryKey key = null;
            try
            {
                string keyName = Consts.LocalMachine_AccountOverrideRegistryPath;

                key = Registry.LocalMachine.OpenSubKey(keyName);
                if (key != null)
                {
                    // The network name itself is the registry value name, so each network has its
                    // own override entry.
                    object name = key.GetValue(networkName, null);
                    if (name != null)
                    {
                        accountOverride = (string)name;
                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex);
            }
            finally
            {
                if (key != null)
                {
                    // The key is closed in finally, so it is released even when reading or casting
                    // the value throws.
                    key.Close();
                }
            }

            return retVal;
        }
    }
}
