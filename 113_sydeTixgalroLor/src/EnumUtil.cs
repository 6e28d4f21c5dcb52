using System;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Enum parsing that reports failure instead of throwing; a numeric string parses to that
    /// value even when no member declares it.
    /// </summary>
    public static class EnumUtil
    {
        public static bool TryParse<T>(string value, bool ignoreCase, out T result) where T : struct
        {
            return Enum.TryParse(value, ignoreCase, out result);
        }

        public static bool TryParse<T>(string value, out T result) where T : struct
        {
            return Enum.TryParse(value, out result);
        }

        /// Whether value, of the enum's underlying type, is one that a member of T declares
        public static bool IsDefined<T>(object value) where T : struct
        {
            return Enum.IsDefined(typeof(T), value);
        }
    }
}
