/*
 * Prepares and queries a read-only SQLite store of per-network configuration rows. Initialize and
 * ReInitialize extract "fhis.sqlite.zip" first in the profile's Custom folder, then in the profile
 * folder. Initialize does so only when "fhis.sqlite" is absent there; ReInitialize does so
 * whenever the archive exists. GetNetwork and GetFHDBVersion each open the store through
 * DataStoreFactory, run one query, and close the reader and store in finally, so no store outlives
 * a call. The _sqliteDB field is shared by OpenDatabase, the query and CloseDatabase within one
 * call.
 */
using sydeTix.DataStoreHelpers;
using sydeTix.Logger;
using sydeTix.galroLor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.Common;
using System.Text;

namespace sydeTix.ConfigMgr
{
    public class FHDatabase : IFHDatabase
    {
        private readonly IAppLog _log;
        private IRelationalDB _sqliteDB;

        /// <summary>
        /// Archive and database names, looked up in both the Custom subfolder and the profile
        /// folder.
        /// </summary>
        private readonly string _fhArchDBFileName = "fhis.sqlite.zip";
        private readonly string _fhDBFileName = "fhis.sqlite";

        public FHDatabase()
        {
            _log = new AppLog();
        }

        public void Initialize()
        {
            // An exception in the Custom folder step skips the profile step; either way it is
            // logged, not thrown.
            try
            {
                _log.Info("initializing fhis db");
                InitializeFromCustomFolder();
                InitializeFromProfilePath();
            }
            catch (Exception ex)
            {
                _log.Info("Failed to unzip fhis db \n {0}", ex);
            }
        }

        public void ReInitialize()
        {
            try
            {
                _log.Info("Re-initializing fhdb");
                ReInitializeFromCustomFolder();
                ReInitializeFromProfilePath();
            }
            catch (Exception ex)
            {
                _log.Info("Failed to unzip fhis db \n {0}", ex);
            }
        }

        public bool GetNetwork(string networkName, out List<FHNetwork> fhNetworks)
        {
            // fhNetworks is never null on return: it is an empty list when the name is empty, the
            // store fails to open, or the query throws.
            fhNetworks = new List<FHNetwork>();

            bool retVal = false;
            object dataObject = new object();


            if (String.IsNullOrEmpty(networkName))
            {
                _log.Error("NetworkName is null or empty");
                return retVal;
            }

            string formattedNetworkName = networkName;
            // Single quotes are doubled before the name goes into the SQL text, so "Cafe's"
            // becomes "Cafe''s" and stays inside the literal.
            formattedNetworkName = FormatSpecialSqlChars(formattedNetworkName);

            // COLLATE NOCASE makes the ssid match ignore letter case.
            string sqlQuery = string.Format("select * from [fhis_config] where ssid = '{0}' COLLATE NOCASE", formattedNetworkName);

            DbDataReader data = null;

            try
            {
                if (!OpenDatabase())
                {
                    _log.Error("FH DB could not be opened.");
                    // Returning here still runs finally, which closes any store OpenDatabase
                    // created.
                    return retVal;
                }

                _sqliteDB.GetView(sqlQuery, out dataObject);
            
                data = dataObject as DbDataReader;

                if (data != null)
                {
                    // Each row becomes one FHNetwork, so several rows with the same ssid give
                    // several entries.
                    foreach (var rowItem in data.GetRows())
                    {
                        string ssid = rowItem.GetString("ssid");

                        string fhConfig = rowItem.GetString("config");
                        int level = rowItem.GetInt32("level");
                        fhNetworks.Add(
                        new FHNetwork
                        {
                            NetworkName = ssid,
                            Configuration = fhConfig,
                            Level = level
                        }
                        );
                    }
                    // True whenever a reader came back, even with no rows; false when GetView
                    // yields null or something other than a DbDataReader.
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get FH Auth info for: {0} \n {1}", networkName, ex);
            }
            finally
            {
                if (data != null)
                {
                    data.Close();
                }
                CloseDatabase();
            }
            return retVal;
        }

        public string GetFHDBVersion()
        {
            string retVal = "";
            object dataObject = new object();
            string sqlQuery = "select * from [fhis_version]";
            DbDataReader data = null;

            try
            {
                if (!OpenDatabase())
                {
                    _log.Error("FH DB could not be opened.");
                    return retVal;
                }

                _sqliteDB.GetView(sqlQuery, out dataObject);
                data = dataObject as DbDataReader;

                if (data != null)
                {
                    foreach (var rowItem in data.GetRows())
                    {
                        // Only the first row is read; its id, delimiter and version are
                        // concatenated, so "a", "-" and "3" give "a-3". No rows or an error leave
                        // the empty string.
                        retVal = rowItem.GetString("id") + rowItem.GetString("delimiter") + rowItem.GetString("version");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get version \n {0}", ex);
            }
            finally
            {
                if (data != null)
                {
                    data.Close();
                }
                CloseDatabase();
            }

            return retVal;
        }

        private bool OpenDatabase()
        {
            bool retVal = false;
            // A new store is created on every open and opened read-only; the cast yields null when
            // the store is not an IRelationalDB, and the open then reports false.
            DataStoreFactory df = new DataStoreFactory();
            _sqliteDB = df.CreateStore("FHDB") as IRelationalDB;
            if (_sqliteDB != null)
            {
                retVal = _sqliteDB.Open(accessType.ReadOnly);
            }
            return retVal;
        }

        private bool CloseDatabase()
        {
            bool retVal = false;
            if (_sqliteDB != null)
            {
                retVal = _sqliteDB.Close();
                // Clearing the field lets a later OpenDatabase start from a fresh store and makes
                // a second close a no-op that returns false.
                _sqliteDB = null;
            }
            return retVal;
        }

        private string FormatSpecialSqlChars(string val)
        {
            StringBuilder sb = new StringBuilder(val);
            sb = sb.Replace("'", "''");

            return sb.ToString();
        }

        private void InitializeFromCustomFolder()
        {
            var profilePath = ActivePath.GetActiveProfilePath();

            var customFolder = System.IO.Path.Combine(profilePath, "Custom");
            var fhisdb = System.IO.Path.Combine(customFolder, _fhDBFileName);
            // Extraction happens only when the unpacked database is missing, so an existing
            // database is kept.
            if (!File.Exists(fhisdb))
            {
                var archivedFile = System.IO.Path.Combine(customFolder, _fhArchDBFileName);
                if (File.Exists(archivedFile))
                {
                    FileUtilities.UnzipArchive(archivedFile, customFolder, true, null, null);
                }
            }
        }
                
        private void InitializeFromProfilePath()
        {
            var profilePath = ActivePath.GetActiveProfilePath();
            var fhisdb = System.IO.Path.Combine(profilePath, _fhDBFileName);
            if (!File.Exists(fhisdb))
            {
                var archivedFile = System.IO.Path.Combine(profilePath, _fhArchDBFileName);
                if (File.Exists(archivedFile))
                {
                    FileUtilities.UnzipArchive(archivedFile, profilePath, true, null, null);
                }
            }
        }

        private void ReInitializeFromCustomFolder()
        {
            var profilePath = ActivePath.GetActiveProfilePath();

            var customFolder = System.IO.Path.Combine(profilePath, "Custom");
            var fhisdb = System.IO.Path.Combine(customFolder, _fhDBFileName);
            var archivedFile = System.IO.Path.Combine(customFolder, _fhArchDBFileName);
            
            // Unlike the initial path, the archive is extracted whenever it exists, even if the
            // database is already unpacked.
            if (File.Exists(archivedFile))
            {
                FileUtilities.UnzipArchive(archivedFile, customFolder, true, null, null);
            }
        }

        private void ReInitializeFromProfilePath()
        {
            var profilePath = ActivePath.GetActiveProfilePath();
            var fhisdb = System.IO.Path.Combine(profilePath, _fhDBFileName);
            var archivedFile = System.IO.Path.Combine(profilePath, _fhArchDBFileName);
            
            if (File.Exists(archivedFile))
            {
                FileUtilities.UnzipArchive(archivedFile, profilePath, true, null, null);
            }
        }
    }

    /// <summary>
    /// One fhis_config row: ssid, config text and level.
    /// </summary>
    public class FHNetwork
    {
        public string NetworkName { get; set; }
        public string Configuration { get; set; }
        public int Level { get; set; }
    }
}
