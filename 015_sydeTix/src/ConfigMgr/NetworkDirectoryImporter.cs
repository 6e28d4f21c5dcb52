/*
 * Imports network directory XML files into the relational store "MobilityDB": each WiFi entry
 * point becomes a NEPWIFI or NEPWIFI_WILDCARD row, and each directory becomes a DIRECTORY_DATA
 * row. The public CompleteUpdate, DeltaUpdate and Clean each open the store into the shared
 * _sqliteDB field, work inside one transaction, commit and then close. The private helpers expect
 * that field to be open with a transaction running. CompleteUpdate walks every configured
 * directory, first wiping all provisioned data if the stored profile version differs, while
 * DeltaUpdate reimports only the named files. Import skips a directory whose recorded
 * LAST_IMPORTED is later than its file's write time.
 */
namespace sydeTix.ConfigMgr
{
    using sydeTix.DataStoreHelpers;
    using sydeTix.Logger;
    using sydeTix.EngineConfigData;
    using sydeTix.EventDispatchAndSink;
    using sydeTix.EPcmdHelper;
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.IO;
    using System.Xml.Serialization;

    public abstract class NetworkDirectoryEvent: AbstractMobilityEngineEvent
    {
        public NetworkDirectoryEvent()
        {
            // Name takes the runtime type name, so a NetworkDirectoryImportDoneEvent carries the
            // Name "NetworkDirectoryImportDoneEvent" without setting it itself.
            Name = GetType().Name;
        }
    }

    public class NetworkDirectoryImportDoneEvent : NetworkDirectoryEvent
    {
        /// <summary>
        /// Set once by the constructor and readonly afterwards, so handlers cannot change it.
        /// </summary>
        public readonly bool IsCompleteUpdate;
        public NetworkDirectoryImportDoneEvent(bool completeUpdate)
        {
            IsCompleteUpdate = completeUpdate;
        }
    }

    public class NetworkDirectoryImporter
    {
        readonly IAppLog _log;

        /// <summary>
        /// Set by OpenDatabase and reset to null by CloseDatabase; all helpers share it and expect
        /// it to be open for read-write.
        /// </summary>
        IRelationalDB _sqliteDB;

        public NetworkDirectoryImporter()
        {
            _log = new AppLog("", true);
        }

        bool OpenDatabase()
        {
            //get the sqlite db handle
            bool success = false;
            // The as-cast yields null when the "MobilityDB" store is not an IRelationalDB, and
            // then this method returns false without opening anything.
            DataStoreFactory fact = new DataStoreFactory();
            _sqliteDB = fact.CreateStore("MobilityDB") as IRelationalDB;
            if (_sqliteDB != null)
            {
                success = _sqliteDB.Open(sydeTix.DataStoreHelpers.accessType.ReadWrite);
            }
            return success;
        }

        bool CloseDatabase()
        {
            bool success = false;
            if (_sqliteDB != null)
            {
                success = _sqliteDB.Close();
                // Cleared after closing, so helpers that check for null see no handle afterwards.
                _sqliteDB = null;
            }
            return success;
        }

        bool ProfileUpdated()
        {
            bool updated = true;//default to true if there are any exceptions, better to be safe
            try
            {
                Profile ConfProfile = ConfigManager.ConfigManagerInstance.GetProfileProperties();
                string currProfile = ConfProfile.FormattedProfileVariable;

                // An empty current profile keeps the default true, and so does a missing
                // APPLICATION_DATA value; either case makes CompleteUpdate wipe all provisioned
                // data.
                if (!string.IsNullOrEmpty(currProfile))
                {
                    object presentProfile;
                    // Reads back the value that UpdateProfileIdVersionInDB wrote during an earlier
                    // complete update.
                    _sqliteDB.GetSingleItem("SELECT PROFILE_ID_VERSION FROM APPLICATION_DATA", out presentProfile);
                    if (presentProfile != null)
                    {
                        string pp = presentProfile.ToString();
                        // The comparison ignores case, so a stored "P1_V2" and a current "p1_v2"
                        // count as unchanged.
                        updated = !string.Equals(currProfile, pp, StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to get profile version from database with exception - {0}", e);
            }
            _log.Info("Profile updated - {0}", updated);
            return updated;
        }

        bool UpdateProfileIdVersionInDB()
        {
            bool success = false;
            try
            {
                if (_sqliteDB != null)
                {
                    Profile ConfProfile = ConfigManager.ConfigManagerInstance.GetProfileProperties();
                    string currProfile = ConfProfile.FormattedProfileVariable;
                    // APPLICATION_DATA is emptied first so that it holds a single row, the one
                    // ProfileUpdated reads.
                    string sql = "DELETE FROM APPLICATION_DATA;\n";
                    // DBQuote doubles any double quote in the profile text so it fits inside the
                    // quoted SQL literal; LAST_IMPORTED takes the default string form of the local
                    // time.
                    sql += String.Format("INSERT INTO APPLICATION_DATA (PROFILE_ID_VERSION, LAST_IMPORTED) VALUES (\"{0}\", \"{1}\")", DBQuote(currProfile), DateTime.Now);
                    success = _sqliteDB.ExecuteSQL(sql);
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to update profile version in database with exception - {0}", e);
            }
            return success;
        }

        public bool CompleteUpdate()
        {
            bool success = false;
            try
            {
                if (OpenDatabase()) //open with WRITE access
                {
                    // Everything below, including the optional wipe, runs in this single
                    // transaction, so a failed commit is rolled back as a whole.
                    if (_sqliteDB.BeginTransaction())
                    {
                        //Check the profile version, profile may have changed
                        if (ProfileUpdated())
                        {
                            // After this wipe no directory has a LAST_IMPORTED value left, so
                            // IsUpdateRequired lets every WiFi directory below be imported afresh.
                            CleanAllProvionedData();
                        }

                        // The set of directories comes from the configuration, not from the store;
                        // a null dictionary leaves success false.
                        Dictionary<string, DirectoryProperties> dirProps = ConfigManager.ConfigManagerInstance.DirectoryDictionary;

                        if (dirProps != null)
                        {
                            bool allImported = true;
                            // Stops at the first failing import. Non-WiFi directories and
                            // unchanged files make Import return true, so they do not stop the
                            // loop.
                            foreach (KeyValuePair<string, DirectoryProperties> item in dirProps)
                            {
                                allImported = Import(item.Value);

                                if (!allImported)
                                {
                                    break;
                                }
                            }

                            // Commit is attempted only when every directory imported and the
                            // profile version was written; because && short-circuits, the version
                            // is written only when allImported is true.
                            if (allImported && UpdateProfileIdVersionInDB())
                            {
                                _log.Info("Before CompleteUpdate.CommitTransaction()");
                                success = _sqliteDB.CommitTransaction();
                                _log.Info("After CompleteUpdate.CommitTransaction()");
                                if (!success)
                                {
                                    // Rollback happens here only after a failed commit.
                                    _sqliteDB.RollbackTransaction();
                                    _log.Info("Failed performing complete DB update");
                                }
                            }
                        }
                    }
                    // Runs even when the transaction could not begin or an import failed.
                    CloseDatabase();
                }
            }
            catch (Exception e)
            {
                _log.Info("Exception occured - {0}", e);
            }

            return success;
        }

        /// <summary>
        /// Reimports the directories named in the list, one file at a time, in one transaction. A
        /// null list returns false without opening the store, while an empty list commits an empty
        /// transaction and returns that commit's result.
        /// </summary>
        public bool DeltaUpdate(ArrayList listDirectoryFiles)
        {
            bool success = false;
            try
            {
                if (listDirectoryFiles != null)
                {
                    if (OpenDatabase()) //open with WRITE access
                    {
                        if (_sqliteDB.BeginTransaction())
                        {
                            bool opSuccess = true;
                            foreach (String filename in listDirectoryFiles)
                            {
                                // SingleDirectoryImport deletes and rewrites that directory's
                                // rows; the first file that fails ends the loop with no commit
                                // attempted.
                                opSuccess = SingleDirectoryImport(filename);
                                if (!opSuccess)
                                {
                                    _log.Info("Directory Import failed for :{0}, break", filename);
                                    break;
                                }
                            }

                            if (opSuccess)
                            {
                                _log.Info("Before DeltaUpdate.CommitTransaction()");
                                success = _sqliteDB.CommitTransaction();
                                _log.Info("After DeltaUpdate.CommitTransaction()");
                                if (!success)
                                {
                                    _sqliteDB.RollbackTransaction();
                                    _log.Info("Failed performing delta DB update");
                                }
                            }
                        }
                    }
                    CloseDatabase();
                }
            }
            catch (Exception e)
            {
                _log.Info("Exception occured - {0}", e);
            }

            return success;
        }

        bool SingleDirectoryImport(string dirFilename)
        {
            bool success = false;

            try
            {
                //parse the filename and see what type of directory import it needs to do
                string id, version, account;
                
                // Maps the file name to a directory id through the configuration; a file it cannot
                // map leaves success false and so fails the whole delta.
                if (ConfigManager.ConfigManagerInstance.GetDirectoryInfo(dirFilename, out id, out version, out account))
                {
                    DirectoryProperties dirProps = ConfigManager.ConfigManagerInstance.GetDirectory(id);

                    if (dirProps != null)
                    {
                        // Media is compared after lowercasing, so "wifi" and "WiFi" both match;
                        // any media other than WiFi and MobileData leaves success false.
                        if (dirProps.Media.ToLower() == Constants.EnumMediaType.WiFi.ToString().ToLower())
                        {
                            // Deleting the directory's rows first also removes its LAST_IMPORTED
                            // value, so IsUpdateRequired inside Import finds no timestamp and does
                            // not skip the file as already imported.
                            success = CleanProvisionedDirectory(dirProps.DirectoryID);
                            if (success)
                            {
                                success = Import(dirProps);
                            }
                        }
                        else if (dirProps.Media.ToLower() == Constants.EnumMediaType.MobileData.ToString().ToLower())
                        {
                            // Mobile data directories write nothing to the store;
                            // ImportMBDirectory only reloads the mobile data configuration and
                            // always returns true.
                            success = ImportMBDirectory();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Info("Exception occured - {0}", e);
            }
            _log.Info("Import Directory:{0},Status={1}", dirFilename, success);

            return success;
        }

        bool ImportMBDirectory()
        {
			//load updated MB config
			ConfigManager.ConfigManagerInstance.ReloadMBConfigurations(true);
			return true;
        }

        String DBString(string s)
        {
            // Maps null to an empty string so that column values passed on are never null.
            return s == null ? "" : s;
        }

        String DBQuote(string s)
        {
            // Doubles each double quote so the value can sit inside a double-quoted SQL literal;
            // for example ab"c becomes ab""c, and null becomes an empty string.
            return DBString(s).Replace("\"", "\"\"");
        }

        int DBBool(bool isSpecified, bool value)
        {
            // An unspecified flag is stored as 0, and a specified one as 1 or 0.
            if (!isSpecified) return 0;
            return Convert.ToInt32(value);
        }

        int DBInt(bool isSpecified, int value, int defaultValue)
        {
            // Returns defaultValue when the XML left the element out; AddEntryPointInDBTable
            // passes 0 for SECURITY, 1 for KEYINDEX and -1 for INPR.
            if (!isSpecified) return defaultValue;
            return value;
        }

        /// <summary>
        /// Writes one directory's entry points and its DIRECTORY_DATA row into the open
        /// transaction. It returns true without writing when IsUpdateRequired says no or the XML
        /// cannot be deserialized, and false on an id mismatch, a failed statement or any
        /// exception.
        /// </summary>
        bool Import(DirectoryProperties dir)
        {
            bool success = false;


            _log.Info("Importing Directory#{0} {1} {2} ...", dir.DirectoryID, dir.Media, Path.GetFileName(dir.DirectoryFileName));
			DateTime tsImport = DateTime.UtcNow;
			try
			{
				if (dir != null && _sqliteDB != null)
				{

					if (!IsUpdateRequired(dir))
					{
						_log.Info("Update for Directory#{0} is not required", dir.DirectoryID);
						return true;
					}

					DateTime tsBeforeDeserialization;
					DateTime tsBeforeDBConstruction;
					DateTime tsAfterDBConstruction;
					TimeSpan duration;

					// Only WiFi directories get this far, since IsUpdateRequired returns false for
					// every other media.
					Constants.EnumMediaType eMedia = (Constants.EnumMediaType)Enum.Parse(typeof(Constants.EnumMediaType), dir.Media, true);
					string account = dir.Account != null ? dir.Account.Name : string.Empty;

					if (eMedia == Constants.EnumMediaType.WiFi)
					{//WiFi -->NepWiFi

						tsBeforeDeserialization = DateTime.UtcNow;
						NetworkDirectory nepDir = DeserializeDirectoryConfig(dir.DirectoryFileName);
						if (nepDir == null)
						{
							// An unreadable file sets the DirImportStatus bus variable to
							// DirImportIncomplete but still counts as success, so callers go on
							// with the remaining directories.
							EPCmdProxy.Instance.SetBusVariable(new BusVariable("DirImportStatus", "DirImportIncomplete"), true);
							_log.Error("Unable to deserialize the directory xml file <{0}>", dir.DirectoryFileName);
							success = true;
						}
						else
						{
							tsBeforeDBConstruction = DateTime.UtcNow;
							duration = tsBeforeDBConstruction - tsBeforeDeserialization;
							double deserializationDuration = duration.TotalSeconds;
							_log.Info("  ID={0}; Deserialization XML took {1} sec", dir.DirectoryID, deserializationDuration);

							string id = nepDir.id;
							// The configured id must equal the id attribute in the file. On a
							// mismatch nothing is written and false is returned, which ends the
							// caller's batch.
							if (dir.DirectoryID != id)
							{
								_log.Error("Directory id from the configuration<{0}> and from the directory xml<{1}> does not match, invalid directory", dir.DirectoryID, id);
								return success;
							}

							tsBeforeDBConstruction = DateTime.UtcNow;
							List<String> sqlCommands = new List<string>();
							bool dbSuccess = true;
							if (nepDir.WifiEntryPoint != null)
							{
								foreach (WifiEntryPoint wifi in nepDir.WifiEntryPoint)
								{
									// Each pattern gets its own NEPWIFI_WILDCARD row with the
									// pattern as SSID; for example, patterns a* and b* give two
									// rows, with SSID a* and b*. Because of the continue, such
									// entry points get no NEPWIFI row.
									if (wifi.WildCardPattern != null && wifi.WildCardPattern.Count > 0 )
									{
										foreach (string p in wifi.WildCardPattern)
										{
											// This overwrites the ssid of the deserialized object,
											// which holds the last pattern once the loop ends.
											wifi.ssid = p;
											sqlCommands = AddEntryPointInDBTable(dir, wifi, sqlCommands, "NEPWIFI_WILDCARD");
											_log.Info("Added wildcard entry point to DB, pattern : {0}", p);
										}
										continue;
									}
									sqlCommands = AddEntryPointInDBTable(dir, wifi, sqlCommands);
								}

								tsAfterDBConstruction = DateTime.UtcNow;
								duration = tsAfterDBConstruction - tsBeforeDBConstruction;
								double dbConstructDuration = duration.TotalSeconds;
								_log.Info("  ID={0}; preparing SQL took {1} sec: success={2}", dir.DirectoryID, dbConstructDuration, dbSuccess);

								// Statements run in list order and stop at the first failure;
								// dbSuccess is then false, so the DIRECTORY_DATA row is skipped
								// and Import returns false.
								foreach (string sqlCommand in sqlCommands)
								{
									dbSuccess = _sqliteDB.ExecuteSQL(sqlCommand);
									if (!dbSuccess)
									{
										_log.Error("Error writing: {0}", sqlCommand);
										break;
									}
								}
								_log.Info("  ID={0}; Executing {1} commands took {2} sec: success={3}", dir.DirectoryID, sqlCommands.Count, (DateTime.UtcNow - tsAfterDBConstruction).TotalSeconds, dbSuccess);
							}
							else
							{
								_log.Info("No WiFiEntryPoints found in directory : {0}", dir.DirectoryFileName);
							}

							// dbSuccess stays true when the file has no entry points, so the
							// directory row is still written.
							if (dbSuccess == true)
							{
								// This UTC time is taken after the entry-point rows are written
								// and becomes LAST_IMPORTED, which IsUpdateRequired later compares
								// with the file's UTC write time. SQLite's REPLACE removes any row
								// that clashes on a unique key before it inserts, and Priority
								// goes in unquoted.
								tsBeforeDBConstruction = DateTime.UtcNow;
								string version = nepDir.version;
								string vdelim = nepDir.delimiter;

								//for the Directory data table
								string sqlDir = String.Format("REPLACE INTO DIRECTORY_DATA (DIRECTORY_ID, FILENAME, ACCOUNT, VERSION, VERSION_DELIMITER, LAST_IMPORTED, PRIORITY, ICON) VALUES (\"{0}\", \"{1}\", \"{2}\", \"{3}\", \"{4}\", \"{5}\", {6} ,\"{7}\");",
									DBQuote(dir.DirectoryID),
									DBQuote(dir.DirectoryFileName),
									DBQuote(account),
									DBQuote(version),
									DBQuote(vdelim),
									tsBeforeDBConstruction,
									dir.Priority,
									DBQuote(dir.Icon));

								success = _sqliteDB.ExecuteSQL(sqlDir);

							}
							TimeSpan totalDuration = DateTime.UtcNow - tsImport;
							double dbTotalDurationPerDir = totalDuration.TotalSeconds;
							_log.Info("Importing Directory#{0} Done: {1} sec", dir.DirectoryID, dbTotalDurationPerDir);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception returns false and bypasses the failure log below.
				_log.Info(ex);
				return false;
			}

			// Reached with success false when dir or the store is null or the directory row failed
			// to write; the early returns above never get here.
			if (success == false)
			{
				_log.Info("Import of directory ID <{0}>, filename <{1}> failed", dir.DirectoryID, dir.DirectoryFileName);
			}

			return success;
        }

        /// <summary>
        /// Builds one INSERT for an entry point into tableName, which is NEPWIFI unless another
        /// name is given, and appends it to sqlCommands. It returns that same list. Unspecified
        /// numbers and flags take the defaults from DBInt and DBBool.
        /// </summary>
        List<string> AddEntryPointInDBTable(DirectoryProperties dir, WifiEntryPoint e, List<string> sqlCommands, string tableName = "NEPWIFI")
        {
            SQLBuilder sqlBldr = new SQLBuilder();

            string account = (dir.Account != null) ? dir.Account.Name : string.Empty;

            string ssid = e.ssid;
            if (string.IsNullOrEmpty(ssid))
            {
                // A missing SSID is only logged; the row is still added with that empty value.
                _log.Error("Missing SSID");
            }
            sqlBldr.Add("SSID", ssid);

            sqlBldr.Add("SECURITY", DBInt(e.SecuritySpecified, e.Security, 0));
            sqlBldr.Add("BROADCAST", DBBool(e.BroadcastSpecified, e.Broadcast));
            sqlBldr.Add("KEYINDEX", DBInt(e.KeyFormatSpecified, e.KeyFormat, 1));
            sqlBldr.Add("KEYVALUE", DBString(e.KeyValue));
            CertificateInfo certificate = e.Certificate;
            if (certificate != null)
            {
                sqlBldr.Add("CERTISSUEDTO", DBString(certificate.IssuedTo));
                sqlBldr.Add("CERTISSUEDBYHASH", DBString(certificate.IssuedBy));

            }
            else
            {
                // With no certificate, both issuer columns are stored as empty strings rather than
                // left out.
                sqlBldr.Add("CERTISSUEDTO", "");
                sqlBldr.Add("CERTISSUEDBYHASH", "");
            }

            // Stored as "1" only when the flag is both specified and true.
            sqlBldr.Add("ISEELENABLED", (e.ISEELEnabledSpecified && e.ISEELEnabled) ? "1" : "0");
            sqlBldr.Add("AUTH_METHOD_CODE", DBString(e.AuthenticationMethod));
            sqlBldr.Add("PREFIX", DBString(e.Prefix));
            sqlBldr.Add("SUFFIX", DBString(e.Suffix));
            // MEDIA_TYPE holds the numeric value of the enum as text, not its name.
            string mt = ((int)Constants.EnumMediaType.WiFi).ToString();
            sqlBldr.Add("MEDIA_TYPE", mt);

            sqlBldr.Add("DIRECTORY_ID", dir.DirectoryID);
            sqlBldr.Add("DIRECTORY_PRIORITY", dir.Priority);
            sqlBldr.Add("DIRECTORY_ACCOUNT", account);

            // Item holds either a bool or a string. The value true stores the marker
            // UseGatewayReturned, while false, an empty string or any other type leaves
            // LOCALCONTENTURL out of the insert.
            if (e.PostConnectURL != null && e.PostConnectURL.Item != null)
            {
                if (e.PostConnectURL.Item.GetType() == typeof(bool))
                {
                    bool returnedFromGateway = Convert.ToBoolean(e.PostConnectURL.Item);
                    if (returnedFromGateway)
                    {
                        sqlBldr.Add("LOCALCONTENTURL", "UseGatewayReturned");
                    }
                }
                else
                {
                    string postConnectURL = e.PostConnectURL.Item as string;
                    if (!string.IsNullOrEmpty(postConnectURL))
                    {
                        sqlBldr.Add("LOCALCONTENTURL", postConnectURL);
                    }
                }
            }
            sqlBldr.Add("INPR", DBInt(e.INPRSpecified, e.INPR, -1));

            string sql = sqlBldr.InsertInto(tableName);
            sqlCommands.Add(sql);

            return sqlCommands;
        }

        /// <summary>
        /// Non-WiFi media and a missing file return false. Otherwise the result is false only when
        /// DIRECTORY_DATA holds a LAST_IMPORTED later than the file's UTC write time: an import at
        /// 10:05 with a file written at 10:00 gives false, and a file written at 10:10 gives true.
        /// A missing row, an empty value or an exception keeps true.
        /// </summary>
        bool IsUpdateRequired(DirectoryProperties dir)
        {
            if (dir.Media.ToUpper() != Constants.EnumMediaType.WiFi.ToString().ToUpper())
            {
                return false;
            }

            bool updateRequired = true;
            try
            {
                if (File.Exists(dir.DirectoryFileName))
                {
                    string sql = String.Format("SELECT LAST_IMPORTED FROM DIRECTORY_DATA WHERE DIRECTORY_ID = \"{0}\"", DBQuote(dir.DirectoryID));
                    if (_sqliteDB != null)
                    {
                        object result = new Object();
                        _sqliteDB.GetSingleItem(sql, out result);
                        if (result != null)
                        {

                            string lastImportedStr = result.ToString();
                            if (lastImportedStr != string.Empty)
                            {
                                // The stored text is the UTC time written by Import, so both sides
                                // of the comparison below are UTC clock times.
                                DateTime lastImported = Convert.ToDateTime(lastImportedStr);

                                DateTime fileLastMod = File.GetLastWriteTime(dir.DirectoryFileName).ToUniversalTime();
                                _log.Info("{0}: ImportedTimestamp={1} FileTimestamp={2}", dir.DirectoryFileName, lastImported, fileLastMod);

                                if (lastImported > fileLastMod)
                                {
                                    _log.Info("{0}: Already imported", dir.DirectoryFileName);
                                    updateRequired = false;
                                }
                            }
                        }
                        else
                        {
                            _log.Info("Directory {0} is not in DB", dir.DirectoryID);
                        }
                    }
                }
                else
                {
                    _log.Info("Directory {0} does not exist. Cannot update.", dir.DirectoryFileName);
                    updateRequired = false;
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            if (updateRequired == true)
            {
                _log.Info("Update is required for directory id: {0}", dir.DirectoryID);
            }

            return updateRequired;
        }

        /// <summary>
        /// Deletes all provisioned directory data in its own transaction and rolls back if the
        /// commit fails. It returns true only after a successful commit.
        /// </summary>
        public bool Clean()
        {
            bool success = false;
            try
            {
                if (OpenDatabase()) //WRITE access needed (can't be readonly)
                {
                    if (_sqliteDB != null)
                    {

                        //Wrap the DELETE in a transaction
                        if (_sqliteDB.BeginTransaction() && CleanAllProvionedData())
                        {
                            success = _sqliteDB.CommitTransaction();
                            if (!success)
                            {
                                _sqliteDB.RollbackTransaction();
                                _log.Info("Failed cleaning up provisioned data");
                            }
                        }
                    }
                    CloseDatabase();
                }
            }
            catch (Exception e)
            {
                _log.Info("Exception occured - {0}", e);
            }
            return success;
        }

        /// <summary>
        /// Deletes DIRECTORY_DATA first and, only if that succeeds, NEPWIFI and NEPWIFI_WILDCARD;
        /// the value returned is that of the NEPWIFI_WILDCARD delete. It expects an open store and
        /// runs inside its caller's transaction.
        /// </summary>
        bool CleanAllProvionedData()
        {
            bool success = false;
            if (_sqliteDB != null)
            {
                if (_sqliteDB.ExecuteSQL("DELETE FROM DIRECTORY_DATA;"))
                {
                    success = _sqliteDB.ExecuteSQL("DELETE FROM NEPWIFI;");
                    success = _sqliteDB.ExecuteSQL("DELETE FROM NEPWIFI_WILDCARD");
                }
            }
            return success;
        }

        /// <summary>
        /// Removes one directory's row and its NEPWIFI and NEPWIFI_WILDCARD entries. Returns false when the database is
        /// not open or the first delete fails.
        /// </summary>
        bool CleanProvisionedDirectory(string directoryID)
        {
            string sqlDir = String.Format("DELETE FROM DIRECTORY_DATA WHERE DIRECTORY_ID = \"{0}\"",
                DBQuote(directoryID));

            string sqlDelete;

            bool success = false;
            if (_sqliteDB != null && _sqliteDB.ExecuteSQL(sqlDir))
            {
                sqlDelete = String.Format("DELETE FROM NEPWIFI WHERE DIRECTORY_ID = \"{0}\"", DBQuote(directoryID));
                success = _sqliteDB.ExecuteSQL(sqlDelete);
                if (success)
                {
                    // Here the id is bound to the ? placeholder rather than quoted with DBQuote.
                    success = _sqliteDB.ExecuteSQL("DELETE FROM NEPWIFI_WILDCARD WHERE DIRECTORY_ID = ?", directoryID);
                }
            }
            return success;
        }
        /// <summary>
        /// Returns the parsed directory, or null when the file is missing or when reading or
        /// deserializing throws. Both cases are logged, and Import treats null as an incomplete
        /// import.
        /// </summary>
        public NetworkDirectory DeserializeDirectoryConfig(String directoryFile)
        {
            NetworkDirectory dir = null;
            if (System.IO.File.Exists(directoryFile))
            {
                try
                {
                    // The reader comes from SecuredXML.ReadXMLWithReader with UnSecureOption.None
                    // and is disposed when the using block ends.
                    using (System.IO.TextReader textreader = sydeTix.galroLor.SecuredXML.ReadXMLWithReader(directoryFile, sydeTix.galroLor.SecuredXML.UnSecureOption.None))
                    {
                        XmlSerializer deserializer = new XmlSerializer(typeof(NetworkDirectory));
                        dir = (NetworkDirectory)deserializer.Deserialize(textreader);
                    }
                }
                catch (Exception e)
                {
                    _log.Error(e);
                }
            }
            else
            {
                _log.Error("Config file '{0}' does not exist", directoryFile);
            }

            return dir;
        }
    }
}
