using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Ethernet;
using sydeTix.galroLor;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.NetworkMonitor;
using sydeTix.NetworkStructs;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The MobilityDB jobs of MobilityServiceDataAccess, run through its stores as the engine
    /// calls them, on a database made from the shipped template.
    /// </summary>
    [Collection("DataStores")]
    public class MobilityDataAccessTests : DataStoreFixture
    {
        private static OpenMobileNetwork WiFi(string ssid, string apMac)
        {
            var wifi = new WiFiNetwork { NetworkName = ssid, MacAddress = apMac, SecurityType = 4, SignalStrength = 60 };
            return new OpenMobileNetwork(wifi) { DirNetworkID = 7 };
        }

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
        public void ADialAttemptHasNoVenueToRecordAndLaterHistoryIsStillStored()
        {
            StartDatabase();
            var dial = new OpenMobileNetwork(new DialNetwork { NetworkName = "Dialup" });

            using (var store = new VenueHistoryStore())
            {
                // dial has no venue table: its attempt is not recorded, and no other venue takes it
                Assert.False(store.AddConnectionHistory(dial, 1, 0, 0, 0));
                Assert.True(store.AddConnectionHistory(WiFi("Cafe", "00:11:22:33:44:55"), 1, 0, 0, 0));
                Assert.False(store.AddConnectionHistory(dial, 1, 0, 0, 0));
            }
            Assert.Equal(1L, Scalar(MobilityDb, "select count(*) from VENUE_CONNECTION_HISTORY"));
        }

        [Fact]
        public void AMobileDataAttemptIsRecordedWhenNoSubscriberIdIsAvailable()
        {
            StartDatabase();
            // no mobile broadband device here, so the subscriber ID is empty
            var mb = new OpenMobileNetwork(new MBNetwork { NetworkName = "Carrier", NetworkNumber = "310260", APN = "internet" });

            using (var store = new VenueHistoryStore())
            {
                Assert.True(store.AddConnectionHistory(mb, 1, 0, 0, 0));
            }
            Assert.Equal("internet", Scalar(MobilityDb, "select APN from VENUE_MOBILEDATA where NETWORK_NAME = 'Carrier'"));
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

        [Fact]
        public void AFilterWithoutAConditionUpdatesEveryRow()
        {
            StartDatabase();
            Execute(MobilityDb,
                "insert into CHARACTERIZED_NETWORKS (NETWORK_NAME, MEDIA_TYPE, DISPLAY_NETWORK) values ('Bar', 2, 1);" +
                "insert into CHARACTERIZED_NETWORKS (NETWORK_NAME, MEDIA_TYPE, DISPLAY_NETWORK) values ('Wire', 3, 1);");
            Filter filter = FilterReader.DeserializeFromXml<Filter>(
                "<Filter><Criteria><Table>CHARACTERIZED_NETWORKS</Table></Criteria><Actions>" +
                "<Action type=\"update\" table=\"CHARACTERIZED_NETWORKS\"><Fields><Field name=\"DISPLAY_NETWORK\">0</Field></Fields></Action>" +
                "</Actions></Filter>");

            Assert.True(filter.Execute());

            Assert.Equal(0L, Scalar(MobilityDb, "select sum(DISPLAY_NETWORK) from CHARACTERIZED_NETWORKS"));
        }

        [Fact]
        public void TheLatestNetworkStatisticsAreReadBackWhenTheSnapshotsSpanAYearEnd()
        {
            StartDatabase();
            // two snapshots as the store writes them, the newer one saved on the day after the older
            string older = Convert.ToString(new DateTime(2023, 12, 31, 10, 0, 0)), newer = Convert.ToString(new DateTime(2024, 1, 1, 10, 0, 0));
            Execute(MobilityDb,
                "insert into NETWORK_STATISTIC (NETWORK_STATISTIC_ID, SAVED_DATETIME, MAX_UPLOAD_RATE, MAX_DOWNLOAD_RATE, TOTAL_UPLOAD_BYTES, TOTAL_DOWNLOAD_BYTES, TOTALS_SINCE) " +
                "values (1, '" + older + "', 0, 0, 100, 100, '" + older + "'), (2, '" + newer + "', 0, 0, 200, 200, '" + older + "');" +
                "insert into NETWORK_STATISTIC_NETWORK values (1, 'Cafe', 2), (2, 'Cafe', 2);");

            using (var store = new NetworkStatisticsStore())
            {
                Assert.Equal(200, store.GetNamedNetworkStatistics("Cafe", EnumMediaType.WiFi).TotalBytesSent);
            }
        }

        [Fact]
        public void ANamedNetworkMonitorReadsBackTheTotalsItStored()
        {
            StartDatabase();
            var adapter = new ENetAdapter(new LANDeviceInfo { Id = new AdapterId(Guid.NewGuid()), FriendlyName = "Test WiFi", Description = "Test WiFi", Media = EnumMediaType.WiFi });
            new NamedNetworkMonitor(adapter, "Cafe") { TotalBytesSent = 300, TotalBytesReceived = 700 }.Store();

            var monitor = new NamedNetworkMonitor(adapter, "Cafe");
            monitor.Read();
            Assert.Equal(300, monitor.TotalBytesSent);
            Assert.Equal(700, monitor.TotalBytesReceived);
        }
    }
}
