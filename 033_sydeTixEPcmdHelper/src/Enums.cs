/*
 * Parses enum names without regard to case through a per-type lookup table. The table is built on
 * the first request for each type and reused afterwards.
 */
using sydeTix.Logger;
using System;
using System.Collections.Generic;

namespace sydeTix.EPcmdHelper
{
    internal static class Enums
    {
        /// <summary>
        /// Holds one name-to-value map per enum type. It is filled lazily without a lock.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, object>> _typeToEnumValues =
            new Dictionary<Type, Dictionary<string, object>>();
        /// <summary>
        /// Returns false with default(T) for a null, empty or unknown key. For example, "okcancel"
        /// matches MsgBoxButton.OKCancel.
        /// </summary>
        public static bool TryParse<T>(string key, out T value)
            where T : struct
        {
            object result = null;
            var type = typeof(T);

            Dictionary<string, object> hash;
            if (!_typeToEnumValues.TryGetValue(type, out hash))
            {
                Logic.Assert(type.IsEnum, "Type {0} is not an Enum type", type);
                hash = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var val in Enum.GetNames(type))
                    hash[val] = Enum.Parse(type, val);
                _typeToEnumValues[type] = hash;
            }
            var ret = !string.IsNullOrEmpty(key) && hash.TryGetValue(key, out result);
            value = ret ? (T)result : default(T);
            return ret;
        }
    }
}
