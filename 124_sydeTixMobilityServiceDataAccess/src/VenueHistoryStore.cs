/*
 * Records the networks (venues) a device has used, plus the history of each connection attempt and
 * session, in a relational store opened once as "MobilityDB". A caller's OpenMobileNetwork is
 * first turned into a venue record for its media type. That record is looked up by its media key,
 * and if it is missing it is inserted together with its VENUE row. Each attempt then adds a
 * VENUE_CONNECTION_HISTORY row. Session start, stop and byte counts go into
 * VENUE_CONNECTION_STATISTICS_HISTORY against the newest attempt of the given media, so
 * AddConnectionHistory has to run before StartSessionHistoryStats for the statistics to attach to
 * the current attempt. Readers join the tables per media into history lists, and all queries and
 * writes go through the one _sqlLiteDb handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.Data.SQLite;
using System.Data;
using sydeTix.Logger;
using sydeTix.DataStoreHelpers;
using sydeTix.EngineDefinitions;
using sydeTix.Constants;
using sydeTix.ConfigMgr;
using sydeTix.MB;

namespace sydeTix.MobilityServiceDataAccess
{

    /// <summary>
    /// Sealed implementation of IVenueHistoryStore. The constructor opens the store, and Dispose
    /// closes it through the factory's DataStore.
    /// </summary>
    public sealed class VenueHistoryStore : IVenueHistoryStore, IDisposable
    {


        #region Fields

        /// <summary>
        /// SQL text fragments that GetFavouriteNetworkList joins by plain concatenation. Each
        /// fragment carries its own surrounding spaces, so pieces can be placed side by side
        /// without adding separators.
        /// </summary>
        private const string selectCountClause = "select count(*) from ";
        private const string selectfromClause = "select * from ";
        private const string selectClause = "select ";
        private const string whereClause = " where ";
        private const string fromClause = " from ";
        private const string andClause = " and ";
        private const string quotes = "'";
        private const string equalString = " = ";
        private const string paramString = " ? ";
        private const string insertCommand = "INSERT";
        private const string updateCommand = "UPDATE";
        private const string intoCommand = " INTO ";
        private const string commaSeparator = " , ";

        /// <summary>
        /// Table names. Each media table holds the media-specific key for a VENUE_ID that also
        /// appears in VENUE. The joins below link attempts to venues by VENUE_ID, and statistics to
        /// attempts by ATTEMPT_ID.
        /// </summary>
        internal const string VenueTableName = "VENUE";
        internal const string VenueWIFITable = "VENUE_WIFI";
        internal const string VenueEthernetTable = "VENUE_ETHERNET";
        internal const string VenueMobileDataTable = "VENUE_MOBILEDATA";
        internal const string VenueDSLTable = "VENUE_DSL";

        internal const string VenueConnectHistoryTableName = "VENUE_CONNECTION_HISTORY";
        internal const string VenueConnectStatisticsHistoryTableName = "VENUE_CONNECTION_STATISTICS_HISTORY";
        //--- Venue --- 
        internal const string VenueVenueID = "VENUE_ID";
        /// <summary>
        /// MEDIA_TYPE holds the integer value of EnumMediaType, which GetAddedAttemptID compares
        /// against when it picks the newest attempt of a media.
        /// </summary>
        internal const string VenueMediaType = "MEDIA_TYPE";
        internal const string VenueNetworkID = "NEP_ID"; // this is a NEP ID (DirNetworkID), not nwId
        internal const string VenueDiscoveredVenueID = "DISCOVERED_VENUE_ID";
        internal const string VenueDiscoveredVenueMSG = "DISCOVERED_VENUE_MSG";
        /// <summary>
        /// FAVORITE and WALLED_GARDEN are written as 0/1 integers through Convert.ToInt32 and read
        /// back as booleans.
        /// </summary>
        internal const string VenueFavorite = "FAVORITE";
        internal const string VenueWalledGarden = "WALLED_GARDEN";
        internal const string VenueAuthMethodCode = "AUTH_METHOD_CODE";

        //--- Venue WiFi --- 
        internal const string VenueWIFIVenueID = VenueVenueID;
        /// <summary>
        /// The WiFi key is SSID plus ACCESSPOINT_MAC. FormWIFIQuery compares the SSID with plain
        /// equality and the MAC through lower() on both sides.
        /// </summary>
        internal const string VenueWIFISSID = "SSID";
        internal const string VenueWIFIAccessPointMAC = "ACCESSPOINT_MAC";
        internal const string VenueWIFISecurity = "SECURITY";
        internal const string VenueWIFIBroadcast = "BROADCAST";

        //--- Venue Ethernet --- 
        internal const string VenueEthernetVenueID = VenueVenueID;
        /// <summary>
        /// The Ethernet network name is stored in the DEFAULT_GATEWAY_MAC column. Writers and
        /// readers both go through this constant, so the Ethernet key is the domain name plus this
        /// value.
        /// </summary>
        internal const string VenueEthernetNetworkName = "DEFAULT_GATEWAY_MAC";
        internal const string VenueEthernetDefaultGatewayIP = "DEFAULT_GATEWAY_IP";
        internal const string VenueEthernetDomainName = "DOMAIN_NAME";
        /// <summary>
        /// Domain names written for Ethernet networks that report no DNS suffix. The choice between
        /// them depends on whether the network is restricted or 802.1X.
        /// </summary>
        internal const string SecureEthernet = "Secure Ethernet";
        internal const string OpenEthernet = "Open Ethernet";

        //--- Venue MB --- 
        internal const string VenueMobileDataVenueID = VenueVenueID;
        /// <summary>
        /// The mobile data key is NETWORK_NAME plus APN, both compared lower-cased. NETWORK_NUMBER
        /// is stored but is not part of the lookup.
        /// </summary>
        internal const string VenueMobileDataAPN = "APN";
        internal const string VenueMobileDataNetworkNumber = "NETWORK_NUMBER";
        internal const string VenueMobileDataNetworkName = "NETWORK_NAME";

        //--- Venue DSL --- 
        internal const string VenueDSLVenueID = VenueVenueID;
        /// <summary>
        /// DSL venues are keyed only by SERVICE_NAME, which receives the network's NetworkName.
        /// </summary>
        internal const string VenueDSLServiceName = "SERVICE_NAME";

        //--- Venue Connection History --- 
        internal const string VenueConnectHistoryAttemptID = "ATTEMPT_ID";
        /// <summary>
        /// ATTEMPT_ID is not given in the insert. GetAddedAttemptID reads the newest one back as
        /// max(ATTEMPT_ID), and the statistics table reuses that value as its key.
        /// </summary>
        internal const string VenueConnectHistoryVenueID = VenueVenueID;
        internal const string VenueConnectHistoryAttemptTime = "ATTEMPT_TIME";       
        /// <summary>
        /// The two count methods split attempts by RESULT_CODE: 1 counts as a success and 0 as a
        /// failure.
        /// </summary>
        internal const string VenueConnectHistoryResultCode = "RESULT_CODE";        
        /// <summary>
        /// The attempt insert in this class writes no value for PREFERRED_NETWORK_RANK.
        /// </summary>
        internal const string VenueConnectHistoryPreferredNetworkRank = "PREFERRED_NETWORK_RANK";      
        internal const string VenueConnectHistorySignalStrength = "SIGNAL_STRENGTH";
        internal const string VenueConnectHistoryConnectionStatusCode = "CONNECTION_STATUS_CODE";
        internal const string VenueConnectHistoryRtnStatus = "RTN_STATUS";
        internal const string VenueConnectHistoryCredStatus = "CRED_STATUS";        

        //--- Venue Connection History Statistics --- 
        internal const string VenueConnectionStatHistoryAttemptID = "ATTEMPT_ID";
        /// <summary>
        /// Start and stop times are written through SQLite's datetime( ? ) and read back through
        /// DateTime() as text. The readers then treat that text as UTC when they call ToLocalTime.
        /// </summary>
        internal const string VenueConnectionStatHistoryStartTime = "SESSION_START_TIME";
        internal const string VenueConnectionStatHistoryStopTime = "SESSION_STOP_TIME";     
        internal const string VenueConnectionStatHistoryBytesSent = "BYTES_SENT";       
        internal const string VenueConnectionStatHistoryBytesRecvd = "BYTES_RECVD";
        /// <summary>
        /// UpdateInSessionHistoryStats writes TOTAL_BYTES_TRANSMITTED as sent plus received.
        /// GetCurrentSessionStats recomputes the total from the two count columns instead of
        /// reading this one.
        /// </summary>
        internal const string VenueConnectionStatHistoryTotalBytesTransmitted = "TOTAL_BYTES_TRANSMITTED";

        /// <summary>
        /// The factory that created the store; Dispose closes the store through it.
        /// </summary>
        IDataStoreFactory _dataFactory;
        /// <summary>
        /// The opened store as IRelationalDB. Every query, transaction and reader in the class uses
        /// this one handle.
        /// </summary>
        IRelationalDB _sqlLiteDb;
        IAppLog _log;

        #endregion //Fields

        #region Constructor

        /// <summary>
        /// Opens "MobilityDB" read-write at construction, so the instance can be queried at once.
        /// The as cast leaves _sqlLiteDb null when the created store does not implement
        /// IRelationalDB.
        /// </summary>
        public VenueHistoryStore()
        {
            _log = new AppLog(string.Empty, true);
            _dataFactory = new DataStoreFactory();
            IDataStore ds = _dataFactory.CreateStore("MobilityDB");
            ds.Open(accessType.ReadWrite);
            _sqlLiteDb = ds as IRelationalDB;
        }

        #endregion //Constructor

        #region IDisposable Members
        /// <summary>
        /// Closes the factory's DataStore when a factory exists. _dataFactory and _sqlLiteDb keep
        /// their references afterwards.
        /// </summary>
        public void Dispose()
        {
           if (_dataFactory != null)
            {
                _dataFactory.DataStore.Close(); 
            }
        }

        #endregion


        #region Local Queries

        /// <summary>
        /// Looks up a mobile-data venue by network name and APN. The two values are passed in the
        /// order of the ? placeholders in FormMobileDataQuery, so swapping them would compare each
        /// against the other's column. Returns null when no row matches.
        /// </summary>
        private IVenueHistoryData FindMBVenueHistory(string networkName, string apnName)
        {
            IVenueHistoryData vData = null;
            string sqlString = FormMobileDataQuery(networkName, apnName);
            vData = LocalFind(VenueMobileDataTable, sqlString, networkName, apnName);
            return vData;
        }

        /// <summary>
        /// WiFi lookup. The MAC goes through lower() on both sides, so "AA:BB" and "aa:bb" find the
        /// same venue, while the SSID uses plain equality.
        /// </summary>
        private IVenueHistoryData FindBySSID(string ssid, string apMAC)
        {
            IVenueHistoryData vData = null;
            string sqlString = FormWIFIQuery();
            vData = LocalFind(VenueWIFITable, sqlString, ssid, apMAC);
            return vData;
        }

        /// <summary>
        /// Ethernet lookup by domain suffix and by the value stored in DEFAULT_GATEWAY_MAC, bound
        /// in that order and both compared lower-cased.
        /// </summary>
        private IVenueHistoryData FindByDomain(string domainSuffix, string networkName)
        {
            IVenueHistoryData vData = null;
            string sqlString = FormEthernetQuery(domainSuffix, networkName);
            vData = LocalFind(VenueEthernetTable, sqlString, domainSuffix, networkName);
            return vData;
        }

        /// <summary>
        /// DSL lookup by service name alone, compared lower-cased.
        /// </summary>
        private IVenueHistoryData FindByServiceName(string serviceName)
        {
            IVenueHistoryData vData = null;
            string sqlString = FormDSLQuery(serviceName);
            vData = LocalFind(VenueDSLTable, sqlString, serviceName);
            return vData;
        }

        #endregion		// Private Functions

        #region Local Adds

        /// <summary>
        /// Writes one attempt row for an existing venue. A venueID of 0, which AddVenue returns
        /// when no venue could be found or stored, writes nothing and returns false. The attempt
        /// time is bound to the single ? inside datetime( ? ), while the other values are formatted
        /// into the text. For example, venue 7 with result 1 and signal strength 60 gives VALUES
        /// (7, datetime( ? ), '1','60', ...). Returns true only after the commit succeeds.
        /// </summary>
        private bool AddConnectionHistory(int venueID, OpenMobileNetwork network, string startTime, int resultCode, int connectionStatusCode, int rtnStatus, int credStatus)
        {
            bool retVal = false;

            if (venueID != 0)
            {
                string sqlString = string.Format(
               "INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}, {7}) VALUES ({8}, {9}, '{10}', '{11}','{12}','{13}','{14}')",
               VenueConnectHistoryTableName, VenueVenueID, 
               VenueConnectHistoryAttemptTime, VenueConnectHistoryResultCode,
               VenueConnectHistorySignalStrength, VenueConnectHistoryConnectionStatusCode, VenueConnectHistoryRtnStatus, VenueConnectHistoryCredStatus,
               venueID.ToString(), "datetime( ? )", resultCode.ToString(),
               network.SignalStrength.ToString(), connectionStatusCode.ToString(), rtnStatus.ToString(), credStatus.ToString());


                try
                {
                    if (sqlString != null)
                    {
                        // The commit happens only if the insert succeeded. A failed insert rolls
                        // the transaction back, so it is not left open.
                        _sqlLiteDb.BeginTransaction();

                        if (_sqlLiteDb.ExecuteSQL(sqlString, startTime))
                        {
                            retVal = _sqlLiteDb.CommitTransaction();
                        }
                        else
                        {
                            _sqlLiteDb.RollbackTransaction();
                        }

                        sqlString = "";
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }           
            
            return retVal;
        }
        #endregion

        #region Public functions called from UM

        /// <summary>
        /// Counts the venue's attempts with RESULT_CODE 1. Venue 0 returns 0 without a query. For
        /// stored codes 1, 1, 0 the answer is 2. The scalar is turned into text and parsed, so a
        /// result that does not parse stays 0.
        /// </summary>
        public int GetSucessfulConnectionCount(int venueID)
        {
            int retVal = 0;
            if (venueID != 0)
            {
                object value;
                string str = "select count(*) from VENUE_CONNECTION_HISTORY where VENUE_ID =  ?  and RESULT_CODE = 1";
                _sqlLiteDb.GetSingleItem(str, out value, venueID);         

                 string counter = value.ToString();
                 int.TryParse(counter, out retVal);
            }
           
            return retVal;
        }

        /// <summary>
        /// Counts RESULT_CODE 0 rows; for codes 1, 1, 0 it gives 1. Rows with any other code are
        /// counted by neither this method nor the success count.
        /// </summary>
        public int GetFailedConnectionCount(int venueID)
        {
            int retVal = 0;
            if (venueID != 0)
            {
                object value;
                string str = "select count(*) from VENUE_CONNECTION_HISTORY where VENUE_ID =  ?  and RESULT_CODE = 0";
                _sqlLiteDb.GetSingleItem(str, out value, venueID);

                 string counter = value.ToString();
                 int.TryParse(counter, out retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Returns the distinct SSIDs of WiFi venues whose VENUE row has FAVORITE = 1. AddVenue
        /// stores every new venue with Favorite true. The list is empty when the view yields no
        /// reader.
        /// </summary>
        public List<string> GetFavouriteNetworkList()
        {
            List<string> favNetwork = new List<string>();
            object obj= new object();
            string selectGetFavVenue = "select VENUE_ID from " + VenueTableName + " where " + VenueFavorite + equalString + "1";
           // Builds "select SSID from VENUE_WIFI where VENUE_ID in ( select VENUE_ID from VENUE
           // where FAVORITE = 1 ) GROUP BY SSID". The GROUP BY gives one entry per SSID when
           // several access points share that name.
           string str = selectClause + VenueWIFISSID + fromClause + VenueWIFITable + whereClause + VenueWIFIVenueID + " in ( " +  selectGetFavVenue + " ) GROUP BY SSID";
           _sqlLiteDb.GetView(str, out obj);
           if (obj != null)
           {
                DbDataReader dr = obj as DbDataReader;
                if (dr != null)
                {
                    foreach (DbDataRecordHelper row in dr.GetRows())
                    {
                        string ssid = row.GetString(VenueWIFISSID);
                        favNetwork.Add(ssid);
                        _log.Info("Favourite Network found,SSID = {0}",ssid);
                    }
                    dr.Close();
                }
            }
           return favNetwork;
        }

        /// <summary>
        /// Returns the VENUE_ID for the network. An existing venue is reused when its per-media key
        /// matches; otherwise a new venue is inserted. Returns 0 when the network cannot be
        /// translated or its new venue is not stored.
        /// </summary>
        private int AddVenue(OpenMobileNetwork network)
        {
            IVenueHistoryData vData = null;
            int venueID = 0;
            if (TranslateNetworkVenueData(network, out vData))
            {
                IVenueHistoryData ld = null;
                // Each media record is looked up by its own key. A record of any other type leaves
                // ld null and goes to InternalAddUpdate, which rolls back and returns false, so
                // such networks end with venue 0 and no history row.
                if (vData is IWiFiVenueHistoryData)
                {
                    IWiFiVenueHistoryData wvd = vData as IWiFiVenueHistoryData;
                    ld = FindBySSID(wvd.Ssid, wvd.AccessPointMAC);
                }
                else if (vData is IEthernetVenueHistoryData)
                {
                    IEthernetVenueHistoryData evd = vData as IEthernetVenueHistoryData;
                    ld = FindByDomain(evd.DomainName, evd.NetworkName);
                }
                else if (vData is IMBVenueHistoryData)
                {
                    IMBVenueHistoryData mbd = vData as IMBVenueHistoryData;
                    ld = FindMBVenueHistory(mbd.NetworkName, mbd.APN);
                }
                else if (vData is IDSLVenueHistoryData)
                {
                    IDSLVenueHistoryData dsld = vData as IDSLVenueHistoryData;
                    ld = FindByServiceName(dsld.ServiceName);
                }

                if (ld == null)
                {
                    // After a successful insert, the ID is read again as max(VENUE_ID), the same
                    // value InternalAddUpdate wrote into vData.VenueID. A failed insert leaves
                    // venueID at 0.
                    if (InternalAddUpdate(false, vData))
                        venueID = GetAddedVenueID();
                }
                else
                {
                    // A matching venue is reused, so repeated attempts on the same network share
                    // one VENUE_ID and add no VENUE row.
                    venueID = ld.VenueID;
                }
            }
            return venueID;
        }


        /// <summary>
        /// Builds the venue record for a network. It returns false only for a null network, because
        /// every media type, unsupported ones included, yields a record. The media-level fields set
        /// at the end apply to all branches.
        /// </summary>
        private bool TranslateNetworkVenueData(OpenMobileNetwork network, out IVenueHistoryData vData)
        {
            vData = null;
            if (network != null)
            {
                if (network.MediaType == EnumMediaType.WiFi)
                {
                    // WiFi uses the network's name as the SSID and MacAdress as the access point
                    // MAC. The WiFiNetwork object supplies the security type.
                    NetworkStructs.WiFiNetwork omWiFiNetwork = network.Network as NetworkStructs.WiFiNetwork;
                    WiFiVenueHistoryData wiFiData = new WiFiVenueHistoryData(
                                network.NetworkName, network.MacAdress, omWiFiNetwork.SecurityType, true, true, network.DirNetworkID, network.IsWalledGardenNetwork);
                    vData = wiFiData;
                }
                else if (network.MediaType == EnumMediaType.MobileData)
                {
                    string apnName = string.Empty;
                    NetworkStructs.MBNetwork mbNetwork = network.Network as NetworkStructs.MBNetwork;
                    // The APN starts from the mobile network. A null APN becomes empty text, so
                    // the lookup and the insert still have a value to bind.
                    if (mbNetwork.APN != null)
                    {
                        apnName = mbNetwork.APN;
                    }
                  
                    ApnInfo apnInfo = new ApnInfo(); 
                    string imsi = MBHelper.Instance.GetCurrentDeviceSubscriberID();
                    string mccmnc = string.Empty;
                    // Only the first six characters of the subscriber ID form the config key:
                    // "310260123456789" gives "310260". A null or shorter ID leaves the key empty,
                    // and the length check then skips the config lookup.
                    if (imsi != null && imsi.Length >= 6)
                        mccmnc = imsi.Substring(0, 6);
                    if (mccmnc.Length == 6 && ConfigManager.ConfigManagerInstance.GetUserDefinedAPNInfo(mccmnc, ref apnInfo))
                    {
                        // A non-empty user-defined APN replaces the network's APN. Mobile-data
                        // venue matching and storage therefore follow the configured APN.
                        if (!string.IsNullOrEmpty(apnInfo.AccessPointName))
                            apnName = apnInfo.AccessPointName;
                    }
                    MBVenueHistoryData mbData = new MBVenueHistoryData(apnName, mbNetwork.NetworkNumber, mbNetwork.NetworkName);
                    vData = mbData;
                }
                else if (network.MediaType == EnumMediaType.Ethernet)
                {
                    NetworkStructs.EthernetNetwork enetNetwork = network.Network as NetworkStructs.EthernetNetwork;
                    string domainSuffix = string.Empty;
                    // The domain is chosen in order. A DNS suffix wins; without one, restricted or
                    // 802.1X networks get "Secure Ethernet" and all others "Open Ethernet".
                    // Unsuffixed networks are then told apart only by network name.
                    if (!string.IsNullOrEmpty(enetNetwork.DNSSuffix))
                    {
                        domainSuffix = enetNetwork.DNSSuffix;
                    }
                    else if (enetNetwork.IsRestrictedNetwork || enetNetwork.Is8021x)
                    {
                        domainSuffix = SecureEthernet;
                    }
                    else
                    {
                        domainSuffix = OpenEthernet;
                    }
                    EthernetVenueHistoryData enetData = new EthernetVenueHistoryData(enetNetwork.NetworkName, domainSuffix);
                    vData = enetData;
                }
                else if (network.MediaType == EnumMediaType.DSL)
                {
                    DSLVenueHistoryData dslData = new DSLVenueHistoryData(network.NetworkName);// use nep name instead of dsl network name
                    vData = dslData;
                }
                else
                {
                    // Other media get a plain VenueHistoryData. It matches no media table, so it
                    // is never found by AddVenue and never stored.
                    vData = new VenueHistoryData();
                }

                // These fields are set on every record. Favorite is always true, so each venue
                // inserted through AddVenue counts as a favourite.
                vData.MediaType = network.MediaType;
                vData.NetworkID = network.DirNetworkID;
                vData.Favorite = true;
            }
            return vData != null;
        }

        /// <summary>
        /// Only WiFi networks are looked up, by name and MAC. Other media, or a null network,
        /// return false with vData null. On a hit, the stored walled-garden flag is copied onto the
        /// passed network object.
        /// </summary>
        public bool GetVenueDataForNetwork(OpenMobileNetwork omnetwork, out IVenueHistoryData vData)
        {
            vData = null;

            if (omnetwork != null && omnetwork.MediaType == EnumMediaType.WiFi)
                 vData = FindBySSID(omnetwork.NetworkName, omnetwork.MacAdress);
             
            if (vData != null)
            {
                omnetwork.IsWalledGardenNetwork = vData.WalledGarden;
            }
            return vData != null;
        }

        /// <summary>
        /// Reports only the venue ID found by GetVenueDataForNetwork, and leaves venueID at 0 when
        /// nothing is found. It reads only; unlike AddVenue it never inserts.
        /// </summary>
        public bool GetVenueIDForNetwork(OpenMobileNetwork omnetwork, out int venueID)
        {
            bool retVal = false;
            venueID = 0;

            IVenueHistoryData vData = null;

            if (GetVenueDataForNetwork(omnetwork, out vData))
            {
                retVal = true;
                venueID = vData.VenueID;
            }

            return retVal;
        }
        /// <summary>
        /// Writes byte counts onto the statistics row of the newest attempt for the media. With
        /// 1000 sent and 2500 received, the SET clause is BYTES_RECVD='2500', BYTES_SENT=1000 ,
        /// TOTAL_BYTES_TRANSMITTED=3500. An attempt ID of 0 returns false. Unlike the other
        /// writers, it checks BeginTransaction and skips the query when that fails.
        /// </summary>
        public bool UpdateInSessionHistoryStats(long bytesSent, long bytesRecvd, EnumMediaType media)
        {
            int attemptID = 0;
            bool retVal = false;
            attemptID = GetAddedAttemptID(media);
            if (attemptID != 0)
            {
                string setClause = string.Format(" set {0}='{1}', {2}={3} , {4}={5}", VenueConnectionStatHistoryBytesRecvd, bytesRecvd, VenueConnectionStatHistoryBytesSent, bytesSent
                    , VenueConnectionStatHistoryTotalBytesTransmitted, (bytesRecvd + bytesSent));
                // This local whereClause hides the class constant of the same name within this
                // method.
                string whereClause = string.Format(" where {0}='{1}'", VenueConnectionStatHistoryAttemptID, attemptID);
                string sqlString = "update " + VenueConnectStatisticsHistoryTableName + setClause + whereClause;
                try
                {
                    if (sqlString != null)
                    {
                        retVal = _sqlLiteDb.BeginTransaction();
                        if (retVal)
                        {
                            if (_sqlLiteDb.ExecuteSQL(sqlString))
                            {
                                retVal = _sqlLiteDb.CommitTransaction();
                            }
                            else
                            {
                                _sqlLiteDb.RollbackTransaction();
                                retVal = false;
                            }
                        }
                        else
                        {
                            _log.Info("Begin transaction failed. Query not executed: {0}", sqlString);
                        }
                        sqlString = "";
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }
            return retVal;
            
        }

        /// <summary>
        /// Sets SESSION_STOP_TIME on the statistics row of the newest attempt for the media,
        /// binding the given time into datetime( ? ). An empty stop time returns false at once, and
        /// a null network is logged and returns false. The network is only null-checked; the row is
        /// chosen by media alone.
        /// </summary>
        private bool StopCurrentConnectionHistory(OpenMobileNetwork network, string sessionStopTime, EnumMediaType media)
        {
            bool retVal = false;
            try
            {
                int attemptID = 0;

                if (string.IsNullOrEmpty(sessionStopTime))
                {
                    return false;
                }
                if (network != null)
                {
                    attemptID = GetAddedAttemptID(media);
                    if (attemptID != 0)
                    {
                        string columnValue = "datetime( ? )";
                        string setClause = string.Format(" set {0}={1}", VenueConnectionStatHistoryStopTime, columnValue);
                        string whereClause = string.Format(" where {0}='{1}'", VenueConnectionStatHistoryAttemptID, attemptID);
                        string sqlString = "update " + VenueConnectStatisticsHistoryTableName + setClause + whereClause;
                        try
                        {
                            if (sqlString != null)
                            {
                                _sqlLiteDb.BeginTransaction();
                                if (_sqlLiteDb.ExecuteSQL(sqlString, sessionStopTime))
                                {
                                    retVal = _sqlLiteDb.CommitTransaction();
                                }
                                else
                                {
                                    _sqlLiteDb.RollbackTransaction();
                                }
                                sqlString = "";
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Error(ex);
                        }
                    }
                }
                else
                {
                    _log.Error("Received null network object.");
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                _log.Error("Failed to add StopSession history statistics");
            }
            return retVal;
        }

        /// <summary>
        /// Public entry for ending a session; it returns StopCurrentConnectionHistory's result
        /// unchanged.
        /// </summary>
        public bool StopSessionHistoryStats(OpenMobileNetwork network, string sessionStopTime, EnumMediaType media)
        {
            bool retVal = false;
            retVal = StopCurrentConnectionHistory(network, sessionStopTime, media);

            return retVal;

        }

        /// <summary>
        /// Reads the statistics row of the newest attempt for the named media. The name is matched
        /// case-insensitively, so "WiFi" and "wifi" both map to WiFi. Unknown or empty text stays
        /// Undefined and still selects by that numeric media type. A default ConnectionHistory
        /// comes back when no attempt exists or an exception is logged.
        /// </summary>
        public ConnectionHistory GetCurrentSessionStats(string connectedMedia)
        {
            ConnectionHistory connectStats = new ConnectionHistory();
            EnumMediaType connectedMediaType = EnumMediaType.Undefined;

            try
            {
                if (!string.IsNullOrEmpty(connectedMedia))
                {
                    switch (connectedMedia.ToLower())
                    {
                        case "wifi":
                            connectedMediaType = EnumMediaType.WiFi;
                            break;
                        case "ethernet":
                            connectedMediaType = EnumMediaType.Ethernet;
                            break;
                        case "mobiledata":
                            connectedMediaType = EnumMediaType.MobileData;
                            break;
                        case "dial":
                            connectedMediaType = EnumMediaType.Dial;
                            break;
                        case "dsl":
                            connectedMediaType = EnumMediaType.DSL;
                            break;
                    }
                }
                int attemptID = GetAddedAttemptID(connectedMediaType);
                if (attemptID != 0)
                {
                    // The start time is wrapped in DateTime() and aliased sessionStartTime, so it
                    // comes back as text that Convert.ToDateTime can parse.
                    string selectClause = string.Format(" SELECT DateTime({0}) as sessionStartTime,{1} ,{2} FROM {3}", VenueConnectionStatHistoryStartTime, VenueConnectionStatHistoryBytesSent, VenueConnectionStatHistoryBytesRecvd, VenueConnectStatisticsHistoryTableName);
                    string whereClause = string.Format(" where {0}='{1}'", VenueConnectionStatHistoryAttemptID, attemptID);
                    string sqlString = selectClause + " " + whereClause;
                    object obj = new object();
                    _sqlLiteDb.GetView(sqlString, out obj);
                    DbDataReader dr = obj as DbDataReader;

                    foreach (DbDataRecordHelper row in dr.GetRows())
                    {
                        string bytesRecvd = row.GetString(VenueConnectionStatHistoryBytesRecvd);
                        long ibytesRecvd = 0;
                        // Counts arrive as text. An unparsable value leaves that field as it was
                        // and adds 0 to the total computed below.
                        if (Int64.TryParse(bytesRecvd, out ibytesRecvd))
                        {
                            connectStats.BytesRecvd = ibytesRecvd;
                        }
                        string bytesSent = row.GetString(VenueConnectionStatHistoryBytesSent);
                        long ibytesSent = 0;
                        if (Int64.TryParse(bytesSent, out ibytesSent))
                        {
                            connectStats.BytesSent = ibytesSent;
                        }
                        string sessionStartTime = row.GetString("sessionStartTime");
                        if (!string.IsNullOrEmpty(sessionStartTime))
                        {
                            // Convert.ToDateTime yields a value of unspecified kind, which
                            // ToLocalTime treats as UTC. A stored 12:00:00 therefore shows as
                            // 12:00 UTC expressed in local time.
                            connectStats.StartTime = Convert.ToDateTime(sessionStartTime).ToLocalTime();
                        }
                        // The total is recomputed from the two parsed counts. EndTime null marks
                        // the session as still running. If several rows match, the last one read
                        // wins.
                        connectStats.TotalBytesSentRecvd = ibytesRecvd + ibytesSent;
                        connectStats.Media = connectedMediaType;
                        connectStats.EndTime = null;
                    }
                    dr.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Info("Exception - {0}", ex.ToString());
            }
            return connectStats;
        }

        /// <summary>
        /// Appends history from all four media to the caller's list. It then orders the whole list,
        /// including entries it already held, by StartTime descending, by sorting ascending and
        /// then reversing. Each helper catches its own errors, so one failing media does not stop
        /// the others. List.Sort is not stable, so equal start times have no fixed order.
        /// </summary>
        public void GetConnectionHistory(ref List<ConnectionHistory> connectionHistory)
        {
            GetMBConnectionHistory(ref  connectionHistory);
            GetWifiConnectionHistory(ref connectionHistory);
            GetEnetConnectionHistory(ref connectionHistory);
            GetDSLConnectionHistory(ref connectionHistory);

            if (connectionHistory != null && connectionHistory.Count > 0)
            {             
                connectionHistory.Sort((ConnectionHistory c1, ConnectionHistory c2) =>
                {
                    return c1.StartTime.CompareTo(c2.StartTime);
                }
                );
                connectionHistory.Reverse();
            }
                        
        }

        /// <summary>
        /// Joins mobile-data venues to their attempts and statistics. Only attempts that have a
        /// statistics row appear, one entry per row. Rows collect in a local list that is appended
        /// after the loop, so an exception midway adds none of this media's rows. Returns true only
        /// when rows were read.
        /// </summary>
        private bool GetMBConnectionHistory(ref List<ConnectionHistory> connectionHistory)
        {
            bool retVal = false;    
            List<ConnectionHistory> connectionHistoryList = new List<ConnectionHistory>();
            try
            {               
                StringBuilder selectQuery = new StringBuilder();                
                selectQuery.Append("SELECT mdvenue.APN, mdvenue.NETWORK_NAME, ").
                    Append(" DateTime(stat.SESSION_START_TIME) as sessionStartTime, DateTime(stat.SESSION_STOP_TIME) as sessionEndTime, stat.BYTES_SENT, stat.BYTES_RECVD, stat.TOTAL_BYTES_TRANSMITTED").
                    Append(" FROM VENUE_MOBILEDATA mdvenue, VENUE_CONNECTION_STATISTICS_HISTORY stat,VENUE_CONNECTION_HISTORY vch ").
                    Append(" WHERE stat.ATTEMPT_ID  = vch.ATTEMPT_ID AND mdvenue.VENUE_ID = vch.VENUE_ID");

                string strSQLSelect = selectQuery.ToString();
                object obj = null;
                _sqlLiteDb.GetView(strSQLSelect, out obj);               
                DbDataReader dr = obj as DbDataReader;
                if (dr.HasRows)
                {
                    foreach (DbDataRecordHelper row in dr.GetRows())
                    {                      
                        MBConnectionHistory wifiHistory = new MBConnectionHistory();
                        wifiHistory.APN = row.GetString(VenueMobileDataAPN);
                        wifiHistory.BytesRecvd = row.GetInt64(VenueConnectionStatHistoryBytesRecvd);
                        wifiHistory.BytesSent = row.GetInt64(VenueConnectionStatHistoryBytesSent);
                        // A null stop time means the session never received a stop call, so
                        // EndTime stays null.
                        string stopTime = row.GetString("sessionEndTime");
                        if (!string.IsNullOrEmpty(stopTime))
                        {
                            wifiHistory.EndTime = Convert.ToDateTime(stopTime).ToLocalTime();
                        }
                        else
                        {
                            wifiHistory.EndTime = null;
                        }                        
                        wifiHistory.NetworkName = row.GetString(VenueMobileDataNetworkName);
                        string startTime = row.GetString("sessionStartTime");
                        if (!string.IsNullOrEmpty(startTime))
                        {
                            wifiHistory.StartTime = Convert.ToDateTime(startTime).ToLocalTime();
                        }
                        wifiHistory.TotalBytesSentRecvd = row.GetInt64(VenueConnectionStatHistoryTotalBytesTransmitted);
                        connectionHistoryList.Add(wifiHistory);
                    }
                    connectionHistory.AddRange(connectionHistoryList);
                    retVal = true;
                }
                dr.Close();
               
            }
            catch (Exception ex)
            {
                _log.Info("Failed getting MB connection history - Exception - {0}", ex.Message);
            }
            return retVal;
        }


        /// <summary>
        /// Same join and the same all-or-nothing append as the mobile-data reader, carrying SSID
        /// and access point MAC for each WiFi session.
        /// </summary>
        private bool GetWifiConnectionHistory(ref List<ConnectionHistory> connectionHistory)
        {
            bool retVal = false;
            List<ConnectionHistory> connectionHistoryList = new List<ConnectionHistory>();
            try
            {               
                StringBuilder selectQuery = new StringBuilder();               
                selectQuery.Append("SELECT wifivenue.SSID, wifivenue.ACCESSPOINT_MAC, ").
                    Append(" DateTime(stat.SESSION_START_TIME) as sessionStartTime, DateTime(stat.SESSION_STOP_TIME) as sessionEndTime, stat.BYTES_SENT, stat.BYTES_RECVD, stat.TOTAL_BYTES_TRANSMITTED").
                    Append(" FROM VENUE_WIFI wifivenue, VENUE_CONNECTION_STATISTICS_HISTORY stat,VENUE_CONNECTION_HISTORY vch ").
                    Append(" WHERE stat.ATTEMPT_ID  = vch.ATTEMPT_ID AND wifivenue.VENUE_ID = vch.VENUE_ID");

                string strSQLSelect = selectQuery.ToString();
                object obj = null;              
                _sqlLiteDb.GetView(strSQLSelect, out obj);               
                DbDataReader dr = obj as DbDataReader;

                if (dr.HasRows)
                {
                    foreach (DbDataRecordHelper row in dr.GetRows())
                    {                      
                        WifiConnectionHistory wifiHistory = new WifiConnectionHistory();
                        wifiHistory.SSID = row.GetString(VenueWIFISSID);
                        wifiHistory.BytesRecvd = row.GetInt64(VenueConnectionStatHistoryBytesRecvd);
                        wifiHistory.BytesSent = row.GetInt64(VenueConnectionStatHistoryBytesSent);
                        string stopTime = row.GetString("sessionEndTime");
                        if (!string.IsNullOrEmpty(stopTime))
                        {
                            wifiHistory.EndTime = Convert.ToDateTime(stopTime).ToLocalTime();
                        }
                        else
                        {
                            wifiHistory.EndTime = null;
                        }                        
                        wifiHistory.AccessPointMAC = row.GetString(VenueWIFIAccessPointMAC);
                        string startTime = row.GetString("sessionStartTime");
                        if (!string.IsNullOrEmpty(startTime))
                        {
                            wifiHistory.StartTime = Convert.ToDateTime(startTime).ToLocalTime();
                        }
                        wifiHistory.TotalBytesSentRecvd = row.GetInt64(VenueConnectionStatHistoryTotalBytesTransmitted);
                        connectionHistoryList.Add(wifiHistory);
                    }
                    connectionHistory.AddRange(connectionHistoryList);
                    retVal = true;
                }
                dr.Close();
               
            }
            catch (Exception ex)
            {
                _log.Info("Failed getting Wifi connection history - Exception - {0}", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Lists every attempt for the network's SSID, newest first, from the attempt table alone.
        /// Failed attempts and attempts with no session therefore appear too. The SSID is bound to
        /// the single ? and matches all access points sharing that name. Results are appended to
        /// the caller's list, and true is returned only when rows were read.
        /// </summary>
        public bool GetRecentWifiConnectionHistory(OpenMobileNetwork omNetwork, List<RecentWiFiConnectionHistory> connectionHistory)
        {
            bool retVal = false;
            List<RecentWiFiConnectionHistory> connectionHistoryList = new List<RecentWiFiConnectionHistory>();

            try
            {               
                StringBuilder selectQuery = new StringBuilder();
                string strClauseSSID = " AND wifiVenue.SSID = ? ";

                selectQuery.Append("SELECT wifivenue.SSID, wifivenue.ACCESSPOINT_MAC, ").
                    Append(" DateTime(ATTEMPT_TIME) as connectionTime, vch.RESULT_CODE,vch.CONNECTION_STATUS_CODE,vch.RTN_STATUS, vch.CRED_STATUS").
                    Append(" FROM VENUE_WIFI wifivenue,VENUE_CONNECTION_HISTORY vch ").
                    Append(" WHERE wifivenue.VENUE_ID = vch.VENUE_ID").
                    Append(strClauseSSID).Append(" ORDER BY connectionTime DESC");

                string strSQLSelect = selectQuery.ToString();
                object obj= new object();
               _sqlLiteDb.GetView(strSQLSelect, out obj, omNetwork.NetworkName);
                DbDataReader dr = obj as DbDataReader;
                if (dr.HasRows)
                {
                   // Walks the reader with its own enumerator and wraps each record in a
                   // DbDataRecordHelper, the same row type the other readers get from GetRows.
                   IEnumerator wifiHistoryEnum = dr.GetEnumerator();
                    while (wifiHistoryEnum.MoveNext())
                    {
                        DbDataRecordHelper row = new DbDataRecordHelper(wifiHistoryEnum.Current);
                        RecentWiFiConnectionHistory wifiHistory = new RecentWiFiConnectionHistory();
                        wifiHistory.SSID = row.GetString(VenueWIFISSID);
                        // ConnectionStatus takes RESULT_CODE, the same code the two count methods
                        // split on 1 and 0.
                        wifiHistory.ConnectionStatus = row.GetInt32(VenueConnectHistoryResultCode);
                        wifiHistory.ConnectionStatusCode = row.GetInt32(VenueConnectHistoryConnectionStatusCode);
                        wifiHistory.RTNStatus = row.GetInt32(VenueConnectHistoryRtnStatus);
                        wifiHistory.CredStatus = row.GetInt32(VenueConnectHistoryCredStatus);     
                        wifiHistory.AccessPointMAC = row.GetString(VenueWIFIAccessPointMAC);
                        string strConnectionTime = row.GetString("connectionTime");
                        if (!string.IsNullOrEmpty(strConnectionTime))
                        {
                            // Attempt times stored from UTC text are converted to local time here,
                            // as in the session readers.
                            wifiHistory.ConnectionTime = Convert.ToDateTime(strConnectionTime).ToLocalTime();
                        }
                        connectionHistoryList.Add(wifiHistory);
                    }
                    connectionHistory.AddRange(connectionHistoryList);
                    retVal = true;
                }
                dr.Close();
              
            }
            catch (Exception ex)
            {
                _log.Info("Failed getting Recent Wifi connection history - Exception - {0}", ex);
            }
            return retVal;

        }

        /// <summary>
        /// DSL history keyed by service name, with the same three-table join and the same
        /// all-or-nothing append per media as the other readers.
        /// </summary>
        private bool GetDSLConnectionHistory(ref List<ConnectionHistory> connectionHistory)
        {
            bool retVal = false;
            try
            {
                List<ConnectionHistory> connectionHistoryList = new List<ConnectionHistory>();                
                StringBuilder selectQuery = new StringBuilder();
                selectQuery.Append("SELECT dslvenue.SERVICE_NAME, ").
                    Append(" DateTime(stat.SESSION_START_TIME) as sessionStartTime, DateTime(stat.SESSION_STOP_TIME) as sessionEndTime, stat.BYTES_SENT, stat.BYTES_RECVD, stat.TOTAL_BYTES_TRANSMITTED").
                    Append(" FROM VENUE_DSL dslvenue, VENUE_CONNECTION_STATISTICS_HISTORY stat, VENUE_CONNECTION_HISTORY vch ").
                    Append(" WHERE stat.ATTEMPT_ID  = vch.ATTEMPT_ID AND dslvenue.VENUE_ID = vch.VENUE_ID");

                string strSQLSelect = selectQuery.ToString();
                object obj = null;
                _sqlLiteDb.GetView(strSQLSelect, out obj);               
                DbDataReader dr = obj as DbDataReader;
                if (dr.HasRows)
                {
                    foreach (DbDataRecordHelper row in dr.GetRows())
                    {                       
                        DSLConnectionHistory DSLHistory = new DSLConnectionHistory();
                        DSLHistory.ServiceName = row.GetString(VenueDSLServiceName);
                        DSLHistory.BytesRecvd = row.GetInt64(VenueConnectionStatHistoryBytesRecvd);
                        DSLHistory.BytesSent = row.GetInt64(VenueConnectionStatHistoryBytesSent);
                        string stopTime = row.GetString("sessionEndTime");
                        if (!string.IsNullOrEmpty(stopTime))
                        {
                            DSLHistory.EndTime = Convert.ToDateTime(stopTime).ToLocalTime();
                        }
                        else
                        {
                            DSLHistory.EndTime = null;
                        }
                        DSLHistory.ServiceName = row.GetString(VenueDSLServiceName);
                        string startTime = row.GetString("sessionStartTime");
                        if (!string.IsNullOrEmpty(startTime))
                        {
                            DSLHistory.StartTime = Convert.ToDateTime(startTime).ToLocalTime();
                        }
                        DSLHistory.TotalBytesSentRecvd = row.GetInt64(VenueConnectionStatHistoryTotalBytesTransmitted);
                        connectionHistoryList.Add(DSLHistory);
                    }
                    connectionHistory.AddRange(connectionHistoryList);
                    retVal = true;
                }
                dr.Close();
               
            }
            catch (Exception ex)
            {
                _log.Info("Failed getting DSL connection history - Exception - {0}",ex);
            }
            return retVal;
        }

        /// <summary>
        /// Ethernet history. NetworkName is read from the DEFAULT_GATEWAY_MAC column, matching how
        /// InternalAddUpdate stores it, and Domain from DOMAIN_NAME.
        /// </summary>
        private bool GetEnetConnectionHistory(ref List<ConnectionHistory> connectionHistory)
        {
            bool retVal = false;
            
            List<ConnectionHistory> connectionHistoryList = new List<ConnectionHistory>();            

            try
            {               
                StringBuilder selectQuery = new StringBuilder();              
                selectQuery.Append("SELECT enetvenue.DOMAIN_NAME,enetvenue.DEFAULT_GATEWAY_MAC,").
                    Append(" DateTime(stat.SESSION_START_TIME) as sessionStartTime, DateTime(stat.SESSION_STOP_TIME) as sessionEndTime, stat.BYTES_SENT, stat.BYTES_RECVD, stat.TOTAL_BYTES_TRANSMITTED").
                    Append(" FROM VENUE_ETHERNET enetvenue, VENUE_CONNECTION_STATISTICS_HISTORY stat,VENUE_CONNECTION_HISTORY vch ").
                    Append(" WHERE stat.ATTEMPT_ID  = vch.ATTEMPT_ID AND enetvenue.VENUE_ID = vch.VENUE_ID");

                string strSQLSelect = selectQuery.ToString();
                object obj = null;
                _sqlLiteDb.GetView(strSQLSelect, out obj);
                DbDataReader dr = obj as DbDataReader;
                if (dr.HasRows)
                {
                    foreach (DbDataRecordHelper row in dr.GetRows())
                    {

                        EnetConnectionHistory enetHistory = new EnetConnectionHistory();

                        enetHistory.NetworkName = row.GetString(VenueEthernetNetworkName);
                        enetHistory.Domain = row.GetString(VenueEthernetDomainName);
                        enetHistory.BytesRecvd = row.GetInt64(VenueConnectionStatHistoryBytesRecvd);
                        enetHistory.BytesSent = row.GetInt64(VenueConnectionStatHistoryBytesSent);
                        string stopTime = row.GetString("sessionEndTime");
                        if (!string.IsNullOrEmpty(stopTime))
                        {
                            enetHistory.EndTime = Convert.ToDateTime(stopTime).ToLocalTime();
                        }
                        else
                        {
                            enetHistory.EndTime = null;
                        }
                        string startTime = row.GetString("sessionStartTime");
                        if (!string.IsNullOrEmpty(startTime))
                        {
                            enetHistory.StartTime = Convert.ToDateTime(startTime).ToLocalTime();
                        }
                        enetHistory.TotalBytesSentRecvd = row.GetInt64(VenueConnectionStatHistoryTotalBytesTransmitted);
                        connectionHistoryList.Add(enetHistory);
                    }
                    connectionHistory.AddRange(connectionHistoryList);
                    retVal = true;
                }
              dr.Close();
            }
            catch (Exception ex)
            {
                _log.Info("Failed getting Wifi connection history - Exception - {0}",ex );
            }
            return retVal;

        }

        /// <summary>
        /// Inserts the statistics row that opens a session, keyed by the newest attempt of the
        /// media and stamped with the bound start time. It needs a prior AddConnectionHistory for
        /// that media; with none, the attempt ID is 0 and nothing is written. An empty start time
        /// returns false, and the network is only checked for null.
        /// </summary>
        private bool StartNewConnectionHistory(OpenMobileNetwork network, string sessionStartTime, EnumMediaType media)
        {
            bool retVal = false;
            try
            {
                int attemptID = 0;

                if (string.IsNullOrEmpty(sessionStartTime))
                {
                    return false;
                }
                if (network != null)
                {
                   attemptID = GetAddedAttemptID(media);
                    if (attemptID != 0)
                    {
                        
                            // For attempt 12 the text reads INSERT INTO
                            // VENUE_CONNECTION_STATISTICS_HISTORY (ATTEMPT_ID, SESSION_START_TIME)
                            // VALUES (12, datetime( ? )). The byte columns and stop time are
                            // filled later by the update and stop calls.
                            string insertValues = string.Format(
                               "INSERT INTO {0} ({1}, {2}) VALUES ({3}, {4})",
                                VenueConnectStatisticsHistoryTableName, VenueConnectionStatHistoryAttemptID, VenueConnectionStatHistoryStartTime, attemptID.ToString(), "datetime( ? )");

                            try
                            {
                                if (insertValues != null)
                                {
                                    _sqlLiteDb.BeginTransaction();
                                    if (_sqlLiteDb.ExecuteSQL(insertValues, sessionStartTime))
                                    {
                                        retVal = _sqlLiteDb.CommitTransaction();
                                    }
                                    else
                                    {
                                        _sqlLiteDb.RollbackTransaction();
                                    }
                                    insertValues = "";
                                }
                            }
                            catch (Exception ex)
                            {
                                _log.Error(ex);
                            }


                    }
                }
                else
                {
                    _log.Error("Received null network object.");
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                _log.Error("Failed to add StartSession history statistics");
            }
            return retVal;
        }

        /// <summary>
        /// Public entry for starting a session; it returns StartNewConnectionHistory's result
        /// unchanged.
        /// </summary>
        public bool StartSessionHistoryStats(OpenMobileNetwork network, string sessionStartTime, EnumMediaType media)
        {

            bool retVal = false;
            retVal = StartNewConnectionHistory(network, sessionStartTime, media);
            return retVal;

        }

        /// <summary>
        /// Stamps the attempt with the current UTC time in the "u" format, yyyy-MM-dd HH:mm:ssZ.
        /// SQLite's datetime() accepts that trailing Z and stores the time without it.
        /// </summary>
        public bool AddConnectionHistory(OpenMobileNetwork network, int resultCode, int connectionStatusCode, int rtnStatus, int credStatus)
        {
            bool retVal = false;
            string startTime = DateTime.UtcNow.ToString("u");
            retVal = AddConnectionHistory(network, startTime, resultCode, connectionStatusCode, rtnStatus, credStatus);
            return retVal;
        }
        
        /// <summary>
        /// Finds or adds the venue, then records the attempt against it. When AddVenue returns 0,
        /// the private overload writes nothing and the call returns false. A null network is logged
        /// and returns false.
        /// </summary>
        public bool AddConnectionHistory(OpenMobileNetwork network, string startTime, int resultCode, int connectionStatusCode, int rtnStatus, int credStatus)
        {
            int venueID = 0;
            bool retVal = false;
            if (network != null)
            {               
                venueID = AddVenue(network);
                retVal = AddConnectionHistory(venueID, network, startTime, resultCode, connectionStatusCode, rtnStatus, credStatus);
            }
            else
            {
                _log.Info("Received null network object.");
            }
            return retVal;
        }
        
        #endregion //Public functions called from UM

        #region Helper Functions
        /// <summary>
        /// The query text is fixed and the arguments do not enter it. LocalFind binds the values to
        /// the ? placeholders in order: network name, then APN.
        /// </summary>
        internal string FormMobileDataQuery(string networkName, string apnName)
        {          
            return "select * from VENUE_MOBILEDATA where lower(NETWORK_NAME) = lower( ? ) and lower(APN) = lower( ? )";
        }
        internal string FormDSLQuery(string serviceName)
        {
            return "select * from VENUE_DSL where lower(SERVICE_NAME) = lower( ? )";
        }
        /// <summary>
        /// The SSID uses plain equality and the MAC uses lower() on both sides. LocalFind binds the
        /// values in order: SSID, then MAC.
        /// </summary>
        internal string FormWIFIQuery()
        {
            return "select * from VENUE_WIFI where SSID =  ?  and lower(ACCESSPOINT_MAC) = lower( ? )";
        }
        /// <summary>
        /// The values are bound in order: domain first, then the value stored in
        /// DEFAULT_GATEWAY_MAC.
        /// </summary>
        internal string FormEthernetQuery(string domainSuffix, string networkName)
        {
            return "select * from VENUE_ETHERNET where lower(DOMAIN_NAME) = lower( ? ) and lower(DEFAULT_GATEWAY_MAC) = lower( ? )";
        }

        /// <summary>
        /// Returns the largest ATTEMPT_ID among venues of the given media type, with the media
        /// number concatenated into the text. With WiFi attempts 4 and 7 and an Ethernet attempt 9,
        /// WiFi gives 7. A result that does not parse gives 0, which every session method treats as
        /// no attempt.
        /// </summary>
        internal int GetAddedAttemptID(EnumMediaType media)
        {
            int venueID = 0;
            object value;
            string str = "Select max(ATTEMPT_ID) from VENUE_CONNECTION_HISTORY where venue_id in (select venue_id  from venue where media_type = "+(int)media+" )";
            _sqlLiteDb.GetSingleItem(str, out value);

            string counter = value.ToString();
            int.TryParse(counter, out venueID);
            return venueID;
        }

        /// <summary>
        /// Takes the largest VENUE_ID as the ID of the row just inserted. InternalAddUpdate calls
        /// it inside its transaction, and AddVenue calls it again after the commit.
        /// </summary>
        internal int GetAddedVenueID()
        {
            int venueID = 0;
            object value;
            string str = "Select max(VENUE_ID) from VENUE";
            _sqlLiteDb.GetSingleItem(str, out value);

            string counter = value.ToString();
            int.TryParse(counter, out venueID);
            return venueID;
        }
        /// <summary>
        /// Writes the VENUE row and then the per-media row inside one transaction, and commits only
        /// after both succeed, else rolls it back. VENUE_ID is given only on update; on insert the
        /// new ID is read back before the child row is built, because the child row needs it.
        /// Media types without a table roll the VENUE row back and return false.
        /// </summary>
        internal bool InternalAddUpdate(bool update, IVenueHistoryData vdata)
        {
            if (vdata != null)
            {
                bool retVal = false;
                try
                {
                    _sqlLiteDb.BeginTransaction();

                    SQLBuilder sqlBuilder = new SQLBuilder();
                    if(update)
                        sqlBuilder.Add(VenueVenueID, vdata.VenueID.ToString());
                    // Media type and flags are stored as integers; for example, a true Favorite
                    // becomes 1 through Convert.ToInt32.
                    sqlBuilder.Add(VenueMediaType, (int)vdata.MediaType);
                    sqlBuilder.Add(VenueFavorite, ( Convert.ToInt32(vdata.Favorite)));
                    sqlBuilder.Add(VenueNetworkID, (vdata.NetworkID.ToString()));
                    sqlBuilder.Add(VenueDiscoveredVenueID, vdata.DiscoveredVenueID);
                    sqlBuilder.Add(VenueDiscoveredVenueMSG, vdata.DiscoveredVenueMSG);
                    sqlBuilder.Add(VenueWalledGarden, (Convert.ToInt32(vdata.WalledGarden)));
                    sqlBuilder.Add(VenueAuthMethodCode, vdata.AuthMethodCode);

                    string sqlString = sqlBuilder.InsertUpdate(update, VenueTableName);

                    if (_sqlLiteDb.ExecuteSQL(sqlString))
                    {
                        if (!update)
                        {
                            vdata.VenueID = GetAddedVenueID();
                        }

                        // Clearing the builder leaves only the child row's own columns for the
                        // second statement.
                        sqlBuilder.Clear();

                        string strSQLTable = "";
                        // The child row carries the parent's VENUE_ID, which links it back to
                        // VENUE in every lookup and history join.
                        sqlBuilder.Add(VenueVenueID, vdata.VenueID.ToString());
                       
                        if (vdata is IWiFiVenueHistoryData)
                        {
                            IWiFiVenueHistoryData wiFiVData = vdata as IWiFiVenueHistoryData;
                            strSQLTable = VenueWIFITable;
                            sqlBuilder.Add(VenueWIFISSID, wiFiVData.Ssid);
                            sqlBuilder.Add(VenueWIFIAccessPointMAC, wiFiVData.AccessPointMAC);
                            sqlBuilder.Add(VenueWIFISecurity, wiFiVData.Security.ToString());
                            sqlBuilder.Add(VenueWIFIBroadcast, (Convert.ToInt32(wiFiVData.Broadcast)));
                        }
                        else if (vdata is IEthernetVenueHistoryData)
                        {
                           IEthernetVenueHistoryData enetVData = vdata as IEthernetVenueHistoryData;
                            strSQLTable = VenueEthernetTable;
                            // The Ethernet network name goes into DEFAULT_GATEWAY_MAC through the
                            // shared constant.
                            sqlBuilder.Add(VenueEthernetNetworkName, enetVData.NetworkName);
                            sqlBuilder.Add(VenueEthernetDomainName, enetVData.DomainName);
                        }
                        else if (vdata is IMBVenueHistoryData)
                        {
                            IMBVenueHistoryData mbData = vdata as IMBVenueHistoryData;
                            strSQLTable = VenueMobileDataTable;
                            sqlBuilder.Add(VenueMobileDataAPN, mbData.APN);
                            sqlBuilder.Add(VenueMobileDataNetworkName, mbData.NetworkName);
                            sqlBuilder.Add(VenueMobileDataNetworkNumber, mbData.NetworkNumber);
                        }
                        else if (vdata is IDSLVenueHistoryData)
                        {
                            IDSLVenueHistoryData dslData = vdata as IDSLVenueHistoryData;
                            strSQLTable = VenueDSLTable;
                            sqlBuilder.Add(VenueDSLServiceName, dslData.ServiceName);
                        }
                        else
                        {
                            // This case is logged at Info level only. AddVenue then keeps venue 0,
                            // and no attempt row is written for this media.
                            _log.Info("Venue History is not collected for this network media <{0}>.", vdata.MediaType.ToString());
                            _sqlLiteDb.RollbackTransaction();
                            return retVal;
                        }

                        sqlString = sqlBuilder.InsertUpdate(update, strSQLTable);
                        if (_sqlLiteDb.ExecuteSQL(sqlString))
                        {
                            if (_sqlLiteDb.CommitTransaction())
                            {
                                retVal = true;
                            }
                        }
                    }
                    // One rollback covers a failed parent write, a failed child write and a failed
                    // commit.
                    if (!retVal)
                    {
                        _sqlLiteDb.RollbackTransaction();
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
                return retVal;
            }
            return false;
        }

        /// <summary>
        /// Runs a lookup with bound parameters and builds the record from the media-table row. It
        /// then fills the VENUE-level fields from the VENUE row with the same ID. Returns null when
        /// no row matches or no reader comes back.
        /// </summary>
        internal IVenueHistoryData LocalFind(string tableName, string sqlString, params object[] param)
        {
            IVenueHistoryData vData = null;

            object obj = new object();
            _sqlLiteDb.GetView(sqlString, out obj, param);
            DbDataReader dr = obj as DbDataReader;
            if (dr != null)
            {
                vData = FillVenueHistoryData(tableName, ref dr);
                dr.Close();
            }

            if (vData != null)
            {
                // Done only after a match, because the VENUE query needs the VenueID that the
                // media row supplied.
                LocalFindVenue(ref vData);
            }

            return vData;
        }

        /// <summary>
        /// Copies the VENUE row's fields onto the given record, overwriting what the media-row
        /// builder set. If no row matches, the record is left unchanged. Errors are logged at Info
        /// and the record keeps whatever was filled before the error.
        /// </summary>
        internal void LocalFindVenue(ref IVenueHistoryData vdata)
        {
            try
            {
                string sqlString = "select * from VENUE where VENUE_ID = '" + vdata.VenueID + "'";
                object obj = null;
               _sqlLiteDb.GetView(sqlString, out obj);

                DbDataReader dr = obj as DbDataReader;

                foreach (DbDataRecordHelper row in dr.GetRows())
                {
                    vdata.Favorite = row.GetBoolean(VenueFavorite);
                    vdata.NetworkID = row.GetInt32(VenueNetworkID);
                    vdata.DiscoveredVenueID = row.GetString(VenueDiscoveredVenueID);
                    vdata.DiscoveredVenueMSG = row.GetString(VenueDiscoveredVenueMSG);
                    vdata.MediaType = (EnumMediaType)row.GetInt32(VenueMediaType);
                    vdata.WalledGarden = row.GetBoolean(VenueWalledGarden);
                    vdata.AuthMethodCode = row.GetString(VenueAuthMethodCode);
                }

                dr.Close();
            }
            catch (Exception ex)
            {
                _log.Info("Failed finding venue - Exception - {0}", ex);
            }
        }

        /// <summary>
        /// Turns media-table rows into a record of the matching type. Each row replaces the
        /// previous one, so with several matches the last row read is returned. A table name
        /// outside the four media tables returns null.
        /// </summary>
        internal IVenueHistoryData FillVenueHistoryData(string tableName, ref DbDataReader dataTable)
        {
            IVenueHistoryData vData = null;
            
               foreach (DbDataRecordHelper row in dataTable.GetRows())
                {
                        int venueId = row.GetInt32(VenueVenueID);

                        if (tableName == VenueWIFITable)
                        {
                            string SSID = row.GetString(VenueWIFISSID);
                            string accessPtMAC = row.GetString(VenueWIFIAccessPointMAC);
                            // SECURITY is read as an int and widened to long for the constructor.
                            long sec = row.GetInt32(VenueWIFISecurity);
                            bool broadCast = row.GetBoolean(VenueWIFIBroadcast);


                            // The last two arguments sit where TranslateNetworkVenueData passes
                            // DirNetworkID and IsWalledGardenNetwork. LocalFindVenue later
                            // overwrites NetworkID and WalledGarden from VENUE.
                            vData = new WiFiVenueHistoryData(SSID, accessPtMAC, sec, broadCast, false, 0, false);
                            vData.VenueID = venueId;
                        }
                        else if (tableName == VenueEthernetTable)
                        {
                            string defGateway = row.GetString(VenueEthernetNetworkName);
                            string domain = row.GetString(VenueEthernetDomainName);

                            // The DEFAULT_GATEWAY_MAC value goes in the network-name position,
                            // mirroring how TranslateNetworkVenueData builds the Ethernet record.
                            vData = new EthernetVenueHistoryData(defGateway, domain);
                            vData.VenueID = venueId;
                        }
                        else if (tableName == VenueMobileDataTable)
                        {
                            string apnname = row.GetString(VenueMobileDataAPN);
                            string nwname = row.GetString(VenueMobileDataNetworkName);
                            string nnumber = row.GetString(VenueMobileDataNetworkNumber);

                            // The argument order apn, number, name matches the call in
                            // TranslateNetworkVenueData.
                            vData = new MBVenueHistoryData(apnname, nnumber, nwname);
                            vData.VenueID = venueId;
                        }
                        else if (tableName == VenueDSLTable)
                        {
                            string serviceName = row.GetString(VenueDSLServiceName);
                            vData = new DSLVenueHistoryData(serviceName);
                            vData.VenueID = venueId;
                        }
                }
            
            return vData;
        }

        #endregion //Helper Functions
    }

    
}
