using System;
using System.Collections.Generic;

namespace sydeTix.Presentation.Utils
{
    /// <summary>
    /// Small value tests the view models use: a double that is zero but for rounding, and a value
    /// that is one of several.
    /// </summary>
    public static class ValueExtensions
    {
        public static bool IsZero(this double value)
        {
            return DoubleUtil.AreClose(value, 0.0);
        }

        public static bool In<T>(this T value, params T[] values)
        {
            return Array.IndexOf(values, value) >= 0;
        }
    }
}
