/*
 * Records per-connection data usage in a SQLite-backed store, reads it back as totals over billing
 * periods, and keeps the last usage warning sent per network and billing cycle. Each history write
 * first asks VENUE_CONNECTION_HISTORY for the newest attempt ID of the media type. So the row that
 * StartNewUsageHistory inserts is the one UpdateUsageHistory and StopUsageHistory later change,
 * but only while that attempt is still the newest. All SQL is built as text, with string values
 * quoted after passing through EscapeSql, and every write runs through ExecuteQuery inside its own
 * transaction. One store opened in the constructor serves every method until Dispose closes it,
 * and the venue history classes at the end are plain data carriers whose subclasses fix the media
 * type.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.NetworkStructs;
using sydeTix.MB;
using System.Data.SQLite;

namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// Handles session level data.
    /// </summary>
    public class UsageHistory:IDisposable
    {
        /// <summary>
        /// GetAddedAttemptID, IsAttemptIdAvailable, CreateStopQuery, CreateUpdateQuery and
        /// UpdateUsageWarningTable spell their table and column names inline, so renaming one of
        /// these constants does not change those statements.
        /// </summary>
        internal const string VenueConnectHistoryTableName = "VENUE_CONNECTION_HISTORY";
        internal const string VenueConnectHistoryAttemptID = "ATTEMPT_ID";

        /// <summary>
        /// The history table holds one row per connection attempt with its byte counts and session
        /// times; the warning table holds the last warning size per network ID and billing cycle.
        /// </summary>
        internal const string ConnectionUsageHistoryTableName = "CONNECTION_USAGE_ALERTS_HISTORY";
        internal const string ConnectionUsageWarningTableName = "CONNECTION_USAGE_ALERTS_WARNING";

        /// <summary>
        /// In history rows MEDIATYPE holds the integer value of EnumMediaType and ID holds the
        /// Wi-Fi network name or the device subscriber ID. MACADDRESSS is written lowercased and
        /// only for Wi-Fi. IS_ROAMING holds IsRoamingOptionYes or IsRoamingOptionNo and is written
        /// only for mobile data.
        /// </summary>
        internal const string ConnectionUsageHistoryAttemptID = "ATTEMPT_ID";
        internal const string ConnectionUsageHistoryMediaType = "MEDIATYPE";
        internal const string ConnectionUsageHistoryID = "ID";
        internal const string ConnectionUsageHistoryMacAddress = "MACADDRESSS";
        /// <summary>
        /// Both times are stored through SQLite's datetime() on a UTC timestamp; the session
        /// queries filter on SESSION_START_TIME only, so a session counts toward the period in
        /// which it started.
        /// </summary>
        internal const string ConnectionUsageHistoryStartTime = "SESSION_START_TIME";
        internal const string ConnectionUsageHistoryStopTime = "SESSION_STOP_TIME";
        internal const string ConnectionUsageHistoryBytesRecvd = "BYTES_RECVD";
        internal const string ConnectionUsageHistoryBytesSent = "BYTES_SENT";
        /// <summary>
        /// CreateUpdateQuery writes this column as BYTES_RECVD plus BYTES_SENT.
        /// </summary>
        internal const string ConnectionUsageHistoryTotalUsage = "TOTAL_USAGE";
        internal const string ConnectionUsageHistoryIsRoaming = "IS_ROAMING";

        /// <summary>
        /// Warning rows share the ID, MACADDRESSS and IS_ROAMING column names with history rows,
        /// but they are kept per billing cycle, bounded by the two cycle times below.
        /// </summary>
        internal const string ConnectionUsageWarningID = "ID";
        internal const string ConnectionUsageWarningStartTime = "BILLING_CYCLE_START_TIME";
        internal const string ConnectionUsageWarningStopTime = "BILLING_CYCLE_STOP_TIME";

        internal const string ConnectionUsageWarningIsRoaming = "IS_ROAMING";
        internal const string ConnectionUsageWarningMacAddress = "MACADDRESSS";
        internal const string ConnectionUsageWarningLastWarning = "LAST_WARNING";

        /// <summary>
        /// These are the only values written to IS_ROAMING, in both history and warning rows; every
        /// reader maps its bool argument onto the same pair.
        /// </summary>
        internal const string IsRoamingOptionYes = "Yes";
        internal const string IsRoamingOptionNo = "No";

        /// <summary>
        /// Owns the store created in the constructor; Dispose closes it through the factory's
        /// DataStore property.
        /// </summary>
        readonly IDataStoreFactory _dataFactory;
        /// <summary>
        /// The same store viewed as IRelationalDB; the as cast yields null if the store does not
        /// implement that interface.
        /// </summary>
        readonly IRelationalDB _sqlLiteDb;
        readonly IAppLog _log;

        /// <summary>
        /// Creates and opens the store named MobilityDB once for the object's lifetime; any
        /// exception from CreateStore or Open reaches the caller, since nothing here catches it.
        /// </summary>
        public UsageHistory()
        {
            _log = new AppLog("`UH: ", true);
            _dataFactory = new DataStoreFactory();
            var dataStore = _dataFactory.CreateStore("MobilityDB");

            dataStore.Open(accessType.ReadOnly);

            _sqlLiteDb = dataStore as IRelationalDB;
        }

        /// <summary>
        /// Closes the store through the factory; the fields are not cleared.
        /// </summary>
        public void Dispose()
        {
            if (_dataFactory != null)
            {
                _dataFactory.DataStore.Close();
            }
        }

       /// <summary>
       /// Returns the highest ATTEMPT_ID in VENUE_CONNECTION_HISTORY among venues whose media_type
       /// equals the integer value of media. It returns 0 when the result text does not parse as an
       /// int. Every history write path treats 0 as no attempt and stops before building SQL. The
       /// lookup is repeated on each call, so start, update and stop each act on whichever attempt
       /// is newest at that moment: if the newest Wi-Fi attempt is 42, all three target the row
       /// with ATTEMPT_ID 42.
       /// </summary>
       internal int GetAddedAttemptID(EnumMediaType media)
        {
            int attemptID = 0;

            object attemptString;

            // The media value is an enum cast to int, so it is placed unquoted into the statement.
            string query = "Select max(ATTEMPT_ID) from VENUE_CONNECTION_HISTORY where venue_id in (select venue_id  from venue where media_type = " + (int)media + " )";

            _sqlLiteDb.GetSingleItem(query, out attemptString);
            string attemptText = attemptString.ToString();
            // TryParse sets attemptID to 0 when it fails, and that 0 is what the method returns.
            int.TryParse(attemptText, out attemptID);

            return attemptID;
        }

        /// <summary>
        /// Returns false when no attempt exists for the network's media type. It returns true
        /// without writing when a usage row already carries that attempt ID, so repeated calls for
        /// one connection add only one row. Wi-Fi and mobile data go to their own start methods;
        /// any other media type returns true with nothing written.
        /// </summary>
        public bool StartNewUsageHistory(OpenMobileNetwork network)
        {
            int attemptId = GetAddedAttemptID(network.MediaType);
            if (attemptId == 0)
            {
                return false;
            }

            // do not upsert data if already available.                
            if (IsAttemptIdAvailable(attemptId))
            {
                return true;
            }

            // Reached only when no usage row has this attempt ID; that check matched on ATTEMPT_ID
            // alone, without looking at MEDIATYPE.
            if (network.MediaType == EnumMediaType.WiFi)
            {
                return StartWiFiUsage(network);
            }
            else if (network.MediaType == EnumMediaType.MobileData)
            {
                return StartMDUsage(network);
            }

            return true;
        }

       

        /// <summary>
        /// Replaces BYTES_RECVD, BYTES_SENT and TOTAL_USAGE on the newest attempt's row with the
        /// values passed, rather than adding to them, so each call's counts replace the previous
        /// ones. Returns false when no attempt exists, and otherwise the result of ExecuteQuery.
        /// </summary>
        public bool UpdateUsageHistory(OpenMobileNetwork network, long bytesRecvd, long bytesSent)
        {
            string updateQuery = CreateUpdateQuery(network.MediaType, bytesRecvd, bytesSent);
            if (string.IsNullOrEmpty(updateQuery))
            {
                return false;
            }

            return ExecuteQuery(updateQuery);
        }

        /// <summary>
        /// Stamps SESSION_STOP_TIME with the current UTC time on the newest attempt's row; returns
        /// false when no attempt exists for the media type.
        /// </summary>
        public bool StopUsageHistory(OpenMobileNetwork network)
        {
          
            string stopQuery = CreateStopQuery(network.MediaType);
            if (string.IsNullOrEmpty(stopQuery))
            {
                return false;
            }

            return ExecuteQuery(stopQuery);
        }

        #region Private Methods

        /// <summary>
        /// Uses the network name as the row ID and the network's MAC address, lowercased when the
        /// query is built. An empty name stops before any SQL is built. CreateWiFiStartQuery looks
        /// the attempt ID up again rather than taking the one StartNewUsageHistory found.
        /// </summary>
        private bool StartWiFiUsage(OpenMobileNetwork network)
        {
            string query = string.Empty;

            string Id = GetID(network);
            if (string.IsNullOrEmpty(Id))
            {
                return false;
            }

            query = CreateWiFiStartQuery(Id, network.MacAdress);
            if (string.IsNullOrEmpty(query))
            {
                return false;
            }

            if (!ExecuteQuery(query))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the subscriber ID reported by MBHelper as the row ID and records whether the
        /// connection is roaming; no MAC address is written for mobile data. As with Wi-Fi, an
        /// empty ID returns false before any SQL is built.
        /// </summary>
        private bool StartMDUsage(OpenMobileNetwork network)
        {
            string query = string.Empty;

            string Id = GetID(network);
            if (string.IsNullOrEmpty(Id))
            {
                return false;
            }

            bool IsRoaming = isMDRoaming(network);

            query = CreateMDStartQuery(Id, IsRoaming);
            if (string.IsNullOrEmpty(query))
            {
                return false;
            }

            if (!ExecuteQuery(query))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when BeginTransaction, ExecuteSQL and the commit all succeed, and
        /// false on any failure or exception.
        /// </summary>
        private bool ExecuteQuery(string query)
        {
            bool res = false;

            try
            {
                // A null query returns false without opening a transaction.
                if (query != null)
                {
                    // When BeginTransaction fails, the statement is not run, the query is logged
                    // and the method returns false.
                    res = _sqlLiteDb.BeginTransaction();

                    if (res)
                    {
                        if (_sqlLiteDb.ExecuteSQL(query))
                        {
                            // Once the statement has succeeded, the commit result decides what the
                            // method returns.
                            res = _sqlLiteDb.CommitTransaction();
                        }
                        else
                        {
                            // a failed statement rolls the transaction back, so it is not left open
                            _sqlLiteDb.RollbackTransaction();
                            res = false;
                        }

                        // no need to hold un-commited transactions
                        query = "";
                    }
                    else
                    {
                        _log.Info("Begin transaction failed. Query not executed: {0}", query);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from any of the transaction or statement calls is logged and
                // reported as false rather than thrown.
                _log.Error(ex);
                return false;
            }

            return res;
        }

        /// <summary>
        /// Doubles each single quote so the value stays one literal once placed between single
        /// quotes: Lobby's Net becomes 'Lobby''s Net'. It serves only quoted string values; numbers
        /// and datetime() calls are inserted without it. A null input returns null, which
        /// string.Format renders as empty text, giving ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The yyyy-MM-dd HH:mm:ss shape is one that SQLite's datetime() accepts; callers wrap it
        /// as datetime('...') and place it unquoted in the statement.
        /// </summary>
        private string GetCurrentUtc()
        {
            string utc = string.Empty;

            utc = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

            return utc;
        }

        /// <summary>
        /// Picks the row ID by media type: the device subscriber ID for mobile data, the network
        /// name for Wi-Fi, and empty text for anything else, which both start methods treat as
        /// failure.
        /// </summary>
        private string GetID(OpenMobileNetwork network)
        {
            string id = string.Empty;

            if (network.MediaType == EnumMediaType.MobileData)
            {
                id = MBHelper.Instance.GetCurrentDeviceSubscriberID();
            }
            else if (network.MediaType == EnumMediaType.WiFi)
            {
                id = network.NetworkName;
            }

            return id;
        }

        /// <summary>
        /// Reports roaming only when the network is an MBNetwork whose RoamingStatus is neither
        /// Home nor Unknown, so an unknown status is stored as No. A null network, a network of
        /// another type, or an exception all give false.
        /// </summary>
        private bool isMDRoaming(OpenMobileNetwork network)
        {
            bool roaming = false;

            try
            {
                if (network.Network != null)
                {
                    MBNetwork mbNetwork = network.Network as MBNetwork;

                    if (mbNetwork != null)
                    {
                        if ((mbNetwork.RoamingStatus != EnumMBNetworkRoamingType.Home) && (mbNetwork.RoamingStatus != EnumMBNetworkRoamingType.Unknown))
                        {
                            roaming = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                _log.Error(ex);
                return false;
            }

            return roaming;
        }

        /// <summary>
        /// Builds an INSERT setting ATTEMPT_ID, MEDIATYPE, ID, MACADDRESSS and SESSION_START_TIME;
        /// the byte counts and stop time are set later by the update and stop queries. With attempt
        /// 42 and network Lobby's Net the values become 42, the Wi-Fi media number, 'Lobby''s Net',
        /// the quoted lowercased MAC, and datetime('&lt;current UTC&gt;'). Returns empty text when
        /// no attempt exists, which the caller treats as failure.
        /// </summary>
        private string CreateWiFiStartQuery(string Id, string macAddress)
        {
            // Venueconnection history will contain the entry. through mdal we can get the latest entry.
            int attemptId = GetAddedAttemptID(EnumMediaType.WiFi);
            if (attemptId == 0)
            {
                return string.Empty;
            }

            string currentUTC = GetCurrentUtc();

            // The datetime() call is left unquoted so SQLite evaluates it and stores its text
            // result rather than the literal string.
            var time = "datetime('" + currentUTC + "')";

            string query = string.Format("INSERT INTO {0} ({1}, {2}, {3},{4}, {5}) VALUES ({6}, {7}, '{8}', '{9}', {10})",
                                                      ConnectionUsageHistoryTableName, ConnectionUsageHistoryAttemptID, ConnectionUsageHistoryMediaType, ConnectionUsageHistoryID, ConnectionUsageHistoryMacAddress, ConnectionUsageHistoryStartTime,
                                                          attemptId.ToString(), ((int)EnumMediaType.WiFi).ToString(), EscapeSql(Id), EscapeSql(macAddress.ToLower()), time
                                              );

            return query;
        }

        /// <summary>
        /// True when the single-item lookup gives any non-null value for this attempt, meaning a
        /// usage row already exists; it does not look at MEDIATYPE.
        /// </summary>
        private bool IsAttemptIdAvailable(int attemptId)
        {
            object attemptIdString;

            string query = "Select ATTEMPT_ID from CONNECTION_USAGE_ALERTS_HISTORY where ATTEMPT_ID=" + attemptId.ToString();

            _sqlLiteDb.GetSingleItem(query, out attemptIdString);

            if (attemptIdString == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the mobile data INSERT. Its column list is ordered ATTEMPT_ID, MEDIATYPE,
        /// SESSION_START_TIME, ID, IS_ROAMING, and the values follow that same order, so the two
        /// lists must change together. Roaming is stored as IsRoamingOptionYes or
        /// IsRoamingOptionNo. Returns empty text when no attempt exists.
        /// </summary>
        private string CreateMDStartQuery(string Id, bool isRoaming)
        {
            // Venueconnection history will contain the entry. through mdal we can get the latest entry.
            int attemptId = GetAddedAttemptID(EnumMediaType.MobileData);
            if (attemptId == 0)
            {
                return string.Empty;
            }

            string currentUTC = GetCurrentUtc();

            var time = "datetime('" + currentUTC + "')";

            string query = string.Format("INSERT INTO {0} ({1}, {2}, {3},{4},{5}) VALUES ({6}, {7}, {8}, '{9}', '{10}')",
                                                      ConnectionUsageHistoryTableName, ConnectionUsageHistoryAttemptID, ConnectionUsageHistoryMediaType, ConnectionUsageHistoryStartTime, ConnectionUsageHistoryID, ConnectionUsageHistoryIsRoaming,
                                                          attemptId.ToString(), ((int)EnumMediaType.MobileData).ToString(), time, EscapeSql(Id), isRoaming ? IsRoamingOptionYes : IsRoamingOptionNo
                                              );

            return query;
        }

        /// <summary>
        /// Builds an UPDATE that sets SESSION_STOP_TIME on every row carrying the newest attempt ID
        /// for the media type, with the attempt ID written as a quoted literal. The statement is
        /// logged before it is returned, and empty text is returned when no attempt exists.
        /// </summary>
        private string CreateStopQuery(EnumMediaType media)
        {
            // Venueconnection history will contain the entry. through mdal we can get the latest entry.
            int attemptId = GetAddedAttemptID(media);
            if (attemptId == 0)
            {
                return string.Empty;
            }

            string currentUTC = GetCurrentUtc();

            var time = "datetime('" + currentUTC + "')";

            string setClause = string.Format(" set {0}={1}", ConnectionUsageHistoryStopTime, time);

            string whereClause = string.Format(" where {0}='{1}'", ConnectionUsageHistoryAttemptID, attemptId);

            string sql = "update CONNECTION_USAGE_ALERTS_HISTORY" + setClause + whereClause;

            _log.Info("Stop Usage History query={0}", sql);

            return sql;
        }

        /// <summary>
        /// Builds an UPDATE that overwrites the three byte columns on the newest attempt's row.
        /// With 1000 bytes received and 250 sent, the SET clause writes TOTAL_USAGE='1250',
        /// BYTES_RECVD='1000' and BYTES_SENT='250', the total being summed as long before
        /// formatting. When no attempt exists, sql stays empty and the caller returns false.
        /// </summary>
        private string CreateUpdateQuery(EnumMediaType media, long bytesRecvd, long bytesSent)
        {
            int attemptId = 0;
            string sql = string.Empty;

            attemptId = GetAddedAttemptID(media);

            if (attemptId != 0)
            {
                string setClause = string.Format(" set {0}='{1}', {2}='{3}', {4}='{5}' ",
                                                                        ConnectionUsageHistoryTotalUsage, (bytesRecvd + bytesSent),
                                                                        ConnectionUsageHistoryBytesRecvd, bytesRecvd,
                                                                        ConnectionUsageHistoryBytesSent, bytesSent
                                                                        );

                string whereClause = string.Format(" where {0}='{1}'", ConnectionUsageHistoryAttemptID, attemptId);

                sql = "update CONNECTION_USAGE_ALERTS_HISTORY" + setClause + whereClause;
            }

            return sql;
        }

        #endregion

        #region Session Data

        /// <summary>
        /// Sums the byte columns of every usage row whose start time lies between the two dates and
        /// whose ID equals NetworkID. The rows are narrowed to one MAC address when macAddress is
        /// not empty. When isConnected is true and a row exists for the newest Wi-Fi attempt, that
        /// attempt is excluded, leaving the session in progress out of the totals. Returns false,
        /// with all three totals 0, when the query cannot be built or no row matches.
        /// </summary>
        public bool GetWiFiSessionUsage(string startDate, string endDate, string NetworkID, string macAddress, out long totalBytes, out long bytesReceived, out long bytesSent, bool isConnected)
        {
            bool result = false;

            totalBytes = 0;
            bytesReceived = 0;
            bytesSent = 0;

            string query = CreateSelectQuery(EnumMediaType.WiFi, startDate, endDate, NetworkID, false, macAddress);

            if (!String.IsNullOrEmpty(query))
            {
                if (isConnected)
                {
                    int attemptId = GetAddedAttemptID(EnumMediaType.WiFi);

                    if (IsAttemptIdAvailable(attemptId))
                    {
                        // The clause is appended after the per-network filters, so it narrows the
                        // same WHERE clause.
                        query = query + "AND ATTEMPT_ID <> " + attemptId.ToString();
                    }
                }

                //Make NOCASE as the matching is CASE sensitive and sql support only toupper , tolower and NOCASE.
                query = query + " COLLATE NOCASE";

                // GetTotalSessionUsage fills the three totals; they stay at 0 when it finds no
                // rows.
                result = GetTotalSessionUsage(query, out totalBytes, out bytesReceived, out bytesSent);
            }

            return result;
        }

        /// <summary>
        /// Works like GetWiFiSessionUsage but for mobile data: rows are narrowed by IS_ROAMING
        /// instead of MAC address. When isConnected is true, the attempt excluded is the newest
        /// mobile data attempt.
        /// </summary>
        public bool GetMBSessionUsage(string startDate, string endDate, string NetworkID, bool isRoaming, out long totalBytes, out long bytesReceived, out long bytesSent, bool isConnected)
        {
            bool result = false;

            totalBytes = 0;
            bytesReceived = 0;
            bytesSent = 0;

            string query = CreateSelectQuery(EnumMediaType.MobileData, startDate, endDate, NetworkID, isRoaming);

            if (!String.IsNullOrEmpty(query))
            {
                if (isConnected)
                {
                    int attemptId = GetAddedAttemptID(EnumMediaType.MobileData);

                    if (IsAttemptIdAvailable(attemptId))
                    {
                        query = query + "AND ATTEMPT_ID <> " + attemptId.ToString();
                    }
                }

                //Make NOCASE as the matching is CASE sensitive and sql support only toupper , tolower and NOCASE.
                query = query + " COLLATE NOCASE";

                result = GetTotalSessionUsage(query, out totalBytes, out bytesReceived, out bytesSent);
            }

            return result;
        }

        /// <summary>
        /// Works out the current billing period from startDay, then returns one UsageDataDB per ID.
        /// Each entry holds TOTAL_USAGE summed over the mobile data rows that started within the
        /// period and match the roaming flag. usageList stays null when the billing period or query
        /// cannot be built. Otherwise it is a list, empty when no rows match, and the result is
        /// true only when rows were found. start and end are set by GetBillingDate in every case.
        /// </summary>
        public bool GetMBMultipleNetworkSessionUsage(string startDay, bool isRoaming, out List<UsageDataDB> usageList, out DateTime start, out DateTime end)
        {
            bool result = false;
            usageList = null;

            if (GetBillingDate(startDay, out  start, out end))
            {
                // MakeDateFormat gives text in the yyyy-MM-dd HH:mm:ss shape that datetime() in
                // the query accepts.
                string startDate = MakeDateFormat(start);
                string endDate = MakeDateFormat(end);

                // Passing a bool as the fourth argument selects the grouped overload below; a
                // string selects the per-network overload.
                string query = CreateSelectQuery(EnumMediaType.MobileData, startDate, endDate, isRoaming);

                if (!String.IsNullOrEmpty(query))
                {
                    result = GetMultipleNetworkSessionUsage(query, out usageList);
                }
            }

            return result;
        }


       
        /// <summary>
        /// Builds the grouped query: ID plus sum(TOTAL_USAGE) aliased back to TOTAL_USAGE, so
        /// readers fetch the sum by the column's own name. It covers rows of this media type whose
        /// start time falls within the range, and BETWEEN includes both ends. Mobile data rows are
        /// further narrowed by IS_ROAMING. An exception is logged, and whatever text query held at
        /// that point is returned.
        /// </summary>
        private string CreateSelectQuery(EnumMediaType media, string startDate, string endDate, bool IsRoaming = false)
        {
            string query = string.Empty;
            try
            {
                //Make datetime
                string startDateTime = "datetime('" + EscapeSql(startDate) + "')";
                string endDateTime = "datetime('" + EscapeSql(endDate) + "')";

                int MediaType = (int)media;

                query = string.Format("SELECT {0}, sum({1}) as {8} FROM {2} WHERE {3} = {4} AND {5} BETWEEN {6} AND {7} ",
                                                                ConnectionUsageHistoryID,
                                                                ConnectionUsageHistoryTotalUsage,
                                                                ConnectionUsageHistoryTableName,
                                                                ConnectionUsageHistoryMediaType,
                                                                MediaType,
                                                                ConnectionUsageHistoryStartTime,
                                                                startDateTime,
                                                                endDateTime,
                                                                ConnectionUsageHistoryTotalUsage
                                                                );

                //Mobile Broadband
                if (media == EnumMediaType.MobileData)
                {
                    string isRoaming = string.Format(" AND {0} = '{1}'",
                                                                    ConnectionUsageHistoryIsRoaming,
                                                                    IsRoaming ? IsRoamingOptionYes : IsRoamingOptionNo
                                                                    );

                    query = query + isRoaming;
                }

                // COLLATE binds to the operand just before it, so this suffix makes only the last
                // comparison case-insensitive: the IS_ROAMING test for mobile data, the end of the
                // date range otherwise.
                query = query + " COLLATE NOCASE ";

                // Grouping by ID yields one summed row per network name or subscriber ID.
                query = query + " GROUP BY ID";
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return query;
        }

        /// <summary>
        /// Builds the per-network query selecting the three byte columns for rows of one ID whose
        /// start time is within the range; unlike the grouped overload, it does not filter on
        /// MEDIATYPE. Wi-Fi adds a lowercased MAC filter only when one is given, and mobile data
        /// always adds the roaming filter. Callers append further clauses to the returned text.
        /// </summary>
        private string CreateSelectQuery(EnumMediaType media, string startDate, string endDate, string NetworkID, bool IsRoaming = false, string macAddress = "")
        {
            string query = string.Empty;
            try
            {
                //Make datetime
                string startDateTime = "datetime('" + EscapeSql(startDate) + "')";
                string endDateTime = "datetime('" + EscapeSql(endDate) + "')";

                query = string.Format("SELECT {0}, {1} , {2} FROM {3} WHERE {4} BETWEEN {5} AND {6}  AND {7} ='{8}' ",
                                                                ConnectionUsageHistoryTotalUsage,
                                                                ConnectionUsageHistoryBytesRecvd,
                                                                ConnectionUsageHistoryBytesSent,
                                                                ConnectionUsageHistoryTableName,
                                                                ConnectionUsageHistoryStartTime,
                                                                startDateTime,
                                                                endDateTime,
                                                                ConnectionUsageHistoryID,
                                                                EscapeSql(NetworkID)
                                                                );

                //WiFi
                if (media == EnumMediaType.WiFi)
                {
                    if (!String.IsNullOrEmpty(macAddress))
                    {
                        string MacAddress = string.Format(" AND {0} = '{1}'",
                                                                        ConnectionUsageHistoryMacAddress,
                                                                        EscapeSql(macAddress.ToLower())
                                                                        );

                        query = query + MacAddress;
                    }
                }
                //Mobile Broadband
                else if (media == EnumMediaType.MobileData)
                {
                    string isRoaming = string.Format(" AND {0} = '{1}'",
                                                                    ConnectionUsageHistoryIsRoaming,
                                                                    IsRoaming ? IsRoamingOptionYes : IsRoamingOptionNo
                                                                    );

                    query = query + isRoaming;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return query;
        }

        /// <summary>
        /// Reads the grouped query through GetView as a DbDataReader and turns each row into a
        /// UsageDataDB holding the ID and the summed TOTAL_USAGE. Returns true only when the reader
        /// has rows. An exception is logged and leaves in usageList the entries added before it.
        /// </summary>
        private bool GetMultipleNetworkSessionUsage(string query, out List<UsageDataDB> usageList)
        {
            bool result = false;

            usageList = new List<UsageDataDB>();

            try
            {
                object rowString = new object();

                _sqlLiteDb.GetView(query, out rowString);

                // The as cast gives null when GetView does not hand back a DbDataReader; the next
                // line then throws, and the catch below turns that into a false result.
                DbDataReader dataReader = rowString as DbDataReader;

                if (dataReader.HasRows)
                {
                    var dataRows = dataReader.GetRows();

                    foreach (var row in dataRows)
                    {
                        UsageDataDB data = new UsageDataDB();

                        data.ID = row.GetString(ConnectionUsageHistoryID);
                        data.TotalUsage = row.GetInt64(ConnectionUsageHistoryTotalUsage);

                        usageList.Add(data);
                    }

                    result = true;
                }

                dataReader.Close();
            }
            catch (Exception ex)
            {
                _log.Info("Failed to  execute GetMultipleNetworkSessionUsage - Exception - {0}", ex);
                _log.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// Adds up BYTES_RECVD, BYTES_SENT and TOTAL_USAGE over all returned rows. Two rows of 100,
        /// 20, 120 and 50, 5, 55 give 150 received, 25 sent and 175 in total. Returns true only
        /// when the reader has rows. On an exception the error is logged, false is returned, and
        /// the totals keep whatever was summed before it.
        /// </summary>
        private bool GetTotalSessionUsage(string query, out long totalBytes, out long bytesReceived, out long bytesSent)
        {
            bool result = false;

            totalBytes = 0;
            bytesReceived = 0;
            bytesSent = 0;

            try
            {
                object rowString = new object();

                _sqlLiteDb.GetView(query, out rowString);

                DbDataReader dataReader = rowString as DbDataReader;

                if (dataReader.HasRows)
                {
                    var dataRows = dataReader.GetRows();

                    foreach (var row in dataRows)
                    {
                        bytesReceived = bytesReceived + row.GetInt64(ConnectionUsageHistoryBytesRecvd);
                        bytesSent = bytesSent + row.GetInt64(ConnectionUsageHistoryBytesSent);
                        totalBytes = totalBytes + row.GetInt64(ConnectionUsageHistoryTotalUsage);
                    }

                    result = true;
                }

                dataReader.Close();
            }
            catch (Exception ex)
            {
                _log.Info("Failed getting connection usage history - Exception - {0}", ex);
                _log.Error(ex);
            }

            return result;
        }

        #region UsageWarning

        /// <summary>
        /// Stores alertSize as the last warning for a network and billing cycle. When a matching
        /// warning row exists with a size above 0, that row is updated. Otherwise a new row is
        /// inserted, including when the lookup finds a row holding 0 or fails. Returns the result
        /// of the write.
        /// </summary>
        public bool UpdateUsageWarning(EnumMediaType media, long alertSize, string startDate, string endDate, string ID, bool isRoaming = false, string macAddress = "")
        {
            long lastWarningSize = 0;

            // The lookup receives the same filters as the write, so it and the update select rows
            // by the same conditions.
            if (GetLastUsageWarning(media, startDate, endDate, ID, out lastWarningSize, isRoaming, macAddress))
            {
                if (lastWarningSize > 0)
                {
                    //Update Usage Size
                    return UpdateUsageWarningTable(media, alertSize, startDate, endDate, ID, isRoaming, macAddress);
                }
            }

            //Insert Usage Warning
            return InsertUsageWarning(media, alertSize, startDate, endDate, ID, isRoaming, macAddress);
        }

        /// <summary>
        /// Sets LAST_WARNING on every warning row whose cycle start time lies between the two dates
        /// and whose ID matches. Wi-Fi rows are further narrowed by the lowercased MAC when one is
        /// given, and mobile data rows by the roaming flag; other media types get no extra filter.
        /// </summary>
        private bool UpdateUsageWarningTable(EnumMediaType media, long alertSize, string startDate, string endDate, string ID, bool isRoaming = false, string macAddress = "")
        {
            //Make datetime
            string startDateTime = "datetime('" + EscapeSql(startDate) + "')";
            string endDateTime = "datetime('" + EscapeSql(endDate) + "')";

            string setClause = string.Format(" set {0}='{1}' ",
                                                       ConnectionUsageWarningLastWarning,
                                                       alertSize
                                                       );

            string whereClause = string.Format(" where {0} BETWEEN {1} AND {2}  AND {3} ='{4}' ",
                                                        ConnectionUsageWarningStartTime,
                                                        startDateTime,
                                                        endDateTime,
                                                        ConnectionUsageWarningID,
                                                        EscapeSql(ID)
                                                       );

            //Wifi
            if (media == EnumMediaType.WiFi)
            {
                if (!String.IsNullOrEmpty(macAddress))
                {
                    string macFilter = string.Format(" AND {0} = '{1}'",
                                                                    ConnectionUsageWarningMacAddress,
                                                                    EscapeSql(macAddress.ToLower())
                                                                    );

                    whereClause = whereClause + macFilter;
                }
            }
            //Mobile Broadband
            else if (media == EnumMediaType.MobileData)
            {
                string isRoamingFilter = string.Format(" AND {0} = '{1}'",
                                                                ConnectionUsageWarningIsRoaming,
                                                                isRoaming ? IsRoamingOptionYes : IsRoamingOptionNo
                                                                );

                whereClause = whereClause + isRoamingFilter;
            }

            string sql = "update CONNECTION_USAGE_ALERTS_WARNING" + setClause + whereClause;

            return ExecuteQuery(sql);
        }


        /// <summary>
        /// Builds the LAST_WARNING lookup with the same filters UpdateUsageWarningTable uses in its
        /// WHERE clause; the two must stay in step for UpdateUsageWarning to update the row it
        /// found.
        /// </summary>
        private string CreateLastWarningQuery(EnumMediaType media, string startDate, string endDate, string NetworkID, bool IsRoaming = false, string macAddress = "")
        {
            string query = string.Empty;
            try
            {
                //Make datetime
                string startDateTime = "datetime('" + EscapeSql(startDate) + "')";
                string endDateTime = "datetime('" + EscapeSql(endDate) + "')";

                query = string.Format("SELECT {0} FROM {1} WHERE {2} BETWEEN {3} AND {4}  AND {5} ='{6}' ",
                                                                ConnectionUsageWarningLastWarning,
                                                                ConnectionUsageWarningTableName,
                                                                ConnectionUsageWarningStartTime,
                                                                startDateTime,
                                                                endDateTime,
                                                                ConnectionUsageWarningID,
                                                                EscapeSql(NetworkID)
                                                                );

                //WiFi
                if (media == EnumMediaType.WiFi)
                {
                    if (!String.IsNullOrEmpty(macAddress))
                    {
                        string MacAddress = string.Format(" AND {0} = '{1}'",
                                                                        ConnectionUsageWarningMacAddress,
                                                                        EscapeSql(macAddress.ToLower())
                                                                        );

                        query = query + MacAddress;
                    }
                }
                //Mobile Broadband
                else if (media == EnumMediaType.MobileData)
                {
                    string isRoaming = string.Format(" AND {0} = '{1}'",
                                                                    ConnectionUsageWarningIsRoaming,
                                                                    IsRoaming ? IsRoamingOptionYes : IsRoamingOptionNo
                                                                    );

                    query = query + isRoaming;
                }
                //Make NOCASE when date is saved as string
                query = query + " COLLATE NOCASE";
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return query;
        }

        /// <summary>
        /// Reads LAST_WARNING for the filters given; when several rows match, the value of the last
        /// row read is kept. Returns true whenever any row matches, even if its value is 0. It
        /// returns false with usageSize 0 when none match or when an exception occurs, which is
        /// logged at Info level only.
        /// </summary>
        public bool GetLastUsageWarning(EnumMediaType media, string startDate, string endDate, string ID, out long usageSize, bool isRoaming = false, string macAddress = "")
        {
            bool result = false;
            usageSize = 0;

            try
            {
                string query = CreateLastWarningQuery(media, startDate, endDate, ID, isRoaming, macAddress);

                _log.Info("Query for getting last warning: {0}", query);

                object rowString = new object();

                _sqlLiteDb.GetView(query, out rowString);

                DbDataReader dataReader = rowString as DbDataReader;

                if (dataReader.HasRows)
                {
                    var dataRows = dataReader.GetRows();

                    foreach (var row in dataRows)
                    {
                        usageSize = row.GetInt64(ConnectionUsageWarningLastWarning);
                    }

                    result = true;
                }
                else
                {
                    result = false;
                }

                dataReader.Close();
            }
            catch (Exception ex)
            {
                _log.Info("Failed getting Usage Warning data - Exception - {0}", ex);
                result = false;
                usageSize = 0;
            }

            return result;
        }

        /// <summary>
        /// Inserts a warning row with ID, cycle start and stop, LAST_WARNING and one media filter
        /// column. For Wi-Fi that column holds the lowercased MAC address, which is empty text when
        /// none is given. For mobile data it holds IsRoamingOptionYes or IsRoamingOptionNo. Other
        /// media types return false with nothing written.
        /// </summary>
        private bool InsertUsageWarning(EnumMediaType media, long alertSize, string startDate, string endDate, string NetworkID, bool IsRoaming = false, string macAddress = "")
        {
            //Make datetime
            string startDateTime = "datetime('" + EscapeSql(startDate) + "')";
            string endDateTime = "datetime('" + EscapeSql(endDate) + "')";

            string query = string.Empty;

            

            string filter = string.Empty;
            string filterValue = string.Empty;

            //WiFi
            if (media == EnumMediaType.WiFi)
            {
                if (!String.IsNullOrEmpty(macAddress))
                {
                    // Lowercasing here matches the lowercased MAC filters used by the lookup and
                    // update queries.
                    macAddress = macAddress.ToLower();
                }
                
                filter = ConnectionUsageWarningMacAddress;     //"MACADDRESSS"
                filterValue = macAddress;
            }
            //Mobile Broadband
            else if (media == EnumMediaType.MobileData)
            {

               
                filter = ConnectionUsageWarningIsRoaming;    //"IS_ROAMING"
                filterValue = IsRoaming ? IsRoamingOptionYes : IsRoamingOptionNo;
            }

            else
            {
                return false;
            }

            // filter supplies the column name and filterValue its quoted value, so one statement
            // serves both media types; alertSize is written inside quotes.
            query = string.Format("INSERT INTO {0} ({1}, {2}, {3},{4}, {5}) VALUES ('{6}', {7}, {8}, '{9}', '{10}')",
                                                                ConnectionUsageWarningTableName, ConnectionUsageWarningID, ConnectionUsageWarningStartTime, ConnectionUsageWarningStopTime,
                                                                ConnectionUsageWarningLastWarning, filter,
                                                                EscapeSql(NetworkID), startDateTime, endDateTime, alertSize, EscapeSql(filterValue));

            return ExecuteQuery(query);
        }

        #endregion

        /// <summary>
        /// Sums Wi-Fi usage for networkName over the current billing period. The empty MAC skips
        /// that filter, so all MAC addresses count, and isConnected is false, so the attempt in
        /// progress is included. Returns true only when rows are found; start and end come from
        /// GetBillingDate either way.
        /// </summary>
        public bool GetWiFiUsageData(string startDay, string networkName, out long totalBytes, out DateTime start, out DateTime end)
        {
            totalBytes = 0;

            if (GetBillingDate(startDay, out start, out end))
            {
                string startDate = MakeDateFormat(start);
                string endDate = MakeDateFormat(end);

                long bytesRecvd, bytesSent;
                if (GetWiFiSessionUsage(startDate, endDate, networkName, "", out totalBytes, out bytesRecvd, out bytesSent, false))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the period from GetBillingStartDate and GetBillingEndDate, treating a null or
        /// empty startDay as day 1. The initial values, now and one month later, are what the out
        /// parameters hold when an exception escapes those helpers and false is returned.
        /// </summary>
        public bool GetBillingDate(string startDay, out DateTime billingPeriodStart, out DateTime billingPeriodEnd)
        {
            billingPeriodStart = DateTime.Now;
            billingPeriodEnd = billingPeriodStart.AddMonths(1);

            try
            {
                if (string.IsNullOrEmpty(startDay))
                    startDay = "1";

                billingPeriodStart = GetBillingStartDate(startDay);
                billingPeriodEnd = GetBillingEndDate(billingPeriodStart);
            }
            catch (Exception ex)
            {
                _log.Error("Exception in GetBillingPeriodStartandEndDate");
                _log.Error(ex);
                return false;
            }

            return true;
        }

        // Do not use galroLor as it depends on tunnelsdeclibrary.
        private DateTime GetBillingStartDate(string startOfBillingPeriod)
        {
            // Returns midnight on the most recent occurrence of the billing day that is not later
            // than now. A day past the end of the current month is clamped to its last day. If the
            // resulting date is still ahead of now, it moves back by the length of the previous
            // month. With today the 10th, startDay 15 and a 31-day previous month, the 15th of
            // this month minus 31 days gives the 15th of last month.
            DateTime billingStartDate = new DateTime();
            try
            {
                // Get today's Date
                DateTime today = DateTime.Now;
                int year = today.Year;
                int month = today.Month;
                int day = 1;

                // On parse failure TryParse leaves day at 0, and the else branch uses the 1st,
                // which can never be ahead of now. A parsed 0 or negative day is not clamped, so
                // the DateTime constructor throws and the catch returns the current UTC time.
                if (int.TryParse(startOfBillingPeriod, out day))
                {
                    //Get the number of days in month
                    //If input day is greater than then no of days in month 
                    //then startDay will be assigned the last day in the month
                    int numOfDaysInMonth = DateTime.DaysInMonth(year, month);
                    if (day > numOfDaysInMonth)
                        day = numOfDaysInMonth;

                    // With above information construct the Billing Start Date.
                    billingStartDate = new DateTime(year, month, day);

                }
                else 
                {
                    billingStartDate = new DateTime(year, month, 1);
                }

                //If constructed Billing StartDate is greater than today's date 
                //i.e User has already started his/her account setup for the current month billing cycle,
                //then start date would be set to startdate - 1 month value.
                if (billingStartDate > today)
                {
                    // In January the month becomes 12 while the year stays the same; December has
                    // 31 days in every year, so the day count is unaffected.
                    if (month == 1)
                        month = 12;
                    else
                        month--;

                    int numDaysInMonth = DateTime.DaysInMonth(year, month);
                    // When the billing day does not exist in the previous month, the start is
                    // first moved to that month's last day number within the current month. With
                    // startDay 30, today the 10th of a 31-day month and a 28-day previous month,
                    // this gives the 28th of this month, and subtracting 28 days yields the 28th
                    // of last month.
                    if (day > numDaysInMonth)
                    {
                        day = numDaysInMonth;
                        //Update the date in billingStartDate to the actual date.
                        billingStartDate = new DateTime(billingStartDate.Year, billingStartDate.Month, day);
                    }

                    // Subtracting the previous month's length from a date in the current month
                    // lands on the same day number one month earlier.
                    billingStartDate = billingStartDate.Subtract(new TimeSpan(numDaysInMonth, 0, 0, 0, 0));
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception in getting start date. Assigning today as the billing cycle start date");
                _log.Error(ex);

                // The fallback is the current UTC time, time of day included, rather than a
                // midnight built from the local date as on the other paths.
                billingStartDate = DateTime.UtcNow;
            }

            return billingStartDate;
        }

        /// <summary>
        /// Ends the period after as many days as the start month has, at the last second of the
        /// final day. A start on the 15th of a 30-day month adds 29 days, giving the 14th of the
        /// next month at 23:59:59. A start on the 1st of a 31-day month gives the 31st at 23:59:59.
        /// </summary>
        private static DateTime GetBillingEndDate(DateTime billingPeriodStart)
        {
            // Get the number of days in applicable month.
            // If start month is Dec 01, then the days in December are calculated and same would be assigned
            // to EndDate.
            int numDaysInCurrentMonth = DateTime.DaysInMonth(billingPeriodStart.Year, billingPeriodStart.Month);
            int days = 0;

            days = numDaysInCurrentMonth - 1;

            // Construct the end date and set the time to end of day in that we have to add 23 hrs, 59 min and 59 secs
            DateTime billingEndDate = billingPeriodStart.AddDays(days);
            billingEndDate = billingEndDate.AddHours(23);
            billingEndDate = billingEndDate.AddMinutes(59);
            billingEndDate = billingEndDate.AddSeconds(59);
            return billingEndDate;
        }
                
        // Some drivers do not work with the date format saved into windows registry. It was initially assumed that the 
        // date format reported by windows would not change during the runtime of the lap. However, user could change the
        // system date format. Ex: changing from M/dd/yyyy to yyyy-MM-dd will cause all the user session billing reports to be
        // corrupted. In order to avoid such scenarios, the date format that driver can understand will be used. 

        // Some can accept into the following format:

        // YYYY-MM-DD hh:mm:ss  - App < - 2.2
        // YYYY-MM-DD hh:mm:ssZ - Apps >= - 2.2
        private string MakeDateFormat(DateTime date)
        {
            // The "u" pattern always gives yyyy-MM-dd HH:mm:ssZ in the invariant culture and does
            // not convert the time zone. Dropping the trailing Z leaves the shape that datetime()
            // in the queries accepts, with the digits of the DateTime passed in.
            string currentUTC = date.ToString("u");

            int zPosn = currentUTC.IndexOf('Z');

            // 'Z' is always the last character of the "u" output, so this check only guards
            // against it being absent.
            if (zPosn > 0)
            {
                currentUTC = currentUTC.Remove(zPosn);
            }

            return currentUTC;
        }

        #endregion
    }

    #region Venue Connect History

    /// <summary>
    /// Plain property bag describing one venue connection. The attribute marks this class for
    /// serialization; SerializableAttribute is not inherited, so the subclasses below carry no such
    /// mark of their own.
    /// </summary>
    [Serializable]
    public class VenueHistoryData : IVenueHistoryData
    {
        /// <summary>
        /// Leaves MediaType at the enum's default value; the subclasses use the other constructor
        /// to fix it.
        /// </summary>
        public VenueHistoryData()
        {
        }

        public VenueHistoryData(EnumMediaType mediaType)
        {
            MediaType = mediaType;
        }

        public int VenueID { get; set; }
        public EnumMediaType MediaType { get; set; }
        public int NetworkID { get; set; }
        public string DiscoveredVenueID { get; set; }
        public string DiscoveredVenueMSG { get; set; }
        public bool Favorite { get; set; }
        public bool WalledGarden { get; set; }
        public string AuthMethodCode { get; set; }
    }

    /// <summary>
    /// Fixes MediaType to Wi-Fi and fills Favorite, NetworkID and WalledGarden on the base as well
    /// as its own properties.
    /// </summary>
    public class WiFiVenueHistoryData : VenueHistoryData, IWiFiVenueHistoryData
    {
        public WiFiVenueHistoryData(string ssid, string accessPointMAC, long security, bool broadcast, bool favorite, int networkID, bool walledGarden)
            : base(EnumMediaType.WiFi)
        {
            Ssid = ssid;
            AccessPointMAC = accessPointMAC;
            Security = security;
            Broadcast = broadcast;
            Favorite = favorite;
            NetworkID = networkID;
            WalledGarden = walledGarden;
        }

        public string Ssid { get; set; }
        public string AccessPointMAC { get; set; }
        public long Security { get; set; }
        public bool Broadcast { get; set; }
    }

    /// <summary>
    /// Fixes MediaType to mobile data; the base properties other than MediaType keep their
    /// defaults.
    /// </summary>
    public class MBVenueHistoryData : VenueHistoryData, IMBVenueHistoryData
    {
        public MBVenueHistoryData(string apn, string networkNumber, string networkName)
            : base(EnumMediaType.MobileData)
        {
            APN = apn;
            NetworkNumber = networkNumber;
            NetworkName = networkName;
        }
        public string NetworkNumber { get; set; }
        public string NetworkName { get; set; }
        public string APN { get; set; }
    }

    /// <summary>
    /// Fixes MediaType to Ethernet and stores the network and domain names.
    /// </summary>
    public class EthernetVenueHistoryData : VenueHistoryData, IEthernetVenueHistoryData
    {
        public EthernetVenueHistoryData(string networkName, string domainName): base(EnumMediaType.Ethernet)
        {
            NetworkName = networkName;
            DomainName = domainName;
        }
        public string NetworkName { get; set; }
        public string DomainName { get; set; }
    }

    /// <summary>
    /// Fixes MediaType to DSL and stores the service name.
    /// </summary>
    public class DSLVenueHistoryData : VenueHistoryData, IDSLVenueHistoryData
    {
        public DSLVenueHistoryData(string serviceName) : base(EnumMediaType.DSL)
        {
            ServiceName = serviceName;
        }

        public string ServiceName { get; set; }
    }
    #endregion
}
