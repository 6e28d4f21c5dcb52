/*
 * Sets up the program's named data stores in a shared IDataStoreManager and removes them again.
 * Each Initialize method has a store object resolve its name and location from a folder. It copies
 * these into a descriptor along with a storage medium and an access mode, and registers that
 * descriptor under the store's name. The matching UnInitialize method removes the store by a fixed
 * name. InitializeAllStores records the paths first, then runs the stores in a fixed order, and
 * returns true only if every store it counts succeeded. Before the profile database is registered,
 * its schema version is read and the database is brought up to date by SQL scripts, or replaced by
 * a template copy when the file is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.DataStoreHelpers
{
    public class InitDataStores : IInitDataStores
    {
        /// <summary>
        /// These are the schema versions read from OM_DATABASE_VERSION. MigrateDBToTarget matches
        /// the read string exactly against them, so "2.5" does not equal "2.5.0" and falls to the
        /// unknown-version case.
        /// </summary>
        private const string V_140 = "1.4";
        private const string V_150 = "1.5";
        private const string V_200 = "2.0";
        private const string V_201 = "2.0.1";
        private const string V_220 = "2.2";
        private const string V_250 = "2.5.0";
        /// <summary>
        /// A database already at this version is registered without running any script.
        /// </summary>
        private const string TargetDBVersion = V_250;
        readonly IAppLog _log;
        readonly IDataStoreManager _dataStoreManager;
        /// <summary>
        /// Set only by InitializeAllStores, and read by migration and template replacement. If
        /// InitializeDatabaseStore is called first, this field is still null: an existing database
        /// is then registered without migration, and a missing one cannot be replaced from the
        /// template.
        /// </summary>
        string _appPath;
        string _configPath;
        string _currentUserAppDataPath;
        /// <summary>
        /// Builds its own logger and store manager. The other constructor takes both from the
        /// caller.
        /// </summary>
        public InitDataStores()
        {
            _log = new AppLog("", true);
            _dataStoreManager = new DataStoreManager();
        }
        /// <summary>
        /// A null manager passed here makes every Initialize and UnInitialize method return false.
        /// </summary>
        public InitDataStores(IAppLog log, IDataStoreManager dataStoreManager)
        {
            _log = log;
            _dataStoreManager = dataStoreManager;
        }

        public bool InitializeAllStores(string appPath,
            string configPath,
            string currentUserAppDataPath)
        {
            // Stored before any store is set up, because the migration steps called below read
            // these fields rather than parameters.
            _appPath = appPath;
            _configPath = configPath;
            _currentUserAppDataPath = currentUserAppDataPath;
            // InitializeStores for Application and Profiles
            // =================================================
            bool ret = true, storeResult = false;

            // Database store
            storeResult = InitializeDatabaseStore(appPath, configPath);
            // Each result is folded into ret with a non-short-circuit AND, so a failed store does
            // not stop later stores from being tried.
            if (storeResult == false) _log.Info("database store could not be initialized");
            ret &= storeResult;

            // Profile store (static, i.e. any profiles available)
            storeResult = InitializeProfileStore(configPath);
            if (storeResult == false) _log.Info("policy store could not be initialized");
            ret &= storeResult;

            // User configuration (not needed by CCM/Util)
            if (_currentUserAppDataPath != string.Empty)
            {
                // Only an exact empty string skips the user preference store. Any other value,
                // including null, is passed on.
                storeResult = InitializeUserPrefStore(currentUserAppDataPath);
                if (storeResult == false) _log.Info("userpref store could not be initialized");
                ret &= storeResult;
            }

            //Initialize common user store
            _log.Info("Initializing common user pref store");
            // The common preference folder comes from CurrentUserUtils rather than from the
            // arguments.
            string commonUserAppDataPath = CurrentUserUtils.GetCommonUserAppDataPath();
            storeResult = InitializeCommonUserPrefStore(commonUserAppDataPath);
            if (storeResult == false) _log.Info(" common userpref store could not be initialized");
            ret &= storeResult;

            // Engine configuration store
            storeResult = InitializeEngineStore(configPath);
            if (storeResult == false) _log.Info("Engine store could not be initialized");
            ret &= storeResult;

            // Engine Map store
            storeResult = InitializeEngineMapStore(appPath);
            // A failure here is only logged. Its result is not folded into ret, so
            // InitializeAllStores can return true without the engine map store.
            if (storeResult == false) _log.Info("Engine Map store could not be initialized");

            //FH db is handled separately
            string customPath = Path.Combine(configPath, "Custom");
            // The fhis.sqlite file under configPath\Custom is used only in test mode.
            string customFHDB = Path.Combine(customPath, "fhis.sqlite");

            // The registry text is lower-cased before the comparison, so "True" or "TRUE" also
            // turns test mode on. A missing key or value gives "false".
            bool isTestMode = IsFHISTestMode().ToLower().Equals("true");

            // With test mode on but no custom file, the copy under configPath is loaded, just as
            // in normal mode.
            if (isTestMode && File.Exists(customFHDB))
            {
                // Load custom FH db
                storeResult = InitializeFHDatabaseStore(appPath, customPath);
                _log.Info("FH Database initialized from custom folder");
            }
            else
            {
                //load the FH db from the program files folder
                storeResult = InitializeFHDatabaseStore(appPath, configPath);
            }

            if (storeResult == false) _log.Error("FH Database store could not be initialized");
            ret &= storeResult;

            // The brown-list stores are resolved from the global profile configuration path, not
            // from configPath.
            storeResult = InitializeBrownListStores(appPath, ActivePath.GetGlobalProfileConfigPath());

            if (storeResult == false) _log.Info("BrownList stores' initialization failed!");
            ret &= storeResult;

            return ret;
        }

        /// <summary>
        /// Removes every registered store through the manager. Returns false when there is no
        /// manager.
        /// </summary>
        public bool UnInitializeAllStores()
        {
            bool ret = false;
            if (_dataStoreManager != null)
            {
                ret = _dataStoreManager.RemoveAllStores();
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// Migrates the Profiles.DB (MobilityDB.db) to the latest target version
        /// </summary>
        /// <returns>true if migration succeeds, false otherwise</returns>
        private bool MigrateDBToTarget(string fromVersion, string activeProfilePath)
        {
            // Starts true, so the database counts as ready when the store cannot resolve its
            // location or when no script is needed; InitializeDatabaseStore then goes on to
            // register it.
            bool ret = true;

            IProfileDataStore profileDataStore = new DatabaseStore(false);
            if (profileDataStore.InitializeFrom(activeProfilePath))
            {
                // The file name comes from the store object, while the version reader looks for
                // MobilityDB.db directly.
                string profileDbFile = Path.Combine(activeProfilePath, profileDataStore.DataStoreFileName);
                if (File.Exists(profileDbFile))
                {
                    // migrate from the current version to the target version
                    if (string.IsNullOrEmpty(_appPath) == false &&
                        fromVersion != TargetDBVersion)
                    {

                        // Each older version runs its chain of scripts in order up to 2.5.0. For
                        // example, "2.0" runs 2.0 to 2.0.1, then 2.0.1 to 2.2, then 2.2 to 2.5.0.
                        // Because &= evaluates its right side in every case, later scripts in a
                        // chain still run after an earlier one fails, and the result is false if
                        // any of them failed.
                        switch (fromVersion)
                        {
                            //for any older version upgrade build till the latest build version
                            case V_140:
                                ret = RunMigrationScript(profileDataStore.DataStoreLocation, Path.Combine(_appPath, "V1.4_TO_V2.0.sql"));
                                ret &= RunMigrationScript(profileDataStore.DataStoreLocation, Path.Combine(_appPath, "V2.0_TO_V2.0.1.sql"));
                                ret &= RunMigrationScript(profileDataStore.DataStoreLocation, Path.Combine(_appPath, "V2.0.1_TO_V2.2.sql"));
                                ret &= RunMigrationScript(profileDataStore.DataStoreLocation, Path.Combine(_appPath, "V2.2_TO_V2.5.0.sql"));
                                break;
                            case V_150:
                                ret = RunMigrationScript(profileDataStore.DataStoreLocation, Path.Combine(_appPath, "V1.5_TO_V2.0.sql"));
                                ret &= RunMigrationScript(profileDataStore.DataStoreLocation, Path.Combine(_appPath, "V2.0_TO_V2.0.1.sql"));
                                ret &= RunMigrationScript(profileDataStore.DataStoreLocation, Path.Combine(_appPath, "V2.0.1_TO_V2.2.sql"));
                                ret &= RunMigrationScript(profileDataStore.DataStoreLocation, Path.Combine(_appPath, "V2.2_TO_V2.5.0.sql"));
                                break;
                            case V_200:
                                ret = RunMigrationScript(profileDataStore.DataStoreLocation, Path.Combine(_appPath, "V2.0_TO_V2.0.1.sql"));
                                ret &= RunMigrationScript(profileDataStore.DataStoreLocation, Path.Combine(_appPath, "V2.0.1_TO_V2.2.sql"));
                                ret &= RunMigrationScript(profileDataStore.DataStoreLocation, Path.Combine(_appPath, "V2.2_TO_V2.5.0.sql"));
                                break;
                            case V_201:
                                ret = RunMigrationScript(profileDataStore.DataStoreLocation, Path.Combine(_appPath, "V2.0.1_TO_V2.2.sql"));
                                ret &= RunMigrationScript(profileDataStore.DataStoreLocation, Path.Combine(_appPath, "V2.2_TO_V2.5.0.sql"));
                                break;
                            case V_220:
                                // ret is still true at this point, so &= gives the script's own
                                // result.
                                ret &= RunMigrationScript(profileDataStore.DataStoreLocation, Path.Combine(_appPath, "V2.2_TO_V2.5.0.sql"));
                                break;
                            default:
                                // Any version not listed, including the empty string returned when
                                // the version cannot be read, leaves the database untouched and
                                // reports failure, so existing data in it is kept.
                                _log.Error("Unknown profile DB schema version <{0}>, database left unchanged", fromVersion);
                                ret = false;
                                break;
                        }
                    }
                }
                else
                {
                    _log.Info("MobilityDB does not exist.");
                    // A missing database file is not migrated. The template copy takes its place,
                    // and the success of that copy decides whether the store is registered.
                    ret = ReplaceWithCurrentTemplate(profileDbFile);
                }
            }

            return ret;
        }

        /// <summary>
        /// Runs one script file against the database at profileDbFile inside a single transaction
        /// and returns the commit result. A missing script, a failed open, a store that is not
        /// relational, a failed BEGIN or a failed ExecuteSQL all leave the result false. Exceptions
        /// are logged and also give false.
        /// </summary>
        private bool RunMigrationScript(string profileDbFile, string scriptPath)
        {
            bool ret = false;
            _log.Info(@"Migrating DB to curent version, migration script <{0}>", scriptPath);
            // Despite the parameter name, the caller passes the store's DataStoreLocation here.
            IDataStore profileDbStore = new SQLiteStore(profileDbFile);
            try
            {
                if (File.Exists(scriptPath))
                {
                    // The whole file is read and handed to ExecuteSQL as one string. The commit is
                    // reached only when both BeginTransaction and ExecuteSQL report success.
                    string sql = File.ReadAllText(scriptPath);
                    if (profileDbStore.Open(accessType.ReadWrite))
                    {
                        IRelationalDB profileRelDB = profileDbStore as IRelationalDB;
                        if (profileRelDB != null)
                        {
                            if (profileRelDB.BeginTransaction() &&
                                profileRelDB.ExecuteSQL(sql))
                            {
                                ret = profileRelDB.CommitTransaction();
                                profileDbStore.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Info(e);
            }

            return ret;
        }

        /// <summary>
        /// Overwrites the profile database file with TemplateMobilityDB.db taken from _appPath.
        /// Exceptions, including the one Path.Combine throws when _appPath is null, are logged and
        /// give false.
        /// </summary>
        private bool ReplaceWithCurrentTemplate(string profileDbFile)
        {
            bool ret = false;
            _log.Info("Replacing current DB with the Template DB");
            try
            {
                string tempFile = Path.Combine(_appPath, "TemplateMobilityDB.db");
                // The result of the replacement becomes this method's result, and with it whether
                // the profile database is registered.
                ret = FileUtilities.SafeFileReplace(tempFile, profileDbFile, null);
                
            }
            catch (Exception e)
            {
                _log.Info(e);
            }

            return ret;
        }

        /// <summary>
        /// Initialize Database store 
        /// </summary>
        /// <param name="appPath"></param>
        /// <param name="activeProfilePath"></param>
        /// <returns></returns>
        public bool InitializeDatabaseStore(string appPath, string activeProfilePath)
        {
            // A null manager, or an empty or null activeProfilePath, returns false with nothing
            // registered.
            bool ret = false;

            if (_dataStoreManager == null)
            {
                return ret;
            }

            try
            {
                // Profile store (dynamic, i.e. active profile has changed)
                if (string.IsNullOrEmpty(activeProfilePath) == false)
                {
                    // check DB schema version
                    string profileDBVersion = string.Empty;
                    // The bool result is not checked. When the file is missing or the query fails,
                    // profileDBVersion is left empty (or null), and MigrateDBToTarget decides from
                    // its own file check and from that string.
                    GetActiveProfileDBSchemaVersion(activeProfilePath, out profileDBVersion);

                    // if necessary, migrate DB to target version
                    if (MigrateDBToTarget(profileDBVersion, activeProfilePath))
                    {
                        IDatastoreDescriptor dataStoreDesc = new DatastoreDescriptor();
                        // Initialize database store with custom path based on active profile
                        if (dataStoreDesc != null)
                        {
                            // The name this store reports becomes the manager key.
                            // UnInitializeDatabaseStore removes the fixed name "MobilityDB", so
                            // removal works only if the store reports that name.
                            IProfileDataStore databaseStore = new DatabaseStore();
                            if (databaseStore.InitializeFrom(activeProfilePath))
                            {
                                dataStoreDesc.StoreName = databaseStore.DataStoreName;
                                dataStoreDesc.PhysicalResource = databaseStore.DataStoreLocation;
                                dataStoreDesc.StorageMedia = storageType.RelationalDB_SQLite;
                                dataStoreDesc.AllowedAccess = accessType.ReadWrite;
                                // ret is the manager's answer. A failed InitializeFrom leaves ret
                                // false without any log line.
                                ret = _dataStoreManager.AddStore(dataStoreDesc.StoreName, dataStoreDesc);

                                _log.Info("Database Store initialized successfully. Path used : {0} ",
                                    databaseStore.DataStoreLocation);
                            }

                        }
                    }
                    else
                    {
                        _log.Info("Warning: Profile path is empty. Database not initialized.");
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info("Exception: Failed to initialize database store -> {0}", ex);
            }
            return ret;
        }

        /// <summary>
        /// Initialize FH Database store 
        /// </summary>
        /// <param name="appPath"></param>
        /// <param name="activeProfilePath"></param>
        /// <returns></returns>
        public bool InitializeFHDatabaseStore(string appPath, string activeProfilePath)
        {
            // Follows the same pattern as InitializeDatabaseStore, but with no version check or
            // migration. The folder passed in decides which copy of the database is loaded, and
            // InitializeAllStores chooses it.
            bool ret = false;

            if (_dataStoreManager == null)
            {
                return ret;
            }

            try
            {
                // Profile store (dynamic, i.e. active profile has changed)
                if (string.IsNullOrEmpty(activeProfilePath) == false)
                {
                    IDatastoreDescriptor dataStoreDesc = new DatastoreDescriptor();
                    // Initialize database store with custom path based on active profile
                    if (dataStoreDesc != null)
                    {
                        IProfileDataStore fHDatabaseStore = new FHDatabaseStore();
                        if (fHDatabaseStore.InitializeFrom(activeProfilePath))
                        {
                            dataStoreDesc.StoreName = fHDatabaseStore.DataStoreName;
                            dataStoreDesc.PhysicalResource = fHDatabaseStore.DataStoreLocation;
                            dataStoreDesc.StorageMedia = storageType.RelationalDB_SQLite;
                            dataStoreDesc.AllowedAccess = accessType.ReadWrite;
                            // UnInitializeFHDatabaseStore removes the name "FHDB", so that removal
                            // depends on FHDatabaseStore reporting that name here.
                            ret = _dataStoreManager.AddStore(dataStoreDesc.StoreName, dataStoreDesc);

                            _log.Info("FH Database Store initialized successfully. Path used : {0} ",
                                      fHDatabaseStore.DataStoreLocation);
                        }

                    }
                }
                else
                {
                    _log.Info("Warning: Profile path is empty. FH Database not initialized.");
                }
            }
            catch (Exception ex)
            {
                _log.Info("Exception: Failed to initialize FH database store -> {0}", ex);
            }
            return ret;
        }

        /// <summary>
        /// Registers one writable SQLite store for each brown-list file, resolving each file
        /// against activeProfilePath.
        /// </summary>
        public bool InitializeBrownListStores(string appPath, string activeProfilePath)
        {
            bool ret = false;

            // A null manager or an empty path returns false before any file is looked at.
            if (_dataStoreManager == null || string.IsNullOrEmpty(activeProfilePath))
            {
                return ret;
            }

            try
            {
                List<string> fileNames = new List<string>();
                // White-list files are added before black-list files, so their stores are
                // registered first.
                fileNames.AddRange(Consts.BrownListRegions.WhiteListRegionFiles());
                fileNames.AddRange(Consts.BrownListRegions.BlackListRegionFiles());

                foreach (string fileName in fileNames)
                {
                    // Each file gets its own store object, built from both the folder and the file
                    // name.
                    IProfileDataStore brownListDataStore = new BrownListDbStore(activeProfilePath, fileName);
                    // Initialize database store with custom path based on active profile
                    if (brownListDataStore.InitializeFrom(activeProfilePath))
                    {
                        IDatastoreDescriptor dataStoreDesc = new DatastoreDescriptor();
                        dataStoreDesc.StoreName = brownListDataStore.DataStoreName;
                        dataStoreDesc.PhysicalResource = brownListDataStore.DataStoreLocation;
                        dataStoreDesc.StorageMedia = storageType.RelationalDB_SQLite;
                        dataStoreDesc.AllowedAccess = accessType.ReadWrite;
                        // ret is overwritten on each pass, so it reports only the last store that
                        // initialized. An empty file list, or every InitializeFrom failing, gives
                        // false. An exception stops the loop and keeps whatever ret last held.
                        ret = _dataStoreManager.AddStore(dataStoreDesc.StoreName, dataStoreDesc);

                        _log.Info("BrownList store initialized successfully. Path used : {0} ",
                            brownListDataStore.DataStoreLocation);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info("Exception: Failed to initialize brownlist store -> {0}", ex);
            }
            return ret;
        }

        /// <summary>
        /// Reads the schema version string from the profile database's OM_DATABASE_VERSION table,
        /// opened read-only, and passes it out trimmed. Returns false with an empty version when
        /// MobilityDB.db is missing from activeProfilePath or the query yields nothing.
        /// </summary>
        private bool GetActiveProfileDBSchemaVersion(string activeProfilePath, out string dbSchemaVersion)
        {
            bool ret = false;
            dbSchemaVersion = string.Empty;

            // Mobility DB file
            string mobilityDBFile = Path.Combine(activeProfilePath, "MobilityDB.db");
            if (File.Exists(mobilityDBFile) == false)
            {
                return ret;
            }

            IDatastoreDescriptor dataStoreDesc = new DatastoreDescriptor();
            // Initialize database store with custom path based on active profile
            if (dataStoreDesc != null)
            {
                IProfileDataStore databaseStore = new DatabaseStore(false);
                if (databaseStore.InitializeFrom(activeProfilePath))
                {
                    dataStoreDesc.StoreName = databaseStore.DataStoreName;
                    dataStoreDesc.PhysicalResource = databaseStore.DataStoreLocation;
                    dataStoreDesc.StorageMedia = storageType.RelationalDB_SQLite;
                    dataStoreDesc.AllowedAccess = accessType.ReadWrite;
                }
            }

            try
            {
                // The descriptor stays unfilled when InitializeFrom fails. Any exception while
                // opening or querying is caught below and makes the result false.
                IDataStore sqlDB = new SQLiteStore(dataStoreDesc, _log);
                sqlDB.Open(accessType.ReadOnly);

                IRelationalDB rdb = sqlDB as IRelationalDB;
                if (rdb != null)
                {
                    // Only the first value of the first row is read, so a table holding several
                    // rows yields just one version.
                    string sqlCmd = @"SELECT VERSION FROM OM_DATABASE_VERSION";
                    object result = new object();
                    rdb.GetSingleItem(sqlCmd, out result);
                    if (result != null)
                    {
                        // A value that is not a string becomes null here. Trim then throws, and
                        // the catch returns false with the out value null, which MigrateDBToTarget
                        // treats as an unknown version.
                        dbSchemaVersion = result as string;
                        //Remove spaces from db version
                        dbSchemaVersion = dbSchemaVersion.Trim();
                        ret = true;
                    }
                    if (rdb != null)
                    {
                        sqlDB.Close();
                        rdb = null;
                    }
                }
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Removes the profile database under its fixed name. Returns false when there is no
        /// manager.
        /// </summary>
        public bool UnInitializeDatabaseStore()
        {
            bool ret = false;
            if (_dataStoreManager != null)
            {
                ret = _dataStoreManager.RemoveStore("MobilityDB");
                return ret;
            }
            return ret;
        }

        public bool UnInitializeFHDatabaseStore()
        {
            bool ret = false;
            if (_dataStoreManager != null)
            {
                // Uses the same fixed-name removal as the other UnInitialize methods.
                ret = _dataStoreManager.RemoveStore("FHDB");
                return ret;
            }
            return ret;
        }
        /// <summary>
        /// Registers the profile configuration folder as a read-only XML store.
        /// </summary>
        public bool InitializeProfileStore(string intitializeFrom)
        {
            bool ret = false;
            if (_dataStoreManager == null)
            {
                return ret;
            }
            // Initialize database store with custom path based on active profile
            IDatastoreDescriptor dataStoreDesc = new DatastoreDescriptor();
            if (dataStoreDesc != null)
            {
                IProfileDataStore configStore = new ProfileStore();
                if (configStore.InitializeFrom(intitializeFrom))
                {
                    configStore.InitializeFrom(intitializeFrom);
                    dataStoreDesc.StoreName = configStore.DataStoreName;
                    dataStoreDesc.PhysicalResource = configStore.DataStoreLocation;
                    dataStoreDesc.StorageMedia = storageType.XML;
                    // The store is read-only, so writes to it are refused, as in the ReadWrite
                    // check of MemoryDataStore.SetItem.
                    dataStoreDesc.AllowedAccess = accessType.ReadOnly;
                    ret = _dataStoreManager.AddStore(dataStoreDesc.StoreName, dataStoreDesc);
                }
            }
            return ret;
        }

        public bool UnInitializeProfileStore()
        {
            bool ret = false;
            if (_dataStoreManager == null)
            {
                return ret;
            }
            // Removes the store named "ProfileConfig", whereas InitializeProfileStore registers
            // the store under whatever name ProfileStore reports.
            return _dataStoreManager.RemoveStore("ProfileConfig");
        }

        /// <summary>
        /// Initialize user configuration store
        /// </summary> 
        /// <param name="initializeFrom">path to store data in</param>
        /// <returns></returns>
        public bool InitializeUserPrefStore(string initializeFrom)
        {
            // Registers the per-user preference folder as a writable XML store.
            // InitializeAllStores skips it when the per-user path is empty.
            bool ret = false;
            if (_dataStoreManager == null)
            {
                return ret;
            }
            IDatastoreDescriptor dataStoreDesc = new DatastoreDescriptor();
            if (dataStoreDesc != null)
            {
                IProfileDataStore userPref = new UserPrefStore();
                if (userPref.InitializeFrom(initializeFrom))
                {
                    userPref.InitializeFrom(initializeFrom);
                    dataStoreDesc.StoreName = userPref.DataStoreName;
                    dataStoreDesc.PhysicalResource = userPref.DataStoreLocation;
                    dataStoreDesc.StorageMedia = storageType.XML;
                    dataStoreDesc.AllowedAccess = accessType.ReadWrite;
                    ret = _dataStoreManager.AddStore(dataStoreDesc.StoreName, dataStoreDesc);
                }
            }

            return ret;
        }
        
        /// <summary>
        /// Initialize common user configuration store
        /// </summary> 
        /// <param name="initializeFrom">path to store data in</param>
        /// <returns></returns>
        public bool InitializeCommonUserPrefStore(string initializeFrom)
        {
            // Works like InitializeUserPrefStore, but for the folder shared by all users, backed
            // by UserCommonPrefStore.
            bool ret = false;
            if (_dataStoreManager == null)
            {
                return ret;
            }
            IDatastoreDescriptor dataStoreDesc = new DatastoreDescriptor();
            if (dataStoreDesc != null)
            {
                IProfileDataStore commonUserPref = new UserCommonPrefStore();
                if (commonUserPref.InitializeFrom(initializeFrom))
                {
                    commonUserPref.InitializeFrom(initializeFrom);
                    dataStoreDesc.StoreName = commonUserPref.DataStoreName;
                    dataStoreDesc.PhysicalResource = commonUserPref.DataStoreLocation;
                    dataStoreDesc.StorageMedia = storageType.XML;
                    dataStoreDesc.AllowedAccess = accessType.ReadWrite;
                    ret = _dataStoreManager.AddStore(dataStoreDesc.StoreName, dataStoreDesc);
                }
            }

            return ret;
        }
        
        public bool UnInitializeUserPrefStore()
        {
            bool ret = false;
            if (_dataStoreManager == null)
            {
                return ret;
            }
            // Removes only the per-user store under this fixed name. No method here removes the
            // common user store by name.
            return _dataStoreManager.RemoveStore("EngineUserPrefConfig");
        }

        /// <summary>
        /// Engine configuration is registered as a writable in-memory map (Map_Memory), not as a
        /// file-backed store.
        /// </summary>
        public bool InitializeEngineStore(string intitializeFrom)
        {
            bool ret = false;
            if (_dataStoreManager == null)
            {
                return ret;
            }
            // Initialize database store with custom path based on active profile
            IDatastoreDescriptor dataStoreDesc = new DatastoreDescriptor();
            if (dataStoreDesc != null)
            {
                IProfileDataStore engineStore = new EngineStore();
                if (engineStore.InitializeFrom(intitializeFrom))
                {
                    dataStoreDesc.StoreName = engineStore.DataStoreName;
                    dataStoreDesc.PhysicalResource = engineStore.DataStoreLocation;
                    dataStoreDesc.StorageMedia = storageType.Map_Memory;
                    dataStoreDesc.AllowedAccess = accessType.ReadWrite;
                    ret = _dataStoreManager.AddStore(dataStoreDesc.StoreName, dataStoreDesc);
                }
            }
            return ret;
        }

        /// <summary>
        /// The engine map is a read-only XML store. InitializeAllStores resolves it from appPath
        /// rather than from configPath.
        /// </summary>
        public bool InitializeEngineMapStore(string intitializeFrom)
        {
            bool ret = false;
            if (_dataStoreManager == null)
            {
                return ret;
            }
            // Initialize database store with custom path based on active profile
            IDatastoreDescriptor dataStoreDesc = new DatastoreDescriptor();
            if (dataStoreDesc != null)
            {
                IProfileDataStore engineMapStoreStore = new EngineMapStore();
                if (engineMapStoreStore.InitializeFrom(intitializeFrom))
                {
                    dataStoreDesc.StoreName = engineMapStoreStore.DataStoreName;
                    dataStoreDesc.PhysicalResource = engineMapStoreStore.DataStoreLocation;
                    dataStoreDesc.StorageMedia = storageType.XML;
                    dataStoreDesc.AllowedAccess = accessType.ReadOnly;
                    ret = _dataStoreManager.AddStore(dataStoreDesc.StoreName, dataStoreDesc);
                }
            }
            return ret;
        }

        public bool UnInitializeEngineStore()
        {
            bool ret = false;
            if (_dataStoreManager == null)
            {
                return ret;
            }
            return _dataStoreManager.RemoveStore("EngineConfig");
        }

        public bool UnInitializeEngineMapStore()
        {
            bool ret = false;
            if (_dataStoreManager == null)
            {
                return ret;
            }
            return _dataStoreManager.RemoveStore("EngineMap");
        }

        /// <summary>
        /// Reads fhis_testmode under the configured local-machine key and returns it as text,
        /// "false" by default. A value stored as a number fails the string cast, is logged, and
        /// also yields "false". The key is closed in every case.
        /// </summary>
        private string IsFHISTestMode()
        {
            string ret = "false";
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                string keyPath = Consts.LocalMachine_MobilityClientRegistryPath;
                string valueName = string.Empty;

                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
                if (key != null)
                {
                    object o = key.GetValue("fhis_testmode");
                    if (o != null)
                    {
                        ret = (string)o;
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
            _log.Verbose("IsFHISTestMode={0}", ret);
            return ret;
        }
    }
}
