/*
 * Concrete profile stores that fill in a store's name, file name and location from a given
 * directory, plus a fixed-directory path source. The two database stores read a connection string
 * from the application's configuration file and prefix it with Data Source and the directory. The
 * SQLite list store builds a full connection string from directory and file name. The XML stores
 * combine directory and file name. Each InitializeFrom returns true without checking that anything
 * exists.
 */
using System;
using System.Configuration;
using System.IO;
using sydeTix.Logger;

namespace sydeTix.DataStoreHelpers
{
    internal class DatabaseStore : ProfileDataStore
    {
        private readonly IAppLog _log;
        private string _storePath = "";
        private string _connectionString = "";
        /// <summary>
        /// Selects which configuration entry is read. The constructor taking a log keeps the
        /// default of true.
        /// </summary>
        private bool _useConnectionPool = true;

        public DatabaseStore()
        {
            _log = new AppLog("", true);
        }

        public DatabaseStore(bool useConnectionPooling)
        {
            _useConnectionPool = useConnectionPooling;
            _log = new AppLog("", true);
        }

        public DatabaseStore(IAppLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Concatenates the connection string of each entry whose name matches. If none matches,
        /// the string stays empty; if two match, they are joined end to end.
        /// </summary>
        internal void InitConnectionString()
        {
            _connectionString = "";

            Configuration webConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            ConnectionStringsSection connectionStrings = webConfig.ConnectionStrings;

            for (int i = 0; i < ConfigurationManager.ConnectionStrings.Count; i++)
            {
                ConnectionStringSettings csSettings = connectionStrings.ConnectionStrings[i];

                if (_useConnectionPool)
                {
                    if (csSettings.Name == "MobilityServiceDSN")
                    {
                        _connectionString += csSettings.ConnectionString;
                    }
                }
                else
                {
                    if (csSettings.Name == "MobilityServiceDSNWithoutPooling")
                    {
                        _connectionString += csSettings.ConnectionString;
                    }
                }
            }

            _log.Info("Connection String = {0}", _connectionString);
        }

        /// <summary>
        /// The location is Data Source, the directory, a backslash and the configured string. For
        /// example, C:\Data and x.db give Data Source=C:\Data\x.db. DataStoreFileName is set
        /// separately and does not enter the DSN.
        /// </summary>
        public override bool InitializeFrom(string storePath)
        {
            _dataStoreName = StoreDefinition.DatabaseStoreName;
            _dataStoreFileName = StoreDefinition.DatabaseStoreFileName;
            _storePath = storePath;

            InitConnectionString();

            string strDSN = "Data Source=";
            strDSN += _storePath;
            strDSN += "\\";
            strDSN += _connectionString;

            _dataStoreLocation = strDSN;

            _log.Verbose("DSN is :" + strDSN);

            return true;
        }
    }

    internal class FHDatabaseStore : ProfileDataStore
    {
        private readonly IAppLog _log;
        private string _storePath = "";
        private string _connectionString = "";
        /// <summary>
        /// Chooses between the FHDBDSN and FHDBDSNWithoutPooling entries, defaulting to true as in
        /// DatabaseStore.
        /// </summary>
        private bool _useConnectionPool = true;

        public FHDatabaseStore()
        {
            _log = new AppLog("", true);
        }

        public FHDatabaseStore(bool useConnectionPooling)
        {
            _useConnectionPool = useConnectionPooling;
            _log = new AppLog("", true);
        }

        public FHDatabaseStore(IAppLog log)
        {
            _log = log;
        }

        internal void InitConnectionString()
        {
            _connectionString = "";

            Configuration webConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            ConnectionStringsSection connectionStrings = webConfig.ConnectionStrings;

            for (int i = 0; i < ConfigurationManager.ConnectionStrings.Count; i++)
            {
                ConnectionStringSettings csSettings = connectionStrings.ConnectionStrings[i];

                if (_useConnectionPool)
                {
                    if (csSettings.Name == "FHDBDSN")
                    {
                        _connectionString += csSettings.ConnectionString;
                    }
                }
                else
                {
                    if (csSettings.Name == "FHDBDSNWithoutPooling")
                    {
                        _connectionString += csSettings.ConnectionString;
                    }
                }
            }
            _log.Info("Connection String = {0}", _connectionString);
        }

        /// <summary>
        /// Same layout as DatabaseStore. The file name recorded here is separate from the
        /// configured string that ends the DSN.
        /// </summary>
        public override bool InitializeFrom(string storePath)
        {
            _dataStoreName = StoreDefinition.FHDatabaseStoreName;
            _dataStoreFileName = "fhis.sqlite";
            _storePath = storePath;

            InitConnectionString();

            string strDSN = "Data Source=";
            strDSN += _storePath;
            strDSN += "\\";
            strDSN += _connectionString;

            _dataStoreLocation = strDSN;

            _log.Verbose("DSN is :" + strDSN);

            return true;
        }
    }

    public class BrownListDbStore : ProfileDataStore
    {
        private string _sqliteFileName = string.Empty;
        private string _storePath = string.Empty;

        /// <summary>
        /// The path given here is replaced by the one passed to InitializeFrom; only the file name
        /// carries over.
        /// </summary>
        public BrownListDbStore(string storePath, string sqliteFileName)
        {
            _storePath = storePath;
            _sqliteFileName = sqliteFileName;
        }

        /// <summary>
        /// Name and file name are both the SQLite file name. For example, C:\Data with b.sqlite
        /// gives Data Source=C:\Data\b.sqlite;Pooling=true;FailIfMissing=true. FailIfMissing makes
        /// opening fail rather than create a missing file.
        /// </summary>
        public override bool InitializeFrom(string storePath)
        {
            _dataStoreName = _sqliteFileName;
            _dataStoreFileName = _sqliteFileName;
            _storePath = storePath;

            string strDSN = "Data Source=";
            strDSN = strDSN + Path.Combine(_storePath, _dataStoreFileName) +
                     ";Pooling=true;FailIfMissing=true";

            _dataStoreLocation = strDSN;

            return true;
        }
    }

    /// <summary>
    /// Path source that returns the directory it was built with, unchanged.
    /// </summary>
    public class FromSpecifiedDirectory : IDataStorePath
    {
        private readonly string _storePath = "";

        public FromSpecifiedDirectory(string path)
        {
            _storePath = path;
        }

        public string GetStorePath()
        {
            return _storePath;
        }
    }

    internal class ProfileStore : ProfileDataStore
    {
        public override bool InitializeFrom(string storePath)
        {
            _dataStoreName = StoreDefinition.ProfileStoreName;
            _dataStoreFileName = StoreDefinition.ProfileStoreFileName;
            _storePath = storePath;

            // Example: C:\Cfg gives C:\Cfg\Profile.xml. Path.Combine adds a separator only when
            // the directory lacks one, unlike the database stores' fixed backslash.
            _dataStoreLocation = Path.Combine(_storePath, _dataStoreFileName);
            return true;
        }

        private string _storePath = "";
    }

    internal class UserPrefStore : ProfileDataStore
    {
        public override bool InitializeFrom(string storePath)
        {
            _dataStoreName = StoreDefinition.UserprefStoreName;
            _dataStoreFileName = StoreDefinition.UserprefStoreFileName;
            _storePath = storePath;
            _dataStoreLocation = Path.Combine(_storePath, _dataStoreFileName);
            return true;
        }

        private string _storePath = "";
    }

    /// <summary>
    /// Shares UserPrefStore's file name but has its own store name, so the two differ only by the
    /// directory passed in.
    /// </summary>
    internal class UserCommonPrefStore : ProfileDataStore
    {
        public override bool InitializeFrom(string storePath)
        {
            _dataStoreName = StoreDefinition.UserprefCommonStoreName;
            _dataStoreFileName = StoreDefinition.UserprefStoreFileName;
            _storePath = storePath;
            _dataStoreLocation = Path.Combine(_storePath, _dataStoreFileName);
            return true;
        }

        private string _storePath = "";
    }

    internal class EngineStore : ProfileDataStore
    {
        public override bool InitializeFrom(string storePath)
        {
            _dataStoreName = StoreDefinition.EngineStoreName;
            _dataStoreFileName = StoreDefinition.EngineStoreFileName;
            _storePath = storePath;
            // Example: C:\Cfg gives C:\Cfg\Engine.xml.
            _dataStoreLocation = Path.Combine(_storePath, _dataStoreFileName);
            return true;
        }

        private string _storePath = "";
    }

    internal class EngineMapStore : ProfileDataStore
    {
        public override bool InitializeFrom(string storePath)
        {
            _dataStoreName = StoreDefinition.EngineMapStoreName;
            _dataStoreFileName = StoreDefinition.EngineMapStoreFileName;
            _storePath = storePath;
            // Example: C:\Cfg gives C:\Cfg\EngineMap.xml.
            _dataStoreLocation = Path.Combine(_storePath, _dataStoreFileName);
            return true;
        }

        private string _storePath = "";
    }
}
