namespace sydeTix.DataStoreHelpers
{

    /// <summary>
    /// Names and file names shared by the stores; renaming any store name breaks lookups by the old
    /// name.
    /// </summary>
    public abstract class StoreDefinition
    {
        // Datastore names
        public const string DatabaseStoreName = "MobilityDB";
        /// <summary>
        /// Its file name, "fhis.sqlite", is set in FHDatabaseStore rather than here.
        /// </summary>
        public const string FHDatabaseStoreName = "FHDB";
        // Datastore file name
        public const string DatabaseStoreFileName = "MobilityDB.db";
        public const string TemplateDatabaseStoreFileName = "TemplateMobilityDB.db";
        // Datastore names
        public const string ProfileStoreName = "ProfileConfig";
        // Datastore file name
        public const string ProfileStoreFileName = "Profile.xml";
        // Datastore names
        public const string UserprefStoreName = "EngineUserPrefConfig";
        /// <summary>
        /// Shares UserprefStoreFileName with the per-user store, so the two differ only by folder.
        /// </summary>
        public const string UserprefCommonStoreName = "EngineCommonUserPrefConfig";
        // Datastore file name
        public const string UserprefStoreFileName = "EngineUserPref.xml";
        public const string TemplateUserprefStoreFileName = "TemplateEngineUserPref.xml";
        // Datastore names
        public const string EngineStoreName = "EngineConfig";
        // Datastore file name
        public const string EngineStoreFileName = "Engine.xml";
        // Datastore names
        public const string EngineMapStoreName = "EngineMap";
        // Datastore file name
        public const string EngineMapStoreFileName = "EngineMap.xml";

        //Account File Name
        public const string AdminAccountFileName = "Accounts.xml";

        // various XPath queries
        // this is the version of the Profile database
        public const string KeySchemaVersionXPath = @"Schema/Version";
        /// <summary>
        /// SQL against the database, unlike the XPath above, which reads the Profile XML.
        /// </summary>
        public const string QUERY_OM_DATABASE_SCHEMA_VERSION = @"SELECT VERSION FROM OM_DATABASE_VERSION";

        /// <summary>
        /// Upgrade script file names; each names the versions it converts from and to.
        /// </summary>
        public const string SCRIPT_V_140_TO_2_0 = "V1.4_TO_V2.0.sql";
        public const string SCRIPT_V_150_TO_2_0 = "V1.5_TO_V2.0.sql";
        public const string SCRIPT_V_2_0_TO_2_0_1 = "V2.0_TO_V2.0.1.sql";
        public const string SCRIPT_V_2_0_1_TO_2_2 = "V2.0.1_TO_V2.2.sql";
        public const string SCRIPT_V_2_2_TO_2_5_0 = "V2.2_TO_V2.5.0.sql";
    }

}
