using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Xml.Serialization;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.EngineConfigData;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.NetworkStructs;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The engine's stores on a temporary app folder (template database, EngineMap.xml and the
    /// user preference template as the build ships them) and a temporary profile folder (the
    /// shipped Profile.xml and Engine.xml). The store registry is static, so these tests share one
    /// collection and clear it around each test.
    /// </summary>
    [Collection("DataStores")]
    public class DataStoreTests : IDisposable
    {
        private readonly string _root;
        private readonly string _app;
        private readonly string _profile;
        private readonly DataStoreManager _manager = new DataStoreManager();
        private readonly InitDataStores _init;

        public DataStoreTests()
        {
            _manager.RemoveAllStores();
            _root = Path.Combine(Path.GetTempPath(), "DataStoreTests-" + Guid.NewGuid().ToString("N"));
            _app = Directory.CreateDirectory(Path.Combine(_root, "app")).FullName;
            _profile = Directory.CreateDirectory(Path.Combine(_root, "profile")).FullName;
            string bin = Path.GetDirectoryName(typeof(DataStoreTests).Assembly.Location);
            foreach (string file in new[] { "TemplateMobilityDB.db", "EngineMap.xml", "TemplateEngineUserPref.xml" })
            {
                File.Copy(Path.Combine(bin, file), Path.Combine(_app, file));
            }
            foreach (string file in new[] { "Profile.xml", "Engine.xml" })
            {
                File.Copy(Path.Combine(bin, "Profile", file), Path.Combine(_profile, file));
            }
            _init = new InitDataStores(new AppLog("DST: "), _manager);
        }

        public void Dispose()
        {
            _manager.RemoveAllStores();
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_root, true);
        }

        private string MobilityDb { get { return Path.Combine(_profile, "MobilityDB.db"); } }

        private static object Scalar(string dbFile, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + dbFile))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                {
                    return command.ExecuteScalar();
                }
            }
        }

        private static void Execute(string dbFile, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + dbFile))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        private void StartDatabase()
        {
            Assert.True(_init.InitializeDatabaseStore(_app, _profile));
        }

        private static OpenMobileNetwork WiFi(string ssid, string apMac)
        {
            var wifi = new WiFiNetwork { NetworkName = ssid, MacAddress = apMac, SecurityType = 4, SignalStrength = 60 };
            return new OpenMobileNetwork(wifi) { DirNetworkID = 7 };
        }

        // ---- Setting up the stores -------------------------------------------------------

        [Fact]
        public void AllStoresAreSetUpFromTheAppAndProfileFolders_AndASecondStartReusesTheDatabase()
        {
            string userPrefs = Directory.CreateDirectory(Path.Combine(_root, "user")).FullName;

            Assert.True(_init.InitializeAllStores(_app, _profile, userPrefs));

            Assert.Equal("2.5.0", Scalar(MobilityDb, "select VERSION from OM_DATABASE_VERSION"));
            foreach (string store in new[] { "MobilityDB", "ProfileConfig", "EngineUserPrefConfig", "EngineConfig", "EngineMap", "FHDB" })
            {
                Assert.NotNull(_manager.FindStore(store));
            }
            Execute(MobilityDb, "insert into APPLICATION_DATA (PROFILE_ID_VERSION) values ('P1')");

            Assert.True(_init.UnInitializeAllStores());
            SQLiteConnection.ClearAllPools();
            Assert.True(_init.InitializeDatabaseStore(_app, _profile));

            Assert.Equal("P1", Scalar(MobilityDb, "select PROFILE_ID_VERSION from APPLICATION_DATA"));
        }

        [Fact]
        public void AnOlderDatabaseIsMigratedByTheScriptsInTheAppFolder_KeepingItsData()
        {
            File.Copy(Path.Combine(_app, "TemplateMobilityDB.db"), MobilityDb);
            Execute(MobilityDb, "update OM_DATABASE_VERSION set VERSION = ' 2.2 '; insert into APPLICATION_DATA (PROFILE_ID_VERSION) values ('old')");
            File.WriteAllText(Path.Combine(_app, "V2.2_TO_V2.5.0.sql"),
                "alter table VENUE add column MIGRATED INTEGER; update OM_DATABASE_VERSION set VERSION = '2.5.0';");

            StartDatabase();

            Assert.Equal("2.5.0", Scalar(MobilityDb, "select VERSION from OM_DATABASE_VERSION"));
            Assert.Equal(0L, Scalar(MobilityDb, "select count(MIGRATED) from VENUE"));
            Assert.Equal("old", Scalar(MobilityDb, "select PROFILE_ID_VERSION from APPLICATION_DATA"));
        }

        [Fact]
        public void ADatabaseOfAnUnknownVersionIsReplacedByTheTemplate()
        {
            File.Copy(Path.Combine(_app, "TemplateMobilityDB.db"), MobilityDb);
            Execute(MobilityDb, "update OM_DATABASE_VERSION set VERSION = '0.9'; insert into APPLICATION_DATA (PROFILE_ID_VERSION) values ('old')");

            StartDatabase();

            Assert.Equal("2.5.0", Scalar(MobilityDb, "select VERSION from OM_DATABASE_VERSION"));
            Assert.Equal(0L, Scalar(MobilityDb, "select count(*) from APPLICATION_DATA"));
        }

        [Fact]
        public void AMissingMigrationScriptOrTemplateLeavesTheDatabaseStoreUnregistered()
        {
            File.Copy(Path.Combine(_app, "TemplateMobilityDB.db"), MobilityDb);
            Execute(MobilityDb, "update OM_DATABASE_VERSION set VERSION = '2.0.1'");
            Assert.False(_init.InitializeDatabaseStore(_app, _profile));

            File.Delete(MobilityDb);
            File.Delete(Path.Combine(_app, "TemplateMobilityDB.db"));
            Assert.False(_init.InitializeDatabaseStore(_app, _profile));

            Assert.Null(_manager.FindStore("MobilityDB"));
            Assert.False(File.Exists(MobilityDb));
        }

        [Fact]
        public void AnUnknownStoreNameIsNotFound()
        {
            Assert.Throws<NotFoundException>(() => new DataStoreFactory().CreateStore("NoSuchStore"));
        }

        [Fact]
        public void AReadOnlyDatabaseStoreRefusesWriteAccessAndWrites()
        {
            File.Copy(Path.Combine(_app, "TemplateMobilityDB.db"), MobilityDb);
            var descriptor = new DatastoreDescriptor
            {
                StoreName = "ReadOnlyDB",
                StorageMedia = storageType.RelationalDB_SQLite,
                AllowedAccess = accessType.ReadOnly,
                PhysicalResource = "Data Source=" + MobilityDb
            };
            var store = new SQLiteStore(descriptor, new AppLog("DST: "));

            Assert.Throws<InSufficientPrivilegeException>(() => store.Open(accessType.ReadWrite));
            Assert.True(store.Open(accessType.ReadOnly));
            Assert.False(store.ExecuteSQL("insert into APPLICATION_DATA (PROFILE_ID_VERSION) values ('x')"));
            object count;
            Assert.True(store.GetSingleItem("select count(*) from APPLICATION_DATA", out count));
            Assert.Equal(0L, count);
            store.Close();
        }

        // ---- MobilityDB jobs ---------------------------------------------------------------

        [Fact]
        public void VenueAndConnectionHistoryAreWrittenAndReadBack()
        {
            StartDatabase();
            OpenMobileNetwork cafe = WiFi("Cafe", "00:11:22:33:44:55");

            using (var store = new VenueHistoryStore())
            {
                Assert.True(store.AddConnectionHistory(cafe, 0, 0, 0, 0));
                Assert.True(store.AddConnectionHistory(cafe, 1, 0, 0, 0));
                Assert.True(store.StartSessionHistoryStats(cafe, DateTime.UtcNow.ToString("u"), EnumMediaType.WiFi));
                Assert.True(store.UpdateInSessionHistoryStats(250, 1000, EnumMediaType.WiFi));
                Assert.True(store.StopSessionHistoryStats(cafe, DateTime.UtcNow.ToString("u"), EnumMediaType.WiFi));

                int venueID;
                Assert.True(store.GetVenueIDForNetwork(WiFi("Cafe", "00:11:22:33:44:55"), out venueID));
                Assert.Equal(1, store.GetSucessfulConnectionCount(venueID));
                Assert.Equal(1, store.GetFailedConnectionCount(venueID));
                Assert.Equal(new List<string> { "Cafe" }, store.GetFavouriteNetworkList());

                var history = new List<EngineDefinitions.ConnectionHistory>();
                store.GetConnectionHistory(ref history);
                var session = Assert.IsType<WifiConnectionHistory>(Assert.Single(history));
                Assert.Equal("Cafe", session.SSID);
                Assert.Equal(1250, session.TotalBytesSentRecvd);
                Assert.NotNull(session.EndTime);

                var recent = new List<RecentWiFiConnectionHistory>();
                Assert.True(store.GetRecentWifiConnectionHistory(cafe, recent));
                Assert.Equal(2, recent.Count);
            }
        }

        [Fact]
        public void NetworkStatisticsAreSavedAndTheLatestIsReadBack()
        {
            StartDatabase();
            var since = new DateTime(2024, 3, 1, 8, 0, 0);

            using (var store = new NetworkStatisticsStore())
            {
                Assert.Null(store.GetNamedNetworkStatistics("Cafe", EnumMediaType.WiFi));
                store.SaveNamedNetworkStatistics(new NamedNetworkStatisticData
                {
                    NetworkName = "Cafe", Media = EnumMediaType.WiFi, BytesSent = 10, BytesReceived = 20,
                    TotalBytesSent = 300, TotalBytesReceived = 700, MaxUploadDataRate = 5, MaxDownloadDataRate = 9,
                    TotalsSince = since, MonitoringStarted = since
                });

                INamedNetworkStatisticData read = store.GetNamedNetworkStatistics("Cafe", EnumMediaType.WiFi);
                Assert.Equal(300, read.TotalBytesSent);
                Assert.Equal(700, read.TotalBytesReceived);
                Assert.Equal(9, read.MaxDownloadDataRate);
                Assert.Equal(since, read.TotalsSince);
                Assert.Null(store.GetNamedNetworkStatistics("Cafe", EnumMediaType.Ethernet));
            }
        }

        [Fact]
        public void SessionUsageIsSummedAcrossSessionsOfTheBillingCycle()
        {
            StartDatabase();
            OpenMobileNetwork cafe = WiFi("Cafe", "AA:BB:CC:00:00:01");

            using (var venues = new VenueHistoryStore())
            using (var usage = new UsageHistory())
            {
                foreach (long received in new long[] { 300, 1000 })
                {
                    Assert.True(venues.AddConnectionHistory(cafe, 1, 0, 0, 0));
                    Assert.True(usage.StartNewUsageHistory(cafe));
                    Assert.True(usage.UpdateUsageHistory(cafe, received, 200));
                    Assert.True(usage.StopUsageHistory(cafe));
                }

                long total;
                DateTime start, end;
                Assert.True(usage.GetWiFiUsageData("1", "cafe", out total, out start, out end));
                Assert.Equal(1700, total);

                long received2, sent;
                Assert.True(usage.GetWiFiSessionUsage(start.ToString("yyyy-MM-dd HH:mm:ss"), end.ToString("yyyy-MM-dd HH:mm:ss"),
                    "Cafe", "aa:bb:cc:00:00:01", out total, out received2, out sent, true));
                Assert.Equal(300, received2);
            }
        }

        [Fact]
        public void AUsageAlertIsRecordedAndThenUpdatedForTheSameCycle()
        {
            StartDatabase();
            using (var usage = new UsageHistory())
            {
                long last;
                Assert.False(usage.GetLastUsageWarning(EnumMediaType.MobileData, "2024-03-01 00:00:00", "2024-03-31 23:59:59", "310260", out last, true));

                Assert.True(usage.UpdateUsageWarning(EnumMediaType.MobileData, 500, "2024-03-01 00:00:00", "2024-03-31 23:59:59", "310260", true));
                Assert.True(usage.UpdateUsageWarning(EnumMediaType.MobileData, 800, "2024-03-01 00:00:00", "2024-03-31 23:59:59", "310260", true));

                Assert.True(usage.GetLastUsageWarning(EnumMediaType.MobileData, "2024-03-01 00:00:00", "2024-03-31 23:59:59", "310260", out last, true));
                Assert.Equal(800, last);
                Assert.False(usage.GetLastUsageWarning(EnumMediaType.MobileData, "2024-03-01 00:00:00", "2024-03-31 23:59:59", "310260", out last, false));
            }
            Assert.Equal(1L, Scalar(MobilityDb, "select count(*) from CONNECTION_USAGE_ALERTS_WARNING"));
        }

        [Fact]
        public void AnnotationsResolveImagesAndFallBackThroughTheLocales()
        {
            StartDatabase();
            Execute(MobilityDb,
                "insert into ANNOTATION_DEFINITION (ANNOTATION_ID, TYPE, VALUE, DEFAULT_LOCALE_ID) values ('LOGO', 'image', 'logo.png', 'en-US');" +
                "insert into ANNOTATION_DEFINITION (ANNOTATION_ID, TYPE, VALUE, DEFAULT_LOCALE_ID) values ('WELCOME', 'TEXT', 'Hi', 'de-DE');" +
                "insert into ANNOTATION_DEFINITION (ANNOTATION_ID, TYPE, VALUE, DEFAULT_LOCALE_ID) values ('BYE', 'TEXT', 'x', 'fr-FR');" +
                "insert into ANNOTATION_LOCALIZATION values ('WELCOME', 'en-US', 'Welcome');" +
                "insert into ANNOTATION_LOCALIZATION values ('BYE', 'fr-FR', 'Au revoir');");
            var table = new Dictionary<string, AnnotationItem>
            {
                { "LOGO", null }, { "WELCOME", null }, { "BYE", null }, { "NONE", null }
            };

            using (var store = new AnnotationStore())
            {
                Assert.True(store.GetLocalizedAnnotations(new CookieInfo(), ref table));
            }

            Assert.Equal(EnumAnnotationType.IMAGE, table["LOGO"].Type);
            Assert.Equal("/Images/logo.png", table["LOGO"].Value);
            Assert.Equal("Welcome", table["WELCOME"].Value);
            Assert.Equal("Au revoir", table["BYE"].Value);
            Assert.Equal(EnumAnnotationType.Undefined, table["NONE"].Type);
            Assert.Equal(string.Empty, table["NONE"].Value);
        }

        [Fact]
        public void DirectoryLookUpsReturnTheProvisionedAndWildcardNetworks()
        {
            StartDatabase();
            Execute(MobilityDb,
                "insert into DIRECTORY_DATA (DIRECTORY_ID, ICON) values ('D1', 'd1.png');" +
                "insert into NEPWIFI (SSID, MEDIA_TYPE, SECURITY, BROADCAST, DIRECTORY_ID, DIRECTORY_PRIORITY, DIRECTORY_ACCOUNT, KEYINDEX, KEYVALUE, ISEELENABLED, INPR) " +
                "values ('Cafe', 2, 4, 0, 'D1', 5, 'acct', 1, '', 1, -1);" +
                "insert into NEPWIFI_WILDCARD (SSID, MEDIA_TYPE, SECURITY, DIRECTORY_ID, DIRECTORY_PRIORITY) values ('Airport', 2, 0, 'D1', 3);");

            NepDictionary neps;
            using (var store = new NetworkStore())
            {
                Assert.True(store.GetProvisionedNetworks(new List<string> { "Cafe", "Airport-Free", "Home" }, out neps));

                OpenMobileNetwork network;
                Assert.True(store.GetNetworkFromDirectory("Cafe", out network));
                Assert.Equal("D1", network.DirID);
                Assert.Single(store.FetchNonBroadcastNetworks());
            }

            NepInfo cafe = Assert.Single(neps.GetMatchingNeps("Cafe", EnumMediaType.WiFi));
            Assert.Equal("D1", cafe.DirID);
            Assert.Equal("d1.png", cafe.DirIcon);
            Assert.Equal(5, cafe.DirectoryPriority);
            Assert.True(cafe.DirISeelEnabled);
            Assert.Equal(3, Assert.Single(neps.GetMatchingNeps("Airport-Free", EnumMediaType.WiFi)).DirectoryPriority);
            Assert.Empty(neps.GetMatchingNeps("Home", EnumMediaType.WiFi));
        }

        [Fact]
        public void BrownListChecksAnswerForAListedAndAnUnlistedNetwork()
        {
            string global = ActivePath.GetGlobalProfileConfigPath();
            string white = Path.Combine(global, "UNKNOWN_whitelist.sqlite");
            string black = Path.Combine(global, "UNKNOWN_blacklist.sqlite");
            Assert.False(File.Exists(white) || File.Exists(black), "the machine has brown lists of its own");
            Directory.CreateDirectory(global);
            try
            {
                string schema = "create table ssids (id INTEGER PRIMARY KEY, name TEXT);" +
                                "create table {0} (id INTEGER PRIMARY KEY, ssid_id INTEGER, mac TEXT);" +
                                "insert into ssids values (1, 'Joe''s Cafe');" +
                                "insert into {0} (ssid_id, mac) values (1, '18838586676582');";
                Execute(white, string.Format(schema, "whitelist"));
                Execute(black, string.Format(schema, "blacklist"));
                Assert.True(_init.InitializeBrownListStores(_app, global));

                using (var store = new BrownListStore())
                {
                    Assert.True(store.IsWhitelisted("Joe's Cafe", 0x112233445566));
                    Assert.True(store.IsBlacklisted("Joe's Cafe", 0x112233445566));
                    Assert.False(store.IsWhitelisted("Joe's Cafe", 0x112233445567));
                    Assert.False(store.IsBlacklisted("Other", 0x112233445566));
                }
            }
            finally
            {
                SQLiteConnection.ClearAllPools();
                File.Delete(white);
                File.Delete(black);
            }
        }

        [Fact]
        public void AFilterInsertsForEachCriteriaRowAndUpdatesOnce_AndRefusesForbiddenSql()
        {
            StartDatabase();
            Execute(MobilityDb,
                "insert into CHARACTERIZED_NETWORKS (NETWORK_NAME, MEDIA_TYPE, DISPLAY_NETWORK) values ('Joe''s', 2, 1);" +
                "insert into CHARACTERIZED_NETWORKS (NETWORK_NAME, MEDIA_TYPE, DISPLAY_NETWORK) values ('Bar', 2, 1);" +
                "insert into CHARACTERIZED_NETWORKS (NETWORK_NAME, MEDIA_TYPE, DISPLAY_NETWORK) values ('Wire', 3, 1);");
            Filter filter = FilterReader.DeserializeFromXml<Filter>(
                "<Filter><Criteria><Table>CHARACTERIZED_NETWORKS</Table><Condition>MEDIA_TYPE = 2</Condition></Criteria>" +
                "<Actions>" +
                "<Action type=\"insert\" table=\"NETWORK_ANNOTATIONS\"><Fields>" +
                "<Field name=\"NETWORK_NAME\">CriteriaResultSet.Network_Name</Field><Field name=\"ANNOTATION_ID\">'PARTNER'</Field>" +
                "</Fields></Action>" +
                "<Action type=\"update\" table=\"CHARACTERIZED_NETWORKS\"><Fields><Field name=\"DISPLAY_NETWORK\">0</Field></Fields></Action>" +
                "<Action type=\"update\" table=\"CHARACTERIZED_NETWORKS\"><Fields><Field name=\"NETWORK_NAME\">'deleted'</Field></Fields></Action>" +
                "</Actions></Filter>");

            Assert.True(filter.Execute());

            Assert.Equal(1L, Scalar(MobilityDb, "select count(*) from NETWORK_ANNOTATIONS where NETWORK_NAME = 'Joe''s' and ANNOTATION_ID = 'PARTNER'"));
            Assert.Equal(2L, Scalar(MobilityDb, "select count(*) from NETWORK_ANNOTATIONS"));
            Assert.Equal(1L, Scalar(MobilityDb, "select sum(DISPLAY_NETWORK) from CHARACTERIZED_NETWORKS"));
            Assert.Equal(0L, Scalar(MobilityDb, "select count(*) from CHARACTERIZED_NETWORKS where NETWORK_NAME = 'deleted'"));
        }

        // ---- XML stores ------------------------------------------------------------------------

        [Fact]
        public void TheUserPreferenceStoreLoadsChangesAndSaves()
        {
            File.Copy(Path.Combine(_app, "TemplateEngineUserPref.xml"), Path.Combine(_profile, "EngineUserPref.xml"));
            Assert.True(_init.InitializeUserPrefStore(_profile));

            var factory = new DataStoreFactory();
            var store = (IXML)factory.CreateStore("EngineUserPrefConfig");
            Assert.True(((IDataStore)store).Open(accessType.ReadWrite));
            Assert.True(store.AppendNodeAsInnerXml("EngineUserPref/SIMPINSettings", "<SimPinRecord IMEI=\"1\"><IsPINSaved>no</IsPINSaved></SimPinRecord>"));
            Assert.True(store.SetStoreItem("EngineUserPref/SIMPINSettings/SimPinRecord[@IMEI=\"1\"]/IsPINSaved", "yes"));
            factory.Dispose();

            var reread = (IXML)new DataStoreFactory().CreateStore("EngineUserPrefConfig");
            ((IDataStore)reread).Open(accessType.ReadOnly);
            object value;
            Assert.True(reread.GetItem("EngineUserPref/SIMPINSettings/SimPinRecord[@IMEI=\"1\"]/IsPINSaved", out value));
            Assert.Equal("yes", value);
            ((IDataStore)reread).Close();
        }

        [Fact]
        public void TheProfileStoreIsReadOnly_AndALockedStoreFileIsNeitherReadNorWritten()
        {
            Assert.True(_init.InitializeProfileStore(_profile));
            var profile = (XMLStore)new DataStoreFactory().CreateStore("ProfileConfig");
            Assert.Throws<InSufficientPrivilegeException>(() => profile.Open(accessType.ReadWrite));
            Assert.True(profile.Open(accessType.ReadOnly));
            object filters;
            Assert.True(profile.GetItem("Profile/AvailableNetworks/Filters", out filters));
            profile.Close();

            string prefs = Path.Combine(_profile, "EngineUserPref.xml");
            File.Copy(Path.Combine(_app, "TemplateEngineUserPref.xml"), prefs);
            var store = new XMLStore(prefs);
            store.DatastoreInfo.AllowedAccess = accessType.ReadWrite;
            Assert.True(store.Open(accessType.ReadWrite));
            using (new FileStream(prefs, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.False(store.SetStoreItem("EngineUserPref/Networks", "<SupportedMedia />"));
                Assert.False(store.Open(accessType.ReadOnly));
            }
        }

        [Fact]
        public void ASecuredStoreFileIsReadLikeAPlainOne()
        {
            string engine = Path.Combine(_profile, "Engine.xml");
            SecuredXML.Secure(engine, engine, SecuredXML.SecureOption.DecryptionAllowed);
            Assert.False(File.ReadAllText(engine).Contains("<Engine"));

            var store = new XMLStore(engine);
            Assert.True(store.Open(accessType.ReadOnly));
            object token;
            Assert.True(store.GetItemAsOuterXml("Engine/TokenAuthentication", out token));
            Assert.StartsWith("<TokenAuthentication", (string)token);
        }

        [Fact]
        public void EngineXmlDeserializesIntoTheEngineConfigModelAsEngineMapDirects()
        {
            Assert.True(_init.InitializeEngineMapStore(_app));
            var map = (IXML)new DataStoreFactory().CreateStore("EngineMap");
            ((IDataStore)map).Open(accessType.ReadOnly);
            var engine = new XMLStore(Path.Combine(_profile, "Engine.xml"));
            engine.Open(accessType.ReadOnly);

            object assembly, items;
            Assert.True(map.GetItem("EngineMap/Assembly", out assembly));
            Assert.Equal("sydeTix.Core.dll", assembly);
            Assert.True(map.GetItemsAsOuterXml("EngineMap/ConfigItems/ConfigItem", out items));
            var loaded = new Dictionary<string, object>();
            foreach (string item in (List<string>)items)
            {
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(item);
                string key = doc.SelectSingleNode("ConfigItem/Key").InnerText;
                object xml;
                Assert.True(engine.GetItemAsOuterXml(doc.SelectSingleNode("ConfigItem/Xpath").InnerText, out xml), key);
                var classPath = doc.SelectSingleNode("ConfigItem/ClassPath");
                if (classPath != null)
                {
                    Type type = typeof(Engine).Assembly.GetType(classPath.InnerText, true);
                    loaded[key] = new XmlSerializer(type).Deserialize(new StringReader((string)xml));
                }
            }

            var connectivity = (Connectivity)loaded["Connectivity"];
            Assert.Equal(new HashSet<EnumMediaType> { EnumMediaType.WiFi, EnumMediaType.Ethernet, EnumMediaType.MobileData, EnumMediaType.Dial, EnumMediaType.DSL },
                connectivity.SupportedMedia.GetSupportedMediaList());
            Assert.Equal("yes", connectivity.SupportedMedia.WiFi.AllowUserToDisable);
            Assert.Empty(((Engine)loaded["Engine"]).DirectoryList);
            Assert.False(((TokenAuthentication)loaded["TokenAuthentication"]).IsEnabled(true));
            Assert.False(((EngineConfigData.Authentication)loaded["Authentication"]).USID.IsEnabled(true));
            Assert.NotNull(loaded["sydeTixServerInterface"]);
        }
    }
}
