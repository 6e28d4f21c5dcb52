/*
 * Keeps the brownlist SQLite stores current and publishes their versions. A single instance,
 * created by the static constructor, subscribes to brownlist events in Initialize. When a download
 * event arrives, a background thread applies each SQL-format file to its region store as a series
 * of statements. It then recomputes the whitelist and blacklist versions, pushes them as bus
 * variables and dispatches BrownListUpdatedEvent. Each version string is built by opening the
 * region stores for that list type and reading the highest id in each store's table.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using sydeTix.Logger;
using sydeTix.DataStoreHelpers;
using sydeTix.galroLor;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
using sydeTix.EPcmdHelper;

namespace sydeTix.ConfigMgr.BrownList
{
    class BrownListUpdater
    {
        private IAppLog _log;

        public static BrownListUpdater Instance { get; private set; }

        static BrownListUpdater()
        {
            Instance = new BrownListUpdater();
        }

        private BrownListUpdater()
        {
            _log = new AppLog("BrownListUpdater: ", true);
        }

        #region DB
        /// <summary>
        /// Checks for the store file under the global profile config path, then creates the store
        /// from the bare file name. Returns null when the file is absent or creation throws. When
        /// Open reports failure, the error is logged and the instance is still returned.
        /// </summary>
        private IRelationalDB OpenDatabase(string dbFile)
        {
            IRelationalDB db = null;
            try
            {
                string configPath = ActivePath.GetGlobalProfileConfigPath();
                string fullPath = Path.Combine(configPath, dbFile);
                if (!File.Exists(fullPath))
                {
                    _log.Verbose("BrownList store file {0} does not exist", dbFile);
                    return null;
                }
                DataStoreFactory factory = new DataStoreFactory();
                db = factory.CreateStore(dbFile) as IRelationalDB;
                if ((db != null) && !db.Open(accessType.ReadWrite))
                {
                    _log.Error("Failed to open brownlist db {0}", dbFile);
                }
            }
            catch (Exception e)
            {
                _log.Error("Error opening brownlist db file {0}", dbFile);
                _log.Error(e);
            }
            return db;
        }

        private void CloseDatabase(IRelationalDB db)
        {
            if (db != null)
            {
                // close the database
                db.Close();
                db = null;
            }
        }
        #endregion DB

        #region Utility
        /// <summary>
        /// Produces one regionid=&lt;region&gt;.V&lt;maxId&gt; entry per store, joined by '&amp;'.
        /// For example, stores R1 and R2, with highest id 40 and not openable, give
        /// "regionid=R1.V40&amp;regionid=R2.V0". A store name matching no known region adds just
        /// "regionid=".
        /// </summary>
        private string GetVersions(string type)
        {
            System.Text.StringBuilder versionStr = new System.Text.StringBuilder();

            //get the regions for the specified type
            string[] dbnames = Consts.BrownListRegions.GetRegionDbNames(type);

            //this query gets the max id from the black/white list tables
            string queryStr = string.Format("SELECT MAX(id) AS max_id FROM {0}", type.ToLower());
            // The query names the table after the lower-cased type, so each store is expected to
            // hold a whitelist or blacklist table with an id column.
            foreach (string storeName in dbnames)
            {
                IRelationalDB db = this.OpenDatabase(storeName);
                try
                {
                    string maxId = "0";
                    if (db != null)
                    {
                        object o = new object();
                        db.GetSingleItem(queryStr, out o);

                        if (o != null)
                        {
                            maxId = o.ToString();
                        }
                    }

                    if (string.IsNullOrEmpty(versionStr.ToString()))
                    {
                        versionStr.Append("regionid");
                    }
                    else
                    {
                        versionStr.Append("&").Append("regionid");
                    }
                    versionStr.Append("=");
                    string région = GetRegionFromDbName(storeName);
                    if (!string.IsNullOrEmpty(région))
                    {
                        versionStr.Append(région).Append(".");
                        versionStr.Append("V").Append(maxId);
                    }
                }
                catch (Exception e)
                {
                    _log.Error("Error while building version string for type: {0}", type);
                    _log.Error(e);
                }
                finally
                {
                    this.CloseDatabase(db);
                }
            }

            return versionStr.ToString();
        }

        /// <summary>
        /// Returns the first entry of AllRegions found anywhere in the store name, so that list's
        /// order decides the result when one region name contains another. No match gives an empty
        /// string.
        /// </summary>
        private string GetRegionFromDbName(string storeName)
        {
            string region = string.Empty;
            foreach (string rgn in Consts.BrownListRegions.AllRegions)
            {
                if (storeName.Contains(rgn))
                {
                    region = rgn;
                    break;
                }
            }
            return region;
        }
        #endregion Utility

        #region updater
        /// <summary>
        /// Work runs on a background thread so the dispatcher returns at once, and IsBackground
        /// lets the process exit without waiting for an update in progress. GetUpdatedFiles runs on
        /// the dispatching thread, and its array is passed in as the thread argument.
        /// </summary>
        private void OnBrownListDownloadedEvent(BrownListEvent evt)
        {
            if (evt is BrownListDownloadedEvent)
            {
                _log.Info("BrownList configuration downloaded");
                BrownListDownloadedEvent bdEvent = evt as BrownListDownloadedEvent;

                Thread th = ManagedThread.CreateThread("BrownlistUpdates", delegate(object p) 
                {
                    DownloadedFile[] updatedFiles = (DownloadedFile[])p;
                    UpdateFilesProc(updatedFiles);
                });
                th.IsBackground = true;
                th.Start(bdEvent.GetUpdatedFiles());
            }
        }

        /// <summary>
        /// Only files whose format is "sql", ignoring case, are applied. Versions are republished
        /// and the updated event is dispatched after the loop, however many deltas succeeded.
        /// </summary>
        private void UpdateFilesProc(DownloadedFile[] updatedFiles)
        {
            _log.Info("starting brownlist update process");
            if (updatedFiles != null || updatedFiles.Length != 0)
            {
                for (int i = 0; i < updatedFiles.Length; i++)
                {
                    if (!string.IsNullOrEmpty(updatedFiles[i].ContentType) &&
                        updatedFiles[i].ContentType.Equals(DownloadedFile.FORMAT_SQL, StringComparison.OrdinalIgnoreCase))
                    {
                        this.DoDeltaUpdate(updatedFiles[i]);
                    }
                }
            }
            this.NotifyBusPlugins();
            MobilityEngineEventDispatcher.DispatchEvent(new BrownListUpdatedEvent());
            _log.Info("brownlist update process completed");
        }

        /// <summary>
        /// Runs each statement of a delta file against the store named by DbFile. Name, RegionId
        /// and Type must all be non-empty, and both the delta file and the store must exist;
        /// otherwise the update is logged and abandoned.
        /// </summary>
        private void DoDeltaUpdate(DownloadedFile file)
        {
            if (string.IsNullOrEmpty(file.Name) ||
                string.IsNullOrEmpty(file.RegionId) ||
                string.IsNullOrEmpty(file.Type))
            {
                _log.Error("Empty parameters in brownlist delta update: {0}", file.ToString());
                return;
            }
            string[] deltaQueries = GetDeltaSQLQueries(file.Name);
            if (deltaQueries == null)
            {
                _log.Error("No SQL queries for brownlist delta update: {0}", file.ToString());
                return;
            }
            IRelationalDB db = this.OpenDatabase(file.DbFile);
            if (db == null)
            {
                _log.Error("Failed to open db for brownlist delta update for delta: {0}", file.ToString());
                return;
            }
            _log.Info("starting delta update: {0}", file.ToString());
            // Each statement gets its own transaction, so a failed statement is rolled back alone
            // and later statements still run; the delta as a whole is not atomic. If
            // BeginTransaction returns false, the statement is skipped without a log entry.
            foreach (string query in deltaQueries)
            {
                if (!string.IsNullOrEmpty(query))
                {
                    bool inTransaction = false;
                    try
                    {
                        if (db.BeginTransaction())
                        {
                            inTransaction = true;
                            if (db.ExecuteSQL(query))
                            {
                                db.CommitTransaction();
                            }
                            else
                            {
                                db.RollbackTransaction();
                            }
                            inTransaction = false;
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Error("Error in DoDeltaUpdate for delta: {0}", file.ToString());
                        _log.Error(e);
                        // Rollback is tried only when the exception came after BeginTransaction
                        // succeeded, and a rollback failure is logged without stopping the loop.
                        if (inTransaction)
                        {
                            try
                            {
                                db.RollbackTransaction();
                            }
                            catch (Exception re)
                            {
                                _log.Error(re);
                            }
                        }
                    }
                }
            }
            CloseDatabase(db);
            _log.Info("delta update complete");
        }

        /// <summary>
        /// Splits the file text on every ';', so statements must not hold semicolons inside
        /// literals. A trailing ';' leaves an empty piece, which the caller skips. Returns null
        /// when the file is missing or reading fails.
        /// </summary>
        private string[] GetDeltaSQLQueries(string deltaSQLFile)
        {
            try
            {
                string configPath = ActivePath.GetGlobalProfileConfigPath();
                string fullPath = Path.Combine(configPath, deltaSQLFile);
                if (!File.Exists(fullPath))
                {
                    _log.Verbose("BrownList delta file {0} does not exist", fullPath);
                    return null;
                }
                string queryData = File.ReadAllText(fullPath);
                return queryData.Split(';');
            }
            catch (Exception e)
            {
                _log.Error(e);
                return null;
            }
        }
        #endregion updater

        #region public
        /// <summary>
        /// Publishes the current versions right after subscribing, so the bus variables are set
        /// before any download arrives.
        /// </summary>
        public void Initialize()
        {
            MobilityEngineEventDispatcher.RegisterEvent(new BrownListEventDelegate(OnBrownListDownloadedEvent));

            this.NotifyBusPlugins();
        }

        public void Uninitialize()
        {
            MobilityEngineEventDispatcher.UnregisterEvent(new BrownListEventDelegate(OnBrownListDownloadedEvent));

        }

        /// <summary>
        /// Reads both version strings, which opens every region store, and sets them as system-mode
        /// bus variables whitelistID and blacklistID in one call.
        /// </summary>
        public void NotifyBusPlugins()
        {
            string whitelistVersions =
                this.GetWhiteListVersions();
            string blacklistVersions =
                this.GetBlackListVersions();

            EPCmdProxy.Instance.SetBusVariables(new BusVariable[] {
                new BusVariable("whitelistID", whitelistVersions, EnumVarMode.System),
                new BusVariable("blacklistID", blacklistVersions, EnumVarMode.System)
            });
        }

        public string GetWhiteListVersions()
        {
            string whitelistVersions =
                this.GetVersions("whitelist");
            return whitelistVersions;
        }

        public string GetBlackListVersions()
        {
            string blacklistVersions =
                this.GetVersions("blacklist");
            return blacklistVersions;
        }
        #endregion public
    }
}
