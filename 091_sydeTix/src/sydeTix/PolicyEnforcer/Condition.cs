using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using sydeTix.Logger;
using sydeTix.Utils;

namespace sydeTix.PolicyEnforcer
{
    #region Condition

    /// <summary>
    /// A C# variant of a configured condition.
    /// </summary>
    public class Condition
    {
        public readonly string Key;
        public readonly Config.ConditionType ConfigCondition;
        public readonly Config.ActionOnFailure Action;

        public Condition(Config.ConditionType condition)
        {
            // Key computation is delegated so that it can be replaced in tests.
            ConditionKey ck = new ConditionKey();    // algorithm in a separate class, to be mockable
            this.Key = ck.Key(condition);
            this.ConfigCondition = condition;
            this.Action = condition.ActionOnFailure;
        }
    }
    
    /// <summary>
    /// Condition built from code rather than config; Source records where it came from.
    /// </summary>
    public class ConditionTop : Config.ConditionType
    {
        public readonly string Source;

        public ConditionTop(string source, Config.ActionOnFailure action)
        {
            this.ActionOnFailure = action;
            this.Source = source;
        }
    }

    #endregion Condition

    #region ListStringSearch class

    /// <summary>
    /// Thread-safe, case insensitive, cached client for searching a delimited list.
    /// </summary>
    class ListStringSearch
    {
        public void Clear()
        {
            lock (_syncRoot)
            {
                _cache.Clear();
            }
        }

        /// <summary>
        /// Keys compare without case, so lists differing only in case share one parsed set.
        /// </summary>
        Dictionary<string, HashSet<string>> _cache = new Dictionary<string,HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        readonly object _syncRoot = new object();
        readonly char[] _separator;

        public ListStringSearch(params char[] separator)
        {
            // An empty separator array would make Split break on whitespace, so at least one is
            // required.
            if (separator.Length == 0)
                throw new ArgumentException("must be at least one seperator.");
            _separator = separator;
        }

        /// <summary>
        /// Case insensitive search through a parsed delimited list of strings.  For example, the
        /// string "jkl" will be found in the list "abc|def|ghi|jkl|mno" when the separator
        /// is the '|' character.
        /// </summary>
        /// <param name="target">The string to search for. "jkl"</param>
        /// <param name="container">The delimited list we are searching. "abc|def|ghi|jkl|mno"</param>
        /// <returns>True if the string is found, else false.</returns>
        public bool Search(string target, string container)
        {
            lock (_syncRoot)
            {
                HashSet<string> hash;
                // Each distinct container is parsed once and cached until Clear; the cache grows
                // with every new list seen.
                if (!_cache.TryGetValue(container, out hash))
                {
                    hash = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // Empty entries are dropped, so "a||b" gives {a, b} and an empty target is
                    // never found.
                    string[] split = container.Split(_separator, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string s in split)
                        hash.Add(s);
                    _cache[container] = hash;
                }

                bool result = hash.Contains(target);
                return result;
            }
        }
    }

    #endregion ListStringSearch
}
