using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using sydeTix.Logger;

namespace sydeTix.DataStoreHelpers
{

	/// <summary>
	/// Specialization of AbstractDataStore for handling a SQLite datastore
	/// <para>
	/// This store supports the methods applicable for a Relational DB store ie., GetView(), GetSingleItem(), ExecuteSQL() and ExecuteSQLScript()
	/// </para>
	/// </summary>
	public class SQLiteStore : AbstractDataStore, IRelationalDB
	{
        /// <summary>
        /// Counts open connections across every SQLiteStore instance; Open increments it and Close
        /// decrements it, so the two calls must stay paired.
        /// </summary>
        static int _reference = 0;

        public SQLiteStore(IDatastoreDescriptor datastoreDescriptor) : base(datastoreDescriptor)
        {
            _connection = new SQLiteConnection();
        }

        public SQLiteStore(string datastoreLocation) : base(datastoreLocation)
        {
            _datastoreDescriptor.StorageMedia = storageType.RelationalDB_SQLite;
            _datastoreDescriptor.AllowedAccess = accessType.ReadWrite;
            _connection = new SQLiteConnection();
        }

        public SQLiteStore(IDatastoreDescriptor datastoreDescriptor, IAppLog log) : base(datastoreDescriptor, log)
        {
            _connection = new SQLiteConnection();
        }

        /// <summary>
        /// Wraps a connection and transaction owned by the caller; Close and Dispose on this store
        /// will still close that shared connection.
        /// </summary>
        public SQLiteStore(SQLiteConnection connectionParam, SQLiteTransaction transactionParam,
                                IDatastoreDescriptor datastoreDescriptor, IAppLog log)
            : base(datastoreDescriptor, log)
        {
            _connection = connectionParam;
            _transaction = transactionParam;

        }

        /// <summary>
        /// Opens a given datastore with specified access privileges
        /// <para> Aggregates 1 reference on the shared connection count </para>
        /// <para>
        ///	1.	Raises 'InSufficientPrivilegeException',
        /// 	*If write access is requested on a read-only store
        /// 
        ///	2.	Any other failure (null connection, null connection string, SQLite errors)
        /// 	is logged and 'false' is returned
        /// </para>
        /// </summary>
        /// <param name="requestedAccess">is value of type 'accessType'</param>
        public override bool Open(accessType requestedAccess)
        {
            bool retVal = false;
            // Cleared before any check, so a failed or skipped open always leaves IsOpen false.
            IsOpen = false;

            try
            {
                // Write access on a read-only store is refused before the connection is touched;
                // this exception is the only failure that reaches the caller.
                if (accessType.ReadOnly == DatastoreInfo.AllowedAccess && accessType.ReadWrite == requestedAccess)
                {
                    //raise an assert, its programming error! We are trying an unavilable access pattern
                    Logic.Assert(false, "There's no write access on this store");
                    throw new InSufficientPrivilegeException("Access type mismatch. Only 'readonly' access is allowed on this database.");
                }

                if (null == _connection)
                {
                    throw new ArgumentNullException("An object of class SQLiteConnection can not be null");
                }

                if (DatastoreInfo.PhysicalResource == null)
                {
                    throw new ArgumentNullException("ConnectionString can not be null");
                }

                // An already open connection is left as it is: no increment, and the method
                // returns false even though the connection is usable.
                if (ConnectionState.Closed == _connection.State)
                {
                    // format of the datastore location is that of a connection string for SQLite.
                    _connection.ConnectionString = DatastoreInfo.PhysicalResource;

                    _connection.Open();
                    // Incremented only after Open succeeds, so a throwing Open never changes the
                    // count.
                    System.Threading.Interlocked.Increment(ref _reference);

                    IsOpen = true;
                    retVal = true;
                }
            }
            catch (SQLiteException ex)
            {
				string message = string.Format("{0}:Open - Failed. <{1}>", GetType(), ex.Message);
				_log.Error (message);
				Logic.Fail(message);
            }
            catch (Exception ex)
            {
				string message = string.Format("{0}:Open - Failed. <{1}>", GetType(), ex.Message);
                _log.Error(message);
                Logic.Assert(false, message);

                // a privilege mismatch is passed on to the caller
                if (ex is InSufficientPrivilegeException)
                {
                    throw ex;
                }
            }

            return retVal;
        }

        public override void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Closes an open, connected datastore and releases the connection
        /// <para> 	Removes 1 reference on the shared connection count </para>
        /// <para>
        ///	Returns 'false' when the store is not connected or closing fails.
        /// </para>
        /// </summary>
        ///
        public override bool Close()
        {
            bool retVal = false;

            try
            {
                // Closing a store that is not open is treated as a programming error; in release
                // builds it just returns false.
                Logic.Assert((null != _connection) && ConnectionState.Open == _connection.State, "An oject of class-SQLiteConnection is invalid or database is not connected");

                if (null != _connection && ConnectionState.Open == _connection.State)
                {
                    _connection.Close();
                    // Decremented only when a connection was really closed, matching the increment
                    // in Open.
                    System.Threading.Interlocked.Decrement(ref _reference);
                    retVal = true;

                    IsOpen = false;
                }
            }
            catch (SQLiteException ex)
            {
				_log.Error("{0}:Close - Failed. <{1}>", GetType(), ex.Message);
            }

            return retVal;
        }

        ///**********************************************************
        ///						ITransactable Members
        ///**********************************************************

        public bool BeginTransaction()
        {
            bool retVal = false;

            try
            {
                Logic.Assert(null != _connection, "Connection object is invalid");
                Logic.Assert((null != _connection) && ConnectionState.Open == _connection.State, "Begintransaction is attempted on a disconnected database");

                if ((null != _connection) && ConnectionState.Open == _connection.State)
                {
                    // Only one transaction is tracked; a second BeginTransaction replaces the
                    // reference to the first one.
                    _transaction = _connection.BeginTransaction();

                    if (null != _transaction)
                    {
                        retVal = true;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                _log.Error("Failed with error <{0}>", ex.Message);
            }

            return retVal;
        }

        public bool CommitTransaction() 
        {
            bool result = false;
            SQLiteErrorCode errCode = CommitTransactionInternal(ref result);
            // Only Locked or Busy errors are retried; any other failure returns false at once.
            if (!result && (errCode == SQLiteErrorCode.Locked || errCode == SQLiteErrorCode.Busy))
            {
                // Runs up to 201 more attempts 50 ms apart, so a busy database can block the
                // calling thread for about 10 seconds.
                for (int retryAttempt = 0; retryAttempt <= 200; retryAttempt++)
                {
                    System.Threading.Thread.Sleep(50);
                    CommitTransactionInternal(ref result);
                    if (result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns Done both on success and when the guard skips the commit; callers must check
        /// result, not the code, to know whether the commit happened.
        /// </summary>
        internal SQLiteErrorCode CommitTransactionInternal(ref bool result)
        {
            result = false;
            try
            {
                Logic.Assert(null != _connection, "Connection object is invalid");
                Logic.Assert((null != _connection) && ConnectionState.Open == _connection.State, "CommitTransaction is attempted on a disconnected database");
                Logic.Assert(null != _transaction, "CommitTransaction is attempted on an invalid transaction");

                if ((null != _connection) && ConnectionState.Open == _connection.State && null != _transaction)
                {
                    _transaction.Commit();
                    result = true;
                }
            }
            catch (SQLiteException ex)
            {
                _log.Error("Failed with error <{0}>", ex.Message);
                return ex.ResultCode;
            }

            return SQLiteErrorCode.Done;
        }

        public bool RollbackTransaction()
        {
            bool retVal = false;

            try
            {
                Logic.Assert(null != _connection, "Connection object is invalid");
                Logic.Assert((null != _connection) && ConnectionState.Open == _connection.State, "RollbackTransaction is attempted on a disconnected database");
                Logic.Assert(null != _transaction, "RollbackTransaction is attempted on an invalid transaction");

                if ((null != _connection) && ConnectionState.Open == _connection.State && null != _transaction)
                {
                    _transaction.Rollback();
                    retVal = true;
                }

            }
            catch (SQLiteException ex)
            {
                _log.Error("Failed with error <{0}>", ex.Message);
            }

            return retVal;
        }

		/// <summary>
		/// Get a view - for the given SQL, the parameters and the values into the objects KEY and VALUE.
		/// <para>
        /// For every successful retrieval 1 resource object is aggregated on SQL object that's being returned (SQLiteDataReader). 
		/// It's client's responsibility to 'Dispose()' every returned reference at the earliest. Failing to do so may cause 
		/// a memory leak and would cause the application to run out of memory eventually. 'Dispose()' method of the returned object could be 
        /// also called through 'using { // statements }' clause for the cleaner code.
		/// </para>
        /// <para>
		/// NOTE: This method returns an open datstore 'Reader'. Therefore, the code calling GetView() cannot call ExecuteNonQuery() until the reader object is closed. 
        /// The SQLiteDataReader object should be closed when it is not needed any more and before invoking ExecuteNonQuery on the connection object
		/// </para>
        /// <para>
        ///	This method does not raise an exception when it fails to invoke. It returns 'false' to indicate so.
        /// </para>
		/// </summary>
		/// <param name="sql">Sql statement to be executed</param>
		/// <param name="itemValue">returned reader object, on successful else 'null'</param>
		/// <param name="parameters">An object of type 'params'</param>

		public bool GetView(string sql, out object itemValue, params object[] parameters)
        {
            bool retVal = false;

            itemValue = null;

            SQLiteCommand command = null;

            try
            {
                Logic.Assert(null != _connection, "Connection object is invalid");
                Logic.Assert((null != _connection) && ConnectionState.Open == _connection.State, "GetView is attempted on a disconnected database");

                if ((null != _connection) && ConnectionState.Open == _connection.State)
                {
                    command = new SQLiteCommand(sql, _connection);

                    AddParameters(command, parameters);

                    SQLiteDataReader reader = command.ExecuteReader();

                    itemValue = reader;

                    retVal = true;
                }
            }
            catch (SQLiteException ex)
            {
				// Braces are blanked out before logging, probably because the logger treats the
				// SQL text as a format string.
				if (sql != null && sql.IndexOf ("{") != -1) {
					sql = sql.Replace ('{', ' ');
					sql = sql.Replace ('}', ' ');
				}
				_log.Error("{0}:GetView - Failed. <{1}> <{2}>: {3}", GetType (), sql ?? "", ex.Message, ex.StackTrace);
            }
            catch (Exception ex)
            {
				string message = string.Format ("{0}:GetView - Failed. <{1}> {2}", GetType (), ex.Message, ex.StackTrace);
				 _log.Error (message);
				Logic.Assert (false, message);
            }
            finally
            {
                // Disposing the command here does not close the returned reader; the caller still
                // owns the reader.
                if (null != command)
                {
                    command.Dispose();
                }
            }

            return retVal;
        }

		/// <summary>
		/// Get a single item - executes 'scalar' SQL for the given SQL, the parameters and the values into
		/// the 'object itemValue'.
		/// </summary>
		/// <param name="sql">SQl to executed</param>
		/// <param name="itemValue">returned object KEY and VALUE</param>
		/// <param name="parameters">Specifies the parameters to match against the object KEY and 'always' to 
		/// match it's VALUE</param>
		/// <returns>'True' for success</returns>
		public bool GetSingleItem(string sql, out object itemValue, params object[] parameters) 
		{
			bool retVal = false;

			itemValue = null;

			SQLiteCommand command = null;

			try
			{
				Logic.Assert(null != _connection, "Connection object is invalid");
				Logic.Assert((null != _connection) && ConnectionState.Open == _connection.State, "GetSingleItem is attempted on a disconnected database");

				if ((null != _connection) && ConnectionState.Open == _connection.State)
				{
					command = new SQLiteCommand(sql, _connection);

					AddParameters(command, parameters);
	
					// ExecuteScalar yields the first column of the first row, or null when there
					// are no rows.
					itemValue = command.ExecuteScalar();

					retVal = true;
				}
			}
			catch (SQLiteException ex)
			{
				if (sql != null && sql.IndexOf ("{") != -1) {
					sql = sql.Replace ('{', ' ');
					sql = sql.Replace ('}', ' ');
				}
				_log.Error ("{0}:GetSingleItem - Failed. <{1}> <{2}>: {3}", GetType (), sql ?? "", ex.Message, ex.StackTrace);
			}
			finally
			{
				if (null != command)
				{
					command.Dispose();
				}
			}
			return retVal;
		}

		#region --- ISQLExecutable Members ---

		/// <summary>
		/// Executes various SQL EXCEPT 'SELECT' and Associated Parameters with it
		/// </summary>
		/// <param name="sql">Various SQL except 'SELECT'</param>
		/// <param name="parameters">Associated Parameters (Except EXPRESSION data type) with 'Sql'</param>
		/// 
		/// <returns>'True' when SQL is successful, otherwise 'False'</returns>
		public bool ExecuteSQL(string sql, params object[] parameters) 
		{
			bool retVal = false;
			SQLiteCommand command = null;
            // Guarded by the store's allowed access, not by the access requested in Open.
            if (accessType.ReadOnly == DatastoreInfo.AllowedAccess)
            {
                _log.Error("ExecuteSQL - Failed, datastore was opened with Readonly permissions");
				return retVal;
            }

			try
			{
				Logic.Assert(null != _connection, "Connection object is invalid");
				Logic.Assert((null != _connection) && ConnectionState.Open == _connection.State, "ExecuteSQL is attempted on a disconnected database");

				if ((null != _connection) && ConnectionState.Open == _connection.State)
				{
					command = new SQLiteCommand(sql, _connection);

					AddParameters(command, parameters);

					command.ExecuteNonQuery(); // Returning value is ignored
					// Disposed early as well as in finally; the second Dispose is expected to do
					// nothing.
					command.Dispose();
					retVal = true;				
				}
			}
			catch (SQLiteException ex)
			{
				if (sql != null && sql.IndexOf ("{") != -1) {
					sql = sql.Replace ('{', ' ');
					sql = sql.Replace ('}', ' ');
				}
				_log.Error ("{0}:ExecuteSQL - Failed. <{1}> <{2}>: {3}", GetType (), sql ?? "", ex.Message, ex.StackTrace);
			}
		    finally
			{
				if (null != command)
				{
					command.Dispose();
				}
			}

			return retVal;
		}

		/// <summary>
		/// Reads the SQL script from the given file and executes it on the connected datastore
		/// </summary>
		/// <param name="scriptFilePath">path of the SQL script file</param>
		/// <returns>'True' when the script is executed successfully, otherwise 'False'</returns>
		public bool ExecuteSQLScript(string scriptFilePath)
		{
			bool retVal = false;
            if (accessType.ReadOnly == DatastoreInfo.AllowedAccess)
            {
                _log.Error("ExecuteSQL - Failed, datastore was opened with Readonly permissions");
                return retVal;
            }

			// A missing file throws here, before the read-only and connection checks are reached.
			StreamReader reader = new StreamReader(scriptFilePath);

			Logic.Assert(null != reader);

			string sqlScript = "";

			if (null != reader)
			{
				sqlScript = reader.ReadToEnd();
                reader.Close();
			}
			
			// Check if we have physical connection with the Datastore first
			// it's a programming error to execute script when there's no connection
			Logic.Assert(null != _connection, "Connection object is invalid");
			Logic.Assert((null != _connection) && ConnectionState.Open == _connection.State, "ExecuteSQLScript is attempted on a disconnected database");
			
			if ((null != _connection) && ConnectionState.Open == _connection.State)
			{
				// The whole file runs as one command with no parameters; a null array is passed,
				// which AddParameters skips.
				retVal = ExecuteSQL(sqlScript, null);
			}

			return retVal;
		}

		/// <summary>
		/// Adds each of the invididual data object to parameters of SQLiteCommand.<para/>
		/// Ensure that Insert statements are properly worded such that the data 
		/// is inserted in correct order.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="parameters"></param>
		void AddParameters(SQLiteCommand command, object[] parameters)
		{
			if (parameters != null) {
                foreach (object p in parameters)
	            {
		            SQLiteParameter param = (SQLiteParameter)command.CreateParameter();

		            param.Direction = ParameterDirection.Input;
                    object value = p;

                    // we only support the C# basic datatypes currently 
                    // also, We are not too concerned with the datetime value as SQl query language
                    // will let client specify it's own date methods.
                    if ((p.GetType() == typeof(int)) || (p.GetType() == typeof(Int64)) || (p.GetType() == typeof(short)) ||
                        (p.GetType() == typeof(float)) || (p.GetType() == typeof(double)) || (p.GetType() == typeof(Decimal)))
                    {
                        param.DbType = DbType.Decimal;
                    }
                    else if (p.GetType() == typeof(DateTime))
                    {
                        param.DbType = DbType.DateTime;
                    }
                    else
                    {
                        param.DbType = DbType.String;
                        // A null element would throw at GetType above, so parameter arrays must
                        // not contain nulls.
                        if (p.GetType() != typeof(string))
                        {
                            value = string.Format("{0}", p);
                        }
                    }
                    param.Value = value;

		            // finally adding the parameter to the SQl Command
		            command.Parameters.Add(param);
	            }
			}
		}
		#endregion

		#region --- Private Members ---

		private SQLiteConnection _connection;
		private SQLiteTransaction _transaction;

		#endregion
	}

}
