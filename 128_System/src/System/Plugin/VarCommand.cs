/*
 * Keeps a process-wide, lock-guarded table of named string variables, each marked as user or
 * system and stamped with its last write time. All reads and writes go through one lock on the
 * single shared instance. Set and Delete post "System.MsgVarChanged.<name>" or
 * "System.MsgVarDeleted.<name>" through MessageCommand so registered handlers can react. Copy does
 * not touch the table directly: it resolves a tagged source string through PowerStringCommand and
 * writes the result into a tagged destination.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace System.Plugin
{
    /// <summary>
    /// Entry in the variable table. Set mutates an existing entry in place rather than replacing
    /// it, and always does so while holding the table lock.
    /// </summary>
    class Variable
    {
        public string Value;
        public bool IsUserVariable;
        /// <summary>
        /// Stored in UTC and converted to local time only when List prints it.
        /// </summary>
        public DateTime LastWriteTimeUtc;
    }

    class VarCommand
    {
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Keys compare case-insensitively, so "MyVar" and "MYVAR" name the same entry. The casing
        /// used by the first Set is the one kept and shown by List.
        /// </summary>
        private readonly Dictionary<string, Variable> _variableDict = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        
        private VarCommand()
        {
        }

        public static VarCommand Instance
        {
            get
            {
                return _instance;
            }
        }


        /// <summary>
        /// Created by the static initializer; the private constructor makes this the only instance.
        /// </summary>
        private static readonly VarCommand _instance = new VarCommand();
        
        /// <summary>
        /// Creates the entry on first use, then overwrites the value, user flag and timestamp even
        /// when the value is unchanged. The change test is ordinal, so "abc" to "ABC" counts as a
        /// change. A first Set compares against null, so it counts as a change unless the new value
        /// is also null.
        /// </summary>
        public void Set(string variableName, string variableValue, bool isUser)
        {
            bool isChanged;

            lock (_syncRoot)
            {
                Variable newVar;
                if (!_variableDict.TryGetValue(variableName, out newVar))
                {
                    newVar = new Variable();
                    _variableDict[variableName] = newVar;
                }

                isChanged = !string.Equals(newVar.Value, variableValue, StringComparison.Ordinal);

                newVar.Value = variableValue;
                newVar.IsUserVariable = isUser;
                newVar.LastWriteTimeUtc = DateTime.UtcNow;
            }

            // The change message is posted only after the lock is released, and only when the
            // value differed.
            if (isChanged)
                MessageCommand.Instance.Post("System.MsgVarChanged." + variableName, string.Empty);
        }

        /// <summary>
        /// An empty resolved source leaves the destination untouched. Any exception from either
        /// step is logged at debug level and not rethrown, so callers get no failure signal.
        /// </summary>
        public void Copy(string source, string destination, bool isUser)
        {
            try
            {
                string valueToCopy = GetValueFromSource(source);

                if (!string.IsNullOrEmpty(valueToCopy))
                {
                    SetValueToDestination(destination, valueToCopy, isUser);
                }
            }
            catch (Exception exp)
            {
                sydeTix.Bus.PluginHelper.Logger.Debug(exp.ToString());
            }
        }

        /// <summary>
        /// A null or empty source yields "" without parsing. An ArgumentException from the parser
        /// also yields "", which Copy treats as nothing to copy.
        /// </summary>
        private string GetValueFromSource(string dataSource)
        {
            StringBuilder parsedStr = new StringBuilder();

            if (!string.IsNullOrEmpty(dataSource))
            {
                try
                {
                    PowerStringCommand.Instance.Parse(dataSource, ref parsedStr);
                }
                catch (ArgumentException exp)
                {
                    sydeTix.Bus.PluginHelper.Logger.Debug(exp.ToString());
                    return string.Empty;
                }
            }

            return parsedStr.ToString();
        }

        /// <summary>
        /// An empty token does nothing. An ArgumentException or any other exception from the write
        /// is logged and swallowed.
        /// </summary>
        private void SetValueToDestination(string destinationToken, string sourceData, bool isUser)
        {
            try
            {
                if (!string.IsNullOrEmpty(destinationToken))
                {
                    try
                    {
                        PowerStringCommand.Instance.ParseAndSetData(destinationToken, sourceData, isUser);
                    }
                    catch (ArgumentException exp)
                    {
                        sydeTix.Bus.PluginHelper.Logger.Debug(exp.ToString());
                        return;
                    }
                }
            }
            catch (Exception exp)
            {
                sydeTix.Bus.PluginHelper.Logger.Debug(exp.ToString());
            }
        }

        public bool TryGet(string variableName, out string value)
        {
            bool succeeded;

            lock (_syncRoot)
            {
                Variable varItem;
                succeeded = _variableDict.TryGetValue(variableName, out varItem);
                // value is null when the name is absent.
                value = succeeded ? (value = varItem.Value) : (null);
            }

            return succeeded;
        }

        public string Get(string variableName)
        {
            string value;
            if (!TryGet(variableName, out value))
            {
                throw new ArgumentException("Variable was not found: " + variableName);
            }

            return value;
        }

        /// <summary>
        /// Unlike Set, this posts the deletion message while the lock is still held.
        /// </summary>
        public bool Delete(string variableName)
        {
            bool foundIt;

            lock (_syncRoot)
            {
                foundIt = _variableDict.Remove(variableName);

                if (foundIt)
                {
                    MessageCommand.Instance.Post("System.MsgVarDeleted." + variableName, string.Empty);
                }
            }

            return foundIt;
        }

        /// <summary>
        /// Keys are collected first because removing from a Dictionary while enumerating it throws
        /// InvalidOperationException. Each removal goes through Delete, so one deleted message is
        /// posted per variable. Delete re-enters the same lock, which a C# lock allows on the same
        /// thread.
        /// </summary>
        public int DeleteAllUserVariable()
        {
            var keyList = new List<string>();
            lock (_syncRoot)
            {
                foreach(var kvp in _variableDict)
                {
                    if (kvp.Value.IsUserVariable)
                        keyList.Add(kvp.Key);
                }

                foreach (string key in keyList)
                {
                    Delete(key);
                }
            }

            return keyList.Count;
        }

        /// <summary>
        /// Writes a two-line header, then one tab-separated row per variable in dictionary
        /// enumeration order, such as USER, myvar, "Hello", date and time. It returns 0 in every
        /// case.
        /// </summary>
        public int List(ref StringBuilder output)
        {
            lock (_syncRoot)
            {
                output.AppendLine("#Context       Variable         Value         LastModified");
                output.AppendLine("#------------------------------------------------------------------------");
                foreach (var kvp in _variableDict)
                {
                    Variable variableItem = kvp.Value;
                    DateTime lastWriteTimeLocal = variableItem.LastWriteTimeUtc.ToLocalTime();
                    output.AppendFormat("{0}\t{1}\t\"{2}\"\t{3} {4}",
                        variableItem.IsUserVariable ? "USER" : "SYS", kvp.Key, variableItem.Value, 
                        lastWriteTimeLocal.ToShortDateString(), lastWriteTimeLocal.ToLongTimeString());
                    output.AppendLine();  
                }
            }

            return 0;
        }
    }
}
