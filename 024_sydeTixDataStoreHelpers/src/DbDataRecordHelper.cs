/*
 * Wraps rows from an ADO.NET data reader so that columns can be read by name as typed values, with
 * no exception ever reaching the caller. Each typed getter goes through GetValue, which first asks
 * IsDBNull and then looks the column up by ordinal. A NULL cell, an unknown column or a failed
 * conversion all end in the type's default: an empty string, false or zero. GetRows turns a whole
 * reader into a lazy sequence of these wrappers.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
namespace sydeTix.DataStoreHelpers
{
    public class DbDataRecordHelper
    {
        readonly DbDataRecord _row;
        public DbDataRecordHelper(object rowObject)
        {
            // The as-cast leaves _row null when the object is not a DbDataRecord. Every later call
            // on it then throws inside a try block, so every getter returns its default.
            _row = rowObject as DbDataRecord;
        }

        private object GetValue(string column)
        {
            // Null is returned for a database NULL and also for any column that IsDBNull cannot
            // resolve, because that method answers true on failure.
            object result = null;
            if (!IsDBNull(column))
            {
                result = new object();
                try
                {
                    int index = _row.GetOrdinal(column);
                    result = _row.GetValue(index);
                }
                catch
                {
                }
            }
            return result;
        }

        public string GetString(string column)
        {
            // A null value, for instance from a NULL cell, gives string.Empty rather than null.
            string result = string.Empty;
            object value = GetValue(column);
            try
            {
                if (value != null)
                    result = Convert.ToString(value);
            }
            catch
            {
            }
            return result;
        }

        public bool GetBoolean(string column)
        {
            bool result = false;
            object value = null;
            try
            {
                value = GetValue(column);
                if (value != null)
                    result = Convert.ToBoolean(value);
            }
            catch
            {

            }
            return result;
        }

        public Double GetDouble(string column)
        {
            Double result = 0;
            object value = null;
            try
            {
                value = GetValue(column);
                if (value != null)
                    result = Convert.ToDouble(value);
            }
            catch
            {

            }
            return result;
        }

        public int GetInt32(string column)
        {
            int result = 0;
            object value = null;
            try
            {
                value = GetValue(column);
                // Convert.ToInt32 rounds fractional values to the nearest even integer, so 2.5
                // reads as 2 and 3.5 as 4. A value that does not fit, such as 3000000000, throws
                // OverflowException, which is swallowed and gives 0.
                if (value != null)
                    result = Convert.ToInt32(value);
            }
            catch
            {

            }
            return result;
        }

        public long GetInt64(string column)
        {
            long result = 0;
            object value = null;
            try
            {
                value = GetValue(column);
                if (value != null)
                    result = Convert.ToInt64(value);
            }
            catch
            {

            }
            return result;
        }

        public UInt32 GetUInt32(string column)
        {
            uint result = 0;
            object value = null;
            try
            {
                value = GetValue(column);
                // Negative values throw OverflowException in Convert.ToUInt32, so -1 reads as 0.
                if (value != null)
                    result = Convert.ToUInt32(value);
            }
            catch
            {

            }
            return result;
        }

        public bool IsDBNull(string column)
        {
            bool ret = true;
            try
            {
                // Any failure, such as an unknown column name or a null _row, is reported as true
                // (NULL), which makes GetValue skip the lookup.
                ret = _row.IsDBNull(_row.GetOrdinal(column));
            }
            catch
            {
            }
            return ret;
        }
    }

    public static class DbDataTableExtensions
    {
        public static IEnumerable<DbDataRecordHelper> GetRows(this DbDataReader dataTable)
        {

            // HasRows is checked once, here. The query is deferred, so rows are pulled from the
            // reader only while the result is enumerated, and the reader must still be open at
            // that time.
            if (dataTable != null && dataTable.HasRows)
            {
                return from c in dataTable.Cast<object>()
                       select new DbDataRecordHelper(c);
            }
            return Enumerable.Empty<DbDataRecordHelper>();
        }
    }

}
