/*
 * Collects column/value pairs and turns them into one SQL statement, writing each value as a
 * literal chosen by its type. Callers add pairs, then call InsertInto, UpdateInto, ReplaceInto or
 * InsertUpdate. Building clears nothing, so Clear must be called before the builder is reused for
 * another row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using sydeTix.Logger;
using System.Globalization;

namespace sydeTix.DataStoreHelpers
{
    /// <summary>
    /// Builds a single INSERT or REPLACE statement (an update is a REPLACE) from the column/value
    /// pairs added, listing the values in the same order as the column names.
    /// </summary>
    public class SQLBuilder
    {
        private const string insertCommand = "INSERT";
        private const string intoCommand = " INTO ";
        private const string commaSeparator = ", ";
        private const string quotes = "'";
        private const string doublequotes = "''";
        private const string openingBracket = "(";
        private const string closingBracket = ")";
        private const string LocaleEnglishUS = "en-US";
        private const string nullString = "null";
        private const string replaceCommand = "REPLACE";

        /// <summary>
        /// Both loops in Build walk this same dictionary without changing it, which keeps the
        /// column list and the value list in matching order.
        /// </summary>
        private Dictionary<string, object> _data;
        IAppLog log_;
        /// <summary>
        /// Creates its own logger. The other constructor takes the caller's logger.
        /// </summary>
        public SQLBuilder()
        {
            log_ = new AppLog("", true);
            Init();
        }
        public SQLBuilder(IAppLog log)
        {
            log_ = log;
            Init();
        }
        internal void Init()
        {
            _data = new Dictionary<string, object>();
        }

        public void Add(string key, object value)
        {
            // Dictionary.Add throws on a repeated column name, so each column can be added only
            // once per statement.
            _data.Add(key, value);
        }

        public void Clear()
        {
            _data.Clear();
        }

        /// <summary>
        /// true gives a REPLACE statement and false gives an INSERT.
        /// </summary>
        public string InsertUpdate(bool update, string tableName)
        {
            if (update)
            {
                return UpdateInto(tableName);
            }
            else
            {
                return InsertInto(tableName);
            }
        }

        public string InsertInto(string tableName)
        {
            return Build(insertCommand, tableName);
        }

        public string UpdateInto(string tableName)
        {
            // Produces "REPLACE INTO t(...) VALUES (...)": the row holding the same key, when the
            // key column is among those added, is replaced by the new values.
            return Build(replaceCommand, tableName);
        }

        /// <summary>
        /// Produces the same statement as UpdateInto.
        /// </summary>
        public string ReplaceInto(string tableName)
        {
            return Build(replaceCommand, tableName);
        }

        /// <summary>
        /// Table and column names are written exactly as given, without quoting; only values are
        /// turned into literals. With no pairs added, the result is an empty string. If an
        /// exception occurs, it is logged and whatever was built so far is returned.
        /// </summary>
        internal string Build(string sqlCommand, string tableName)
        {
            log_.TraceEnter();

            StringBuilder sb = new StringBuilder();
            try
            {
                if (_data.Count > 0)
                {

                    sb.Append(sqlCommand);
                    sb.Append(intoCommand);
                    sb.Append(tableName);
                    sb.Append("(");
                    bool first = true;
                    foreach (KeyValuePair<string, object> item in _data)
                    {
                        if (!first)
                        {
                            sb.Append(commaSeparator);
                        }
                        sb.Append(item.Key);
                        first = false;
                    }
                    sb.Append(") VALUES (");
                    first = true;
                    foreach (KeyValuePair<string, object> item in _data)
                    {
                        if (!first)
                        {
                            sb.Append(commaSeparator);
                        }
                        // A null value is written as the bare keyword null, not as a quoted
                        // string.
                        if (item.Value == null)
                        {
                            sb.Append(nullString);
                        }
                        else
                        {
                            if (item.Value is bool)
                            {
                                // Booleans are written as the numbers 1 and 0.
                                int val = ((bool)item.Value) ? 1 : 0;
                                sb.Append(val);
                            }
                            else if (item.Value is string)
                            {
                                string temp = string.Empty;
                                temp = item.Value.ToString();
                                // Doubling embedded single quotes keeps the literal closed, so
                                // it's becomes 'it''s'.
                                temp = temp.Replace(quotes, doublequotes);
                                sb.Append(quotes + temp + quotes);
                            }
                            else if (item.Value is double || item.Value is float || item.Value is decimal)
                            {
                                CultureInfo currentCultureInfo = null;
                                // Under a culture such as de-DE, 1.5 would be appended as 1,5, and
                                // the comma would split it into two values. Switching the thread
                                // to en-US for this one Append writes 1.5, and the previous
                                // culture is restored right after.
                                if (System.Threading.Thread.CurrentThread.CurrentCulture.Name != LocaleEnglishUS)
                                {
                                    //introduced since some languages use ',' as a decimal point instead of '.'
                                    currentCultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(LocaleEnglishUS);
                                }
                                sb.Append(item.Value);
                                if (currentCultureInfo != null)
                                {
                                    System.Threading.Thread.CurrentThread.CurrentCulture = currentCultureInfo;
                                }
                            }
                            else
                            {
                                // Other types, including integers and dates, are appended through
                                // ToString under the current culture and without quotes.
                                sb.Append(item.Value);
                            }

                        }
                        first = false;
                    }
                    sb.Append(")");
                }
            }
            catch (Exception ex)
            {
                log_.Info("Exception - {0}", ex.Message);
            }
            log_.TraceExit();
            return sb.ToString();
        }
    }
}
