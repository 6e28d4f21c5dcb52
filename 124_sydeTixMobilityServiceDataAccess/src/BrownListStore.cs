using System;
using System.Collections.Generic;
using System.Text;
using System.IO;   
using System.Data.Common;

using sydeTix.DataStoreHelpers;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.MobilityServiceDataAccess
{
	/// <summary>
	/// Encapsulates all the database accesses for WhiteList and BlackList DB access.
	/// Typically this file is used by engline in order to check whether a network is brown listed
	/// </summary>
	public class BrownListStore : IDisposable
	{
		#region private members

		/// <summary>
		/// Each list holds only the region files that existed and opened when the store was built;
		/// files added later are not picked up.
		/// </summary>
		List<IRelationalDB>		_w_sqlLiteDb;	// White list
		List<IRelationalDB>		_b_sqlLiteDb;	// Black list
		IAppLog					_log;

		#endregion

		#region public methods

		/// <summary>
		/// Constructor
		/// </summary>
		public BrownListStore ()
		{
			// When store creation fails, the lists stay null and both lookups then return false.
			_log	=	new AppLog("BrownListStore: ", true);
			CreateStores();
		}

		/// <summary>
		/// Dispose the store
		/// </summary>
		public void Dispose()
		{
			Close(_w_sqlLiteDb);
			Close(_b_sqlLiteDb);
		}

        /// <summary>
        /// Closes the DB List
        /// </summary>
        /// <param name="dbList">The db list.</param>
        private void Close(List<IRelationalDB> dbList)
		{
			if ( dbList != null )
			{
				dbList.ForEach(delegate (IRelationalDB db)
					{
						db.Close();
						db = null;
					});
			}
		}
		#endregion

		#region private methods

        /// <summary>
        /// Creates the stores.
        /// </summary>
        /// <returns></returns>
		private bool CreateStores()
		{
			bool createStoreRetVal = false;
			try
			{
				var whiteListRegionFiles = Consts.BrownListRegions.WhiteListRegionFiles();
				var blackListRegionFiles = Consts.BrownListRegions.BlackListRegionFiles();
				_w_sqlLiteDb =  GetStores(whiteListRegionFiles);
			    _b_sqlLiteDb = GetStores(blackListRegionFiles);
			}

			catch (Exception er)
			{
				_log.Info("Exception: Failed to create BrownListStore -> {0}", er);
			}
			
			return createStoreRetVal;
		}

		/// <summary>
		/// Incrementally add db file to the collection
		/// </summary>
		/// <param name="storeNames">storeNames</param>
		/// <returns></returns>
		private List<IRelationalDB> GetStores(string[] storeNames)
		{
			string				globalProfileConfigPath	=	ActivePath.GetGlobalProfileConfigPath();
			List<IRelationalDB> dbList					=	new List<IRelationalDB>();

			foreach (var storeName in storeNames)
			{
				// Missing region files are skipped without a log entry, so an empty list means no
				// list files were found.
				string fileName = Path.Combine(globalProfileConfigPath, storeName);
				if (!File.Exists(fileName))
				{
					continue;
				}
				IRelationalDB internalDB;
				if (CreateStore(storeName, out internalDB))
				{
					dbList.Add(internalDB);
				}
			}

			return dbList;
		}

	    /// <summary>
		/// Creates the store
		/// </summary>
		/// <param name="storeName">The name of the store</param>
		/// <returns></returns>
		private bool CreateStore ( string	storeName, out IRelationalDB db )
		{
			db					=	null;
			bool retVal			=	false;

			try
			{
				DataStoreFactory dataFactory = new DataStoreFactory();

				IDataStore dataStore = dataFactory.CreateStore ( storeName );
				if ( dataStore != null )
				{
					dataStore.Open ( accessType.ReadOnly );	// Open for read and write to execute text SQL queries

					db = dataStore as IRelationalDB;
					retVal	=	true;
				}
			}

			catch (Exception er)
			{
				_log.Error("Exception: Failed to create NetworkStore -> {0}", storeName);
				_log.Error(er);
			}

			return retVal;
		}

	    /// <summary>
        /// Formats the special SQL chars.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <returns></returns>
		private string FormatSpecialSqlChars(string val)
		{
			StringBuilder sb = new StringBuilder(val);
			// Doubling single quotes keeps an SSID such as "Joe's Cafe" from ending the quoted
			// literal in the query built below.
			sb = sb.Replace ( "'", "''" );
			return sb.ToString ();
		}

	    /// <summary>
        /// Determines whether the specified SSID is present.
        /// </summary>
        /// <param name="ssid">The SSID.</param>
        /// <param name="macAddress">The mac address.</param>
        /// <param name="type">The type.</param>
        /// <param name="dbLists">The db lists.</param>
        /// <returns>
        ///   <c>true</c> if the specified SSID is present; otherwise, <c>false</c>.
        /// </returns>
		private bool IsPresent(string ssid, ulong macAddress, string type, List<IRelationalDB> dbLists)
		{
			bool retVal = false;
			var fmtSsid = FormatSpecialSqlChars(ssid);

			// type is placed into the SQL text as a table name, so it must only be one of the
			// fixed names "whitelist" or "blacklist" passed by the public methods. The MAC is
			// compared as the decimal text of the ulong.
			var command = string.Format("SELECT ssids.id, ssids.name, {0}.mac FROM ssids INNER JOIN {1} ON ssids.id={2}.ssid_id WHERE ssids.name='{3}' AND {4}.mac='{5}'", type, type, type, fmtSsid, type, macAddress);
			object dataTable;
			DbDataReader dataReader;
			// The first database with a matching row ends the search; a query that throws in one
			// file is logged and the next file is still checked.
			foreach (IRelationalDB db in dbLists)
			{
				dataTable = new object();
				dataReader = null;
				try
				{
					db.GetView(command, out dataTable);
					dataReader = dataTable as DbDataReader;
					if (dataReader != null && dataReader.HasRows)
					{
					    retVal = true;
						_log.Verbose("found ssid:{0} in store: {1}", ssid, db.DatastoreInfo.StoreName);
				        break;
					}
				}
				catch (Exception er)
				{
                    _log.Error("Failed to get brownlist information for network={0} \n {1}", ssid, er);
				}
				finally
				{
					if (dataReader != null)
					{
						dataReader.Close();
					}
				}
			}
			
			return retVal;
		}

	    /// <summary>
        /// Determines whether the specified SSID is whitelisted.
        /// </summary>
        /// <param name="ssid">The SSID.</param>
        /// <param name="macAddress">The mac address.</param>
        /// <returns>
        ///   <c>true</c> if the specified SSID is whitelisted; otherwise, <c>false</c>.
        /// </returns>
		public bool IsWhitelisted ( string ssid, ulong macAddress)
		{
            // With no white list files loaded, every network counts as not whitelisted.
            if (_w_sqlLiteDb == null || _w_sqlLiteDb.Count == 0)
            {
                return false;
            }
            
		    return	IsPresent(ssid, macAddress, "whitelist", _w_sqlLiteDb);
		}
		
		/// <summary>
		/// Is network blacklisted
		/// </summary>
		/// <param name="ssid"></param>
		/// <param name="macAddress"></param>
		/// <returns></returns>
		public bool IsBlacklisted ( string ssid, ulong macAddress)
		{
            if (_b_sqlLiteDb == null || _b_sqlLiteDb.Count == 0)
            {
                return false;
            }

            return IsPresent(ssid, macAddress, "blacklist", _b_sqlLiteDb);
		}

		#endregion

	}
}
