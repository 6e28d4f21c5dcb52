/*
 * Saves and reads back snapshots of network traffic counters in the "MobilityDB" store. Each save
 * writes one NETWORK_STATISTIC row under a new id and, in the same transaction, one row carrying
 * that id in the adapter, named-network or venue table. Each read joins the two tables and keeps
 * only the newest row for its key. Ids come from a static counter shared by all instances. The
 * counter is seeded from the table's highest id when the first instance is built and is raised
 * before each save. The data classes carry the values that are written and read.
 */
using System;
using System.Data;
using System.Data.Common;

using sydeTix.BasicStructs;
using sydeTix.ConfigMgr;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.DataStoreHelpers;

namespace sydeTix.MobilityServiceDataAccess
{
	/// <summary>
	/// Base for the three statistic kinds. The first five properties are the current-sample values
	/// written on save; their getters are internal, so only this assembly reads them, and no Get
	/// method fills them. TotalsSince and the total and peak properties are restored from the
	/// newest row; MonitoringStarted is saved but never read back.
	/// </summary>
	public abstract class NetworkStatisticData : INetworkStatisticData
	{
		public long BytesReceived
		{
			internal get;
			set;
		}

		public long BytesSent
		{
			internal get;
			set;
		}

		public int DownloadDataRate
		{
			internal get;
			set;
		}

		public long Speed
		{
			internal get;
			set;
		}

		public int UploadDataRate
		{
			internal get;
			set;
		}

		/// <summary>
		/// Read back from TOTAL_UPLOAD_BYTES and TOTAL_DOWNLOAD_BYTES of the newest row.
		/// </summary>
		public long TotalBytesSent
		{
			get;
			set;
		}

		public long TotalBytesReceived
		{
			get;
			set;
		}

		/// <summary>
		/// Written as text with Convert.ToString and parsed back with Convert.ToDateTime, both of
		/// which use the current culture.
		/// </summary>
		public DateTime TotalsSince
		{
			get;
			set;
		}

		/// <summary>
		/// Stored in MONITORING_STARTED; objects returned by the Get methods keep DateTime's
		/// default here.
		/// </summary>
		public DateTime MonitoringStarted
		{
			get;
			set;
		}

		public int MaxUploadDataRate
		{
			get;
			set;
		}

		public int MaxDownloadDataRate
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Adapter snapshot. AdapterGUID is stored as its Convert.ToString text in ADAPTER_ID, and that
	/// text is the lookup key when reading.
	/// </summary>
	public class AdapterStatisticData : NetworkStatisticData, IAdapterStatisticData
	{
		public AdapterId AdapterGUID
		{
			get;
			set;
		}

		public string FriendlyName
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Venue snapshot. The discovered venue id is translated into a VENUE row id before saving or
	/// reading.
	/// </summary>
	public class VenueStatisticData : NetworkStatisticData, IVenueStatisticData
	{
		public string DiscoveredVenueID
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Named-network snapshot keyed by network name plus media type; the media type is stored as
	/// its integer enum value.
	/// </summary>
	public class NamedNetworkStatisticData : NetworkStatisticData, INamedNetworkStatisticData
	{
		public string NetworkName
		{
			get;
			set;
		}

		public EnumMediaType Media
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Encapsulates all the database accesses for network statistics
	/// </summary>
	public class NetworkStatisticsStore : INetworkStatisticsStore, IDisposable
	{
		/// <summary>
		/// The join conditions below spell out the table names literally, so changing a constant
		/// alone would not update them.
		/// </summary>
		internal const string StatisticsTableName = "NETWORK_STATISTIC";
		internal const string NamedNetworkStatisticsTableName = "NETWORK_STATISTIC_NETWORK";
		internal const string AdapterStatisticsTableName = "NETWORK_STATISTIC_ADAPTER";
		internal const string VenueStatisticsTableName = "NETWORK_STATISTIC_VENUE";

		private IDataStoreFactory dataFactory = new DataStoreFactory();
		private IRelationalDB sqlLiteDb;
		private IDataStore dataStore;
		private IAppLog _log = new AppLog("", true);

		/// <summary>
		/// Static, so every instance draws ids from one sequence. It is seeded only while it is
		/// still 0, and each save pre-increments it. Example: if the highest stored id is 41, the
		/// seed is 42 and the first save uses 43. With an empty table, the seed is 1 and the first
		/// save uses 2.
		/// </summary>
		private static long networkStatisticID = 0;

		public NetworkStatisticsStore()
		{
			// The store is opened without a null check, so CreateStore must return a store here.
			dataStore = dataFactory.CreateStore("MobilityDB");
			sqlLiteDb = dataStore as IRelationalDB;

			dataStore.Open(accessType.ReadOnly);	// Open for read and write to execute text SQL queries

			if (networkStatisticID == 0)
			{
				networkStatisticID = GetNextNetworkStatisticID();
			}
		}

		/// <summary>
		/// Returns the newest adapter snapshot, or null when no row matches or any step throws; an
		/// exception is logged and not rethrown.
		/// </summary>
		public IAdapterStatisticData GetAdapterStatistics(AdapterId adapterGUID)
		{
			AdapterStatisticData adapterStatistics = null;
			try
			{
				// Sorting newest first and reading one row returns only the most recent saved
				// snapshot for the adapter. The ids rise with each save; SAVED_DATETIME is
				// culture-formatted text, which does not sort in time order.
				string sql = "select * from " + StatisticsTableName + " inner join " + AdapterStatisticsTableName +
							 " on NETWORK_STATISTIC.NETWORK_STATISTIC_ID = NETWORK_STATISTIC_ADAPTER.NETWORK_STATISTIC_ID" +
							 " where ADAPTER_ID = ? order by NETWORK_STATISTIC.NETWORK_STATISTIC_ID desc";

				object resultDataSet = null;
				// The adapter id is bound in the same string form that SaveAdapterStatistics
				// stores.
				sqlLiteDb.GetView(sql, out resultDataSet, Convert.ToString(adapterGUID) ?? string.Empty);
				DbDataReader dataReader = resultDataSet as DbDataReader;

				// HasRows followed by a single Read takes at most one row, the first in descending
				// id order.
				if (dataReader.HasRows)
				{
					if (dataReader.Read())
					{
						adapterStatistics = new AdapterStatisticData();
						adapterStatistics.AdapterGUID = adapterGUID;
						adapterStatistics.TotalBytesSent = dataReader.GetInt64(dataReader.GetOrdinal("TOTAL_UPLOAD_BYTES"));
						adapterStatistics.TotalBytesReceived = dataReader.GetInt64(dataReader.GetOrdinal("TOTAL_DOWNLOAD_BYTES"));
						// Parses the text that SaveNetworkStatistics wrote with the current
						// culture.
						adapterStatistics.TotalsSince = Convert.ToDateTime(dataReader.GetString(dataReader.GetOrdinal("TOTALS_SINCE")));

						adapterStatistics.MaxUploadDataRate = dataReader.GetInt32(dataReader.GetOrdinal("MAX_UPLOAD_RATE"));
						adapterStatistics.MaxDownloadDataRate = dataReader.GetInt32(dataReader.GetOrdinal("MAX_DOWNLOAD_RATE"));
					}
				}

				dataReader.Close();
			}
			catch (Exception e)
			{
				_log.Error("Exception caught: {0}, {1}", e.Message, e.StackTrace);
			}

			return adapterStatistics;
		}

		public void SaveAdapterStatistics(IAdapterStatisticData adapterStatistics)
		{
			try
			{
				// The id is taken before the transaction starts, so a save that is skipped or
				// rolled back still consumes it and leaves a gap in the sequence.
				long currentStatisticID = ++networkStatisticID;

				// If BeginTransaction returns false, nothing is written.
				if (sqlLiteDb.BeginTransaction())
				{
					bool dbStatus = SaveNetworkStatistics(currentStatisticID, adapterStatistics);

					// The adapter row goes in only after the base row was inserted; otherwise the
					// transaction is rolled back.
					if (dbStatus)
					{
						string sql = "INSERT INTO " + AdapterStatisticsTableName + "(NETWORK_STATISTIC_ID, ADAPTER_ID, ADAPTER_FRIENDLY_NAME) " +
									 "VALUES(" + Convert.ToString(currentStatisticID) +
									 ",?,?)";

						// Only the id is concatenated into the SQL; the adapter id and friendly
						// name are bound as parameters, with null sent as an empty string.
						sqlLiteDb.ExecuteSQL(sql, Convert.ToString(adapterStatistics.AdapterGUID) ?? string.Empty, adapterStatistics.FriendlyName ?? string.Empty);

						sqlLiteDb.CommitTransaction();
					}

					else
					{
						sqlLiteDb.RollbackTransaction();
					}
				}
			}
			catch (Exception e)
			{
				_log.Error("Exception caught: {0}, {1}", e.Message, e.StackTrace);
			}
		}

		/// <summary>
		/// Same newest-row read as for adapters, keyed by name and media. The media goes into the
		/// SQL as its integer value, and the name is bound, with null sent as an empty string.
		/// </summary>
		public INamedNetworkStatisticData GetNamedNetworkStatistics(string networkName, EnumMediaType media)
		{
			NamedNetworkStatisticData namedNetworkStatistics = null;
			try
			{
				// Get the latest stats saved for this network and media
				string sql = "select * from " +
							 StatisticsTableName + " inner join " + NamedNetworkStatisticsTableName +
							 " on NETWORK_STATISTIC.NETWORK_STATISTIC_ID = NETWORK_STATISTIC_NETWORK.NETWORK_STATISTIC_ID" +
							 " where NETWORK_NAME = ? and MEDIA_TYPE = " + (int)media +
							 " order by NETWORK_STATISTIC.NETWORK_STATISTIC_ID desc";

				object resultDataSet = null;
				sqlLiteDb.GetView(sql, out resultDataSet, networkName ?? string.Empty);
				DbDataReader dataReader = resultDataSet as DbDataReader;

				if (dataReader.HasRows)
				{
					if (dataReader.Read())
					{
						namedNetworkStatistics = new NamedNetworkStatisticData();
						// Name and media are copied from the arguments, not from the row.
						namedNetworkStatistics.NetworkName = networkName;
						namedNetworkStatistics.Media = media;
						namedNetworkStatistics.TotalBytesSent = dataReader.GetInt64(dataReader.GetOrdinal("TOTAL_UPLOAD_BYTES"));
						namedNetworkStatistics.TotalBytesReceived = dataReader.GetInt64(dataReader.GetOrdinal("TOTAL_DOWNLOAD_BYTES"));
						namedNetworkStatistics.TotalsSince = Convert.ToDateTime(dataReader.GetString(dataReader.GetOrdinal("TOTALS_SINCE")));

						namedNetworkStatistics.MaxUploadDataRate = dataReader.GetInt32(dataReader.GetOrdinal("MAX_UPLOAD_RATE"));
						namedNetworkStatistics.MaxDownloadDataRate = dataReader.GetInt32(dataReader.GetOrdinal("MAX_DOWNLOAD_RATE"));
					}
				}

				dataReader.Close();
			}
			catch (Exception e)
			{
				_log.Error("Exception caught: {0}, {1}", e.Message, e.StackTrace);
			}

			return namedNetworkStatistics;
		}

		public void SaveNamedNetworkStatistics(INamedNetworkStatisticData networkStatistics)
		{
			try
			{
				long currentStatisticID = ++networkStatisticID;

				if (sqlLiteDb.BeginTransaction())
				{
					bool dbStatus = SaveNetworkStatistics(currentStatisticID, networkStatistics);

					if (dbStatus)
					{
						// The media integer is concatenated into the SQL and the name is bound as
						// a parameter.
						string sql = "INSERT INTO " + NamedNetworkStatisticsTableName + "(NETWORK_STATISTIC_ID, NETWORK_NAME, MEDIA_TYPE) " +
									 "VALUES(" + Convert.ToString(currentStatisticID) +
									 ", ?" +
									 ", " + ((int)networkStatistics.Media).ToString() + ")";

						sqlLiteDb.ExecuteSQL(sql, networkStatistics.NetworkName ?? string.Empty);
					}

					sqlLiteDb.CommitTransaction();
				}
			}
			catch (Exception e)
			{
				_log.Error("Exception caught: {0}, {1}", e.Message, e.StackTrace);
			}
		}

		public IVenueStatisticData GetVenueStatistics(string discoveredVenueID)
		{
			VenueStatisticData venueStatistics = null;
			try
			{
				// The discovered id is first resolved to a VENUE row; -1 means there is no such
				// venue, and the method then returns null without querying statistics.
				long venueID = GetVenueID(discoveredVenueID);

				if (venueID >= 0)
				{
					// venueID is a number read from the database, so concatenating it keeps the
					// statement numeric.
					string sql = "select * from " +
								 StatisticsTableName + " inner join " + VenueStatisticsTableName +
								 " on NETWORK_STATISTIC.NETWORK_STATISTIC_ID = NETWORK_STATISTIC_VENUE.NETWORK_STATISTIC_ID" +
								 " where VENUE_ID = " + venueID +
								 " order by NETWORK_STATISTIC.NETWORK_STATISTIC_ID desc";

					object resultDataSet = null;
					sqlLiteDb.GetView(sql, out resultDataSet);
					DbDataReader dataReader = resultDataSet as DbDataReader;

					if (dataReader.HasRows)
					{
						if (dataReader.Read())
						{
							venueStatistics = new VenueStatisticData();
							venueStatistics.DiscoveredVenueID = discoveredVenueID;
							venueStatistics.TotalBytesSent = dataReader.GetInt64(dataReader.GetOrdinal("TOTAL_UPLOAD_BYTES"));
							venueStatistics.TotalBytesReceived = dataReader.GetInt64(dataReader.GetOrdinal("TOTAL_DOWNLOAD_BYTES"));
							venueStatistics.TotalsSince = Convert.ToDateTime(dataReader.GetString(dataReader.GetOrdinal("TOTALS_SINCE")));

							venueStatistics.MaxUploadDataRate = dataReader.GetInt32(dataReader.GetOrdinal("MAX_UPLOAD_RATE"));
							venueStatistics.MaxDownloadDataRate = dataReader.GetInt32(dataReader.GetOrdinal("MAX_DOWNLOAD_RATE"));
						}
					}

					dataReader.Close();
				}
			}
			catch (Exception e)
			{
				_log.Error("Exception caught: {0}, {1}", e.Message, e.StackTrace);
			}

			return venueStatistics;
		}

		public void SaveVenueStatistics(IVenueStatisticData venueStatistics)
		{
			try
			{
				// The counter is advanced even when the venue turns out to be unknown and nothing
				// is saved.
				long currentStatisticID = ++networkStatisticID;

				long venueID = GetVenueID(venueStatistics.DiscoveredVenueID);

				if (venueID >= 0)
				{
					if (sqlLiteDb.BeginTransaction())
					{
						bool dbStatus = SaveNetworkStatistics(currentStatisticID, venueStatistics);

						if (dbStatus)
						{
							string sql = "INSERT INTO " + NetworkStatisticsStore.VenueStatisticsTableName + "(NETWORK_STATISTIC_ID, VENUE_ID) " +
										 "VALUES(" + Convert.ToString(currentStatisticID) +
										 "," + Convert.ToString(venueID) + ")";

							sqlLiteDb.ExecuteSQL(sql);
						}

						sqlLiteDb.CommitTransaction();
					}
				}
			}
			catch (Exception e)
			{
				_log.Error("Exception caught: {0}, {1}", e.Message, e.StackTrace);
			}
		}

		/// <summary>
		/// Closes the store opened in the constructor; the static id counter is not reset.
		/// </summary>
		public void Dispose()
		{
			dataStore.Close();
		}

		/// <summary>
		/// Writes the NETWORK_STATISTIC row shared by all three kinds and returns ExecuteSQL's
		/// result. Without writing, it returns false when the object is not a NetworkStatisticData,
		/// because the internal getters exist only on that class.
		/// </summary>
		private bool SaveNetworkStatistics(long statistcsID, INetworkStatisticData statistics)
		{
			var retVal = false;
			NetworkStatisticData networkStatistics = statistics as NetworkStatisticData;
			if (networkStatistics != null)
			{
				// Every value is concatenated into the SQL: numbers through Convert.ToString, and
				// the three dates as quoted current-culture text. SAVED_DATETIME is the local time
				// at the moment of saving.
				string sql = "INSERT INTO " + StatisticsTableName +
							 "(NETWORK_STATISTIC_ID, SAVED_DATETIME, CONNECTION_SPEED, UPLOAD_BYTES, DOWNLOAD_BYTES, UPLOAD_RATE, DOWNLOAD_RATE, " +
							 "MAX_UPLOAD_RATE, MAX_DOWNLOAD_RATE, TOTAL_UPLOAD_BYTES, TOTAL_DOWNLOAD_BYTES, MONITORING_STARTED, TOTALS_SINCE)" +
							 "VALUES (" + Convert.ToString(statistcsID) +
							 ",'" + Convert.ToString(DateTime.Now) + "'" +
							 "," + Convert.ToString(networkStatistics.Speed) +
							 "," + Convert.ToString(networkStatistics.BytesSent) +
							 "," + Convert.ToString(networkStatistics.BytesReceived) +
							 "," + Convert.ToString(networkStatistics.UploadDataRate) +
							 "," + Convert.ToString(networkStatistics.DownloadDataRate) +
							 "," + Convert.ToString(networkStatistics.MaxUploadDataRate) +
							 "," + Convert.ToString(networkStatistics.MaxDownloadDataRate) +
							 "," + Convert.ToString(networkStatistics.TotalBytesSent) +
							 "," + Convert.ToString(networkStatistics.TotalBytesReceived) +
							 ",'" + Convert.ToString(networkStatistics.MonitoringStarted) + "'" +
							 ",'" + Convert.ToString(networkStatistics.TotalsSince) + "'" +
							 ")";

				retVal = sqlLiteDb.ExecuteSQL(sql);
			}

			return retVal;
		}

		/// <summary>
		/// Uses max(VENUE_ID), so several VENUE rows with the same discovered id resolve to the
		/// highest one. Exceptions are not caught here; both callers catch and log them.
		/// </summary>
		private long GetVenueID(string discoveredVenueID)
		{
			long venueID = -1;

			string sql = "select max(VENUE_ID) from VENUE where DISCOVERED_VENUE_ID = ?";

			object resultDataSet = null;
			sqlLiteDb.GetView(sql, out resultDataSet, discoveredVenueID ?? string.Empty);
			DbDataReader dataReader = resultDataSet as DbDataReader;

			if (dataReader.HasRows)
			{
				if (dataReader.Read())
				{
					// An aggregate always yields a row, so a missing venue appears as DBNull and
					// leaves -1.
					if (dataReader.GetValue(0) != DBNull.Value)
					{
						venueID = dataReader.GetInt64(0);
					}
				}
			}

			dataReader.Close();

			return venueID;
		}

		/// <summary>
		/// Returns one past the highest stored id, or 1 for an empty table or after a logged error;
		/// the constructor uses it as the seed for the shared counter.
		/// </summary>
		private long GetNextNetworkStatisticID()
		{
			long newNetworkStatisticId = 1;

			try
			{
				string sql = "select max(NETWORK_STATISTIC_ID) from " + StatisticsTableName;

				object resultDataSet = null;
				sqlLiteDb.GetView(sql, out resultDataSet);
				DbDataReader dataReader = resultDataSet as DbDataReader;

				if (dataReader.HasRows)
				{
					if (dataReader.Read())
					{
						// max over an empty table yields a single DBNull row, and this check keeps
						// the default of 1 in that case.
						if (dataReader.GetValue(0) != DBNull.Value)
						{
							newNetworkStatisticId = dataReader.GetInt64(0) + 1;
						}
					}
				}

				dataReader.Close();
			}
			catch (Exception e)
			{
				_log.Error("Exception caught: {0}, {1}", e.Message, e.StackTrace);
			}

			return newNetworkStatisticId;
		}
	}
}
