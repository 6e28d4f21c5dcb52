/*
 * Defines network filters that are bound from XML and turned into SQL that runs against the
 * mobility store. A Filter holds a Criteria, made of a table and optional where text, and a list
 * of FilterAction entries, each with a type, a target table and name/value fields. Filter.Execute
 * gets a template with placeholders such as <Table> from SqlGrammar and fills it in ExpandMacros.
 * It then runs update actions once and insert actions once for each row the criteria select. Each
 * statement passes the keyword check in ActionBase.Validate and runs on its own DBUtil connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;
using sydeTix.DataStoreHelpers;
using System.Data.Common;
using sydeTix.Logger;

namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// Selection rule bound from XML. Table and Condition feed GetResultsetSql, and Condition also
    /// fills the &lt;Condition&gt; placeholder of action statements.
    /// </summary>
    public class Criteria
    {
        [XmlElement("Table")]
        public string Table
        {
            set { _Table = value; }
            get { return _Table; }
        }

        [XmlElement("Condition")]
        public string Condition
        {
            set { _Condition = value; }
            get { return _Condition; }
        }
        
        [XmlIgnore()]
        private string _Table;
        [XmlIgnore()]
        private string _Condition;


    }
    

    /// <summary>
    /// The name attribute becomes a column name, and the element text goes into the SQL exactly as
    /// written, so quotes around string values must already be part of the XML text.
    /// </summary>
    public class Field
    {

        [XmlAttribute("name")]
        public string Name
        {
            set { _Name = value; }
            get { return _Name; }
        }

        [XmlText(typeof(string))]
        public string Value
        {
            set { _Value = value; }
            get { return _Value; }
        }

        [XmlIgnore()]
        private string _Name;
        [XmlIgnore()]
        private string _Value;

    }

    /// <summary>
    /// Maps a name attribute and one Action element to a StageAction.
    /// </summary>
    public class Stage
    {
        [XmlAttribute("name")]
        public string stage
        {
            get { return _stage; }
            set { _stage = value; }
        }

        [XmlElement("Action")]
        public StageAction action
        {
            get { return _action; }
            set { _action = value; }
        }

        [XmlIgnore()]
        private string _stage;
        [XmlIgnore()]
        private StageAction _action;

    }

    
    /// <summary>
    /// Base for actions bound from XML: a type attribute, a keyword check, and execution on a
    /// freshly opened store connection.
    /// </summary>
    public class ActionBase
    {
        private string _Type;
        protected IAppLog log_;

        public ActionBase()
        {
            log_ = new AppLog(String.Empty, true);
        }

        [XmlAttribute("type")]
        public string Type
        {
            set { _Type = value; }
            get { return _Type; }
        }
        
        static string[] _strValidTableList = new string[] {"CHARACTERIZED_NETWORKS","NETWORK_ANNOTATIONS","ANNOTATION_DEFINITION"};
        /// <summary>
        /// Matched as lower-case substrings of the whole command, so a column named "deleted_at"
        /// also causes a rejection.
        /// </summary>
        static string[] _strInvalidKeywords = new string[] { "delete", "create table", "alter table" };
        
        public virtual void Prepare(string strFilter)
        {
        }

        /// <summary>
        /// Returns true only when none of the keywords occurs, compared without regard to case. For
        /// example, "UPDATE t SET a=1; DELETE FROM t" is rejected on "delete". A null sqlCommand
        /// throws from ToLower.
        /// </summary>
        public virtual bool Validate(string sqlCommand)
        {
            log_.TraceEnter();
            bool retVal = false;
            foreach (string keyword in _strInvalidKeywords)
            {
                if (sqlCommand.ToLower().Contains(keyword.ToLower()))
                {
                    log_.Info("{0} is not valid filter",sqlCommand);
                    retVal = false;
                    break;
                }
                retVal = true;
            }
            log_.TraceExit();
            return retVal;
        }


        /// <summary>
        /// Opens a new DBUtil connection for each call and closes it in finally. Errors from
        /// ExecuteSQL are only logged, and when OpenDB returns null the command is skipped without
        /// any log entry.
        /// </summary>
        public virtual void Execute(string sqlCommand)
        {
            DBUtil dbUtil = new DBUtil();
            sydeTix.DataStoreHelpers.IRelationalDB db =  dbUtil.OpenDB();
            if (db != null)
            {
                try
                {
                    db.ExecuteSQL(sqlCommand);
                }
                catch (Exception e)
                {
                    log_.Info("Error executing query {0}, exception {1}, {2}", sqlCommand, e.Message, e.StackTrace);
                }
                finally
                {
                    // Errors while closing are swallowed, so a failing close never throws out of
                    // Execute.
                    try { dbUtil.CloseDB(); }
                    catch { ; } //eat exception
                }
            }
        }
    }
  
    /// <summary>
    /// Carries a Scripts list of Script text items and uses the same validate-then-run path as
    /// FilterAction.
    /// </summary>
    public class StageAction : ActionBase
    {
        ArrayList _scripts = new ArrayList();
        [XmlArray("Scripts")]
        [XmlArrayItem("Script", Type = typeof(Script))]
        public ArrayList Scripts
        {
            get { return _scripts; }
            set { _scripts = value; }
        }

       
        public override void Execute(string sqlCommand)
        {

            // Rejected commands are logged by Validate and otherwise dropped.
            if (Validate(sqlCommand))
            {
                base.Execute(sqlCommand);
            }
        }

        public override void Prepare(string strFilter)
        {
            throw new NotImplementedException();
        }

        public override bool Validate(string sqlCommand)
        {
            return base.Validate(sqlCommand);
        }

    }

    /// <summary>
    /// Holds one script's text, taken from the element body.
    /// </summary>
    public class Script
    {
        private string _script;

        [XmlText]
        public string ScriptValue
        {
            get { return _script; }
            set { _script = value; }
        }
    }

        /// <summary>
        /// One entry of Filter.Actions. Type chooses the SqlGrammar template, Table fills
        /// &lt;Table&gt;, and Fields fill the column and value placeholders.
        /// </summary>
        public class FilterAction : ActionBase
        {
            ArrayList _Fields = new ArrayList();
            private string _Table;

            [XmlAttribute("table")]
            public string Table
            {
                set { _Table = value; }
                get { return _Table; }
            }

            [XmlArray("Fields")]
            [XmlArrayItem("Field", Type = typeof(Field))]
            public ArrayList Fields
            {
                set { _Fields = value; }
                get { return _Fields; }
            }
            public override void Prepare(string strFilter)
            {
                throw new NotImplementedException();
            }

            public override bool Validate(string sqlCommand)
            {
                return base.Validate(sqlCommand);
            }

            public override void Execute(string sqlCommand)
            {

                // Filter calls this directly for updates, and once per selected row through
                // ReadResultSetAndExecuteActions for inserts.
                if (Validate(sqlCommand))
                {
                    base.Execute(sqlCommand);
                }

            }
        }

        /// <summary>
        /// Holds statement templates whose placeholders are the macro names wrapped in angle
        /// brackets.
        /// </summary>
        public static class SqlGrammar
        {
            /// <summary>
            /// getSqlString refers to these by index, so the order matters: 0 FieldNames, 1 Table,
            /// 2 FieldValues, 3 Condition, 4 FieldsNameValuePair.
            /// </summary>
            public static string[] _macroDefinitions = new string[] { "FieldNames", "Table", "FieldValues", "Condition", "FieldsNameValuePair" };
            public static Dictionary<string, string> _macroTable = new Dictionary<string, string>();
            private static IAppLog log_;
            /// <summary>
            /// Runs once per process and maps each name to its placeholder, for example "Table" to
            /// "&lt;Table&gt;". ExpandMacros searches the statement for exactly these strings.
            /// </summary>
            static SqlGrammar()
            {
                log_ = new AppLog(String.Empty, true);
                log_.TraceEnter();
                foreach (string macro in _macroDefinitions)
                {
                    _macroTable.Add(macro, "<" + macro + ">");
                }
                log_.TraceExit();
            }

            //----------Called from Filter.cs under ComposeSql()
            public static string getSqlString(string Command)
            {
                // Matches Command without regard to case. "Insert" yields "Insert into <Table>
                // (<FieldNames>)  values (<FieldValues>) ". Any command other than select, insert
                // or update yields an empty string, and null comes back unchanged.
                log_.TraceEnter();
                //Check null
                if (Command == null)
                {
                    return Command;
                }

                string strSql = "";

                //Convert to Lower Case
                Command = Command.ToLower();

                switch (Command)
                {

                    //
                    //--- select ------
                    //
                    case "select":
                        //create select command
                        strSql = "select (" + _macroTable[SqlGrammar._macroDefinitions[0]] + ") from " + _macroTable[SqlGrammar._macroDefinitions[1]] + " " + _macroTable[SqlGrammar._macroDefinitions[3]];
                        break;
                    //
                    //--- insert ------
                    //
                    case "insert":
                        strSql = "Insert into " + _macroTable[SqlGrammar._macroDefinitions[1]] + " (" + _macroTable[SqlGrammar._macroDefinitions[0]] + ")  values (" + _macroTable[SqlGrammar._macroDefinitions[2]] + ") ";
                        //create insert command
                        break;
                    //
                    //--- update ------
                    //
                    case "update":
                        // The where keyword is not in this template; the <Condition> expansion
                        // adds it only when a condition exists.
                        strSql = "Update " + _macroTable[SqlGrammar._macroDefinitions[1]] + " set " + _macroTable[SqlGrammar._macroDefinitions[4]] + " " + _macroTable[SqlGrammar._macroDefinitions[3]];
                        //create update command
                        break;
                }

                log_.TraceExit();

                return strSql;
            }
           
        }
        
          /// <summary>
          /// Root of one filter XML document, with each Actions item read as a FilterAction.
          /// Criteria must be set before Execute, because GetResultsetSql and the Condition
          /// expansion both read it directly.
          /// </summary>
          public class Filter
        {
            ArrayList _actions = new ArrayList();
            Criteria _criteria;
            IAppLog log_;
            public Filter()
            {
                log_ = new AppLog(String.Empty, true);
            }

            public Filter(IAppLog log)
            {
                log_ = log;
            }

            [XmlElement("Criteria")]
            public Criteria Criteria
            {
                set { _criteria = value; }
                get { return _criteria; }
            }
            [XmlArray("Actions")]
            [XmlArrayItem("Action", Type = typeof(FilterAction))]
            public ArrayList Actions
            {
                set { _actions = value; }
                get { return _actions; }
            }

            /// <summary>
            /// Runs an insert action once for each row the criteria select. Each row's Network_Name
            /// replaces the literal token CriteriaResultSet.Network_Name as a quoted string with
            /// single quotes doubled, so a'b becomes 'a''b'. All commands are collected first and
            /// run only after the reader and connection are closed, because each Execute opens its
            /// own DBUtil connection.
            /// </summary>
            private void ReadResultSetAndExecuteActions(ActionBase action, string sqlCommand)
            {
                log_.TraceEnter();
                DbDataReader reader = null;
                List<KeyValuePair<ActionBase, string>> commandlist = new List<KeyValuePair<ActionBase, string>>();
                

                string sql = GetResultsetSql();
                // With neither a table nor a condition there is no result set, and the action does
                // not run at all.
                if (sql != null)
                {
                    object dataReader = null;
                    DBUtil dbUtil = new DBUtil();
                    IRelationalDB db = dbUtil.OpenDB();
                    db.GetView(sql,out dataReader);
                    reader = dataReader as DbDataReader;
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            String networkName = reader.GetString(reader.GetOrdinal("Network_Name"));
                            string commstr = sqlCommand.Replace("CriteriaResultSet.Network_Name", "'" + networkName.Replace("'", "''") + "'");
                            commandlist.Add(new KeyValuePair<ActionBase, string>(action, commstr));
                        }
                        reader.Close();
                    }
                    
                    dbUtil.CloseDB();
                    foreach (KeyValuePair<ActionBase, string> val in commandlist)
                    {
                        val.Key.Execute(val.Value);
                    }
                 
                }
                log_.TraceExit();
            }

            /// <summary>
            /// Table CHARACTERIZED_NETWORKS with Condition x=1 gives "select * from
            /// CHARACTERIZED_NETWORKS where x=1". With neither set, the result is null.
            /// </summary>
            private string GetResultsetSql()
            {
                log_.TraceEnter();
                string sqlCommand = null;
                if (this.Criteria.Table != null && this.Criteria.Table != "")
                {
                    sqlCommand = String.Format("select * from {0}", this.Criteria.Table);
                }

                if (this.Criteria.Condition != null && this.Criteria.Condition != "")
                {
                    sqlCommand += String.Format(" where {0}", this.Criteria.Condition);
                }
                
                log_.TraceExit();
                return sqlCommand;
            }


            /// <summary>
            /// Returns null for a null action; otherwise it returns the template for action.Type
            /// with its placeholders filled. If expansion throws, the exception is logged and the
            /// template from getSqlString is returned unexpanded.
            /// </summary>
            private string ComposeSql(FilterAction action)
            {
                log_.TraceEnter();
                string sqlCommand = null;
                
                if (action == null)
                {
                    return sqlCommand;
                }

                sqlCommand = SqlGrammar.getSqlString(action.Type);

                try
                {
                    sqlCommand = ExpandMacros(action, sqlCommand);
                }
                catch (Exception e)
                {
                    log_.Error("Exception {0}",(e.InnerException ?? e).Message);
                }

                log_.TraceExit();
                

                return sqlCommand;
            }
            //----Called From Filter.cs , under ComposeSql()
            private string ExpandMacros(FilterAction action, string sqlCommand)
            {
                // Goes through every macro and replaces its placeholder with text built from the
                // action and the criteria. For an update with fields a=1 and b=2, table T and
                // condition c=3, the result is "Update T set a=1,b=2 where c=3". When the action,
                // its Fields or its Table is null, that placeholder is left in place.
                log_.TraceEnter();
                string strInsert = null;
                string strValues = null;
                string strCondition = null;
                string strAssignment = null;
                string strFilter = null;
                string strValueAssignment = null;

                
                foreach (KeyValuePair<string,string> val in SqlGrammar._macroTable)
                {
                    switch (val.Key)
                    {
                        case "FieldNames":
                            strInsert = "";
                            strFilter = "";

                            if (action == null ||
                                action.Fields == null)
                            {
                                continue;
                            }

                            foreach (Field fieldValue in action.Fields)
                            {
                                // strFilter is empty for the first field and a comma after that,
                                // so the names are joined as a,b with no leading comma.
                                strInsert += strFilter;
                                strInsert += fieldValue.Name;
                                strFilter = ",";
                            }

                            sqlCommand = sqlCommand.Replace(val.Value, strInsert);

                            break;
                        case "Table":

                            if (action == null || 
                                action.Table == null)
                            {
                                continue;
                            }

                            sqlCommand = sqlCommand.Replace(val.Value, action.Table);

                            break;
                        case "FieldValues":

                            strValues = "";
                            strValueAssignment = "";

                            if (action == null || 
                                action.Fields == null)
                            {
                                continue;
                            }

                            foreach (Field fieldValue in action.Fields)
                            {
                                strValues += strValueAssignment;
                                strValues += fieldValue.Value;
                                strValueAssignment = ",";
                            }

                            sqlCommand = sqlCommand.Replace(val.Value, strValues);


                            break;
                        case "Condition":

                            strCondition = "";

                            // An empty condition still replaces <Condition>, with an empty string,
                            // so no placeholder is left behind in select or update statements.
                            if (_criteria.Condition == null  ||
                                _criteria.Condition == "")
                            {
                                sqlCommand = sqlCommand.Replace(val.Value, strCondition);
                                continue;
                            }

                            strCondition = "where " + _criteria.Condition;

                            sqlCommand = sqlCommand.Replace(val.Value, strCondition);

                            break;
                        case "FieldsNameValuePair":

                            strAssignment = "";
                            strFilter = "";

                            if (action == null ||
                                action.Fields == null)
                            {
                                continue;
                            }

                            foreach (Field fieldValue in action.Fields)
                            {
                                strAssignment += strFilter;
                                // Each pair is written as name=value with the value unchanged, for
                                // example Score=5 or Name='x'.
                                strAssignment += fieldValue.Name + "=" + fieldValue.Value;
                                strFilter = ",";
                            }

                            sqlCommand = sqlCommand.Replace(val.Value, strAssignment);

                            break;

                    }
                
                }

                log_.TraceExit();
                return sqlCommand;
            }

            /// <summary>
            /// Only insert and update actions run; actions of other types are composed but never
            /// executed. The method returns true once the loop finishes.
            /// </summary>
            public bool Execute()
            {
                log_.TraceEnter();

                string sqlcommand;
                // Each item is cast to FilterAction, matching the XmlArrayItem type declared on
                // Actions.
                foreach (FilterAction action in Actions)
                {
                    sqlcommand = "";
                    //--- Get SQL command to execute  
                    sqlcommand = ComposeSql(action);

                    // --- INSERT ----
                    if (action.Type.ToLower() == "insert")
                    {
                        ReadResultSetAndExecuteActions(action, sqlcommand);
                    }
                    else if (action.Type.ToLower() == "update")
                    {
                        //--- UPDATE ----
                        action.Execute(sqlcommand);
                        sqlcommand = "";
                    }
                }
                log_.TraceExit();
                return true;
            }
        }
    }
