using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Xml.Serialization;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.EngineConfigData;
using sydeTix.galroLor;
using sydeTix.Logger;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The engine's stores on a temporary app folder (template database, EngineMap.xml and the
    /// user preference template as the build ships them) and a temporary profile folder (the
    /// shipped Profile.xml and Engine.xml). The store registry is static, so the tests on it share
    /// one collection and clear it around each test.
    /// </summary>
    public abstract class DataStoreFixture : IDisposable
    {
        protected readonly string _root;
        protected readonly string _app;
        protected readonly string _profile;
        protected readonly DataStoreManager _manager = new DataStoreManager();
        protected readonly InitDataStores _init;

        protected DataStoreFixture()
        {
            _manager.RemoveAllStores();
            _root = Path.Combine(Path.GetTempPath(), "DataStoreTests-" + Guid.NewGuid().ToString("N"));
            _app = Directory.CreateDirectory(Path.Combine(_root, "app")).FullName;
            _profile = Directory.CreateDirectory(Path.Combine(_root, "profile")).FullName;
            string bin = Path.GetDirectoryName(typeof(DataStoreFixture).Assembly.Location);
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

        protected string MobilityDb { get { return Path.Combine(_profile, "MobilityDB.db"); } }

        protected static object Scalar(string dbFile, string sql)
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

        protected static void Execute(string dbFile, string sql)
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

        protected bool Start()
        {
            return _init.InitializeAllStores(_app, _profile, string.Empty);
        }

        protected void StartDatabase()
        {
            Assert.True(Start());
        }
    }

    /// <summary>
    /// Setting up the stores, their error paths, and the XML stores.
    /// </summary>
    [Collection("DataStores")]
    public class DataStoreTests : DataStoreFixture
    {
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
            StartDatabase();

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
        public void ADatabaseOfAnUnknownVersionKeepsItsDataAndIsLeftUnregistered()
        {
            File.Copy(Path.Combine(_app, "TemplateMobilityDB.db"), MobilityDb);
            Execute(MobilityDb, "update OM_DATABASE_VERSION set VERSION = '0.9'; insert into APPLICATION_DATA (PROFILE_ID_VERSION) values ('old')");

            Assert.False(Start());

            Assert.Null(_manager.FindStore("MobilityDB"));
            Assert.Equal("0.9", Scalar(MobilityDb, "select VERSION from OM_DATABASE_VERSION"));
            Assert.Equal("old", Scalar(MobilityDb, "select PROFILE_ID_VERSION from APPLICATION_DATA"));
        }

        [Fact]
        public void AMissingMigrationScriptOrTemplateLeavesTheDatabaseStoreUnregistered()
        {
            File.Copy(Path.Combine(_app, "TemplateMobilityDB.db"), MobilityDb);
            Execute(MobilityDb, "update OM_DATABASE_VERSION set VERSION = '2.0.1'");
            Assert.False(Start());
            Assert.Null(_manager.FindStore("MobilityDB"));

            _init.UnInitializeAllStores();
            File.Delete(MobilityDb);
            File.Delete(Path.Combine(_app, "TemplateMobilityDB.db"));
            Assert.False(Start());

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

        [Fact]
        public void AnUpdateFromTheSQLBuilderRewritesTheRowOfTheSameKey()
        {
            File.Copy(Path.Combine(_app, "TemplateMobilityDB.db"), MobilityDb);
            var sql = new SQLBuilder();
            sql.Add("VENUE_ID", 1);
            sql.Add("FAVORITE", false);
            Execute(MobilityDb, sql.InsertUpdate(false, "VENUE"));
            sql.Clear();
            sql.Add("VENUE_ID", 1);
            sql.Add("FAVORITE", true);

            Execute(MobilityDb, sql.InsertUpdate(true, "VENUE"));

            Assert.Equal(1L, Scalar(MobilityDb, "select count(*) from VENUE"));
            Assert.Equal(1L, Scalar(MobilityDb, "select FAVORITE from VENUE where VENUE_ID = 1"));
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
            // a store opened again still saves
            Assert.True(((IDataStore)store).Open(accessType.ReadWrite));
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
                bool found = engine.GetItemAsOuterXml(doc.SelectSingleNode("ConfigItem/Xpath").InnerText, out xml);
                var classPath = doc.SelectSingleNode("ConfigItem/ClassPath");
                if (classPath != null)
                {
                    Assert.True(found, key);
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

        [Fact]
        public void AValueThatIsNotXmlTextIsRefusedAndTheNodeKeepsItsContent()
        {
            string file = Path.Combine(_profile, "Items.xml");
            File.WriteAllText(file, "<Root><Item>keep</Item></Root>");
            var writer = new XMLStoreWriter(file);
            Assert.True(writer.Open());

            Assert.False(writer.SetStoreItem("Root/Item", 5));
            Assert.False(writer.CreateStoreItem("Root", "New", new List<Dictionary<string, string>>(), 5));
            Assert.Equal("<Root><Item>keep</Item></Root>", File.ReadAllText(file));
        }

        [Fact]
        public void ChildNodesWithARepeatedTagAreReportedAsAFailedRead()
        {
            string file = Path.Combine(_profile, "Apns.xml");
            File.WriteAllText(file, "<Root><Apn><Name>a</Name></Apn><Apn><Dns>1</Dns><Dns>2</Dns></Apn></Root>");
            var reader = new XMLStoreReader(file);
            Assert.True(reader.Open());

            object children;
            Assert.False(reader.GetAllChildNodes("Root/Apn", out children));
        }

        [Fact]
        public void AStoreFileThatIsNotOfTheGivenTypeDeserializesToNothing()
        {
            string file = Path.Combine(_profile, "Accounts.xml");
            File.WriteAllText(file, "<Other />");

            object data;
            Assert.False(new XMLStoreReader(file).DeserializeAllItems(typeof(Engine), out data));
            Assert.Null(data);
        }
    }
}
