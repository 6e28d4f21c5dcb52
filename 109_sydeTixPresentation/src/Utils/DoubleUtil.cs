using System;

namespace sydeTix.Presentation.Utils
{
    /// <summary>
    /// Comparison of layout sizes that ignores the rounding noise of floating point.
    /// </summary>
    public static class DoubleUtil
    {
        private const double Epsilon = 2.2204460492503131e-016;

        /// <summary>
        /// True when the two values differ by no more than their magnitude's rounding error.
        /// </summary>
        public static bool AreClose(double value1, double value2)
        {
            if (value1 == value2)
            {
                return true;
            }
            double tolerance = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * Epsilon;
            double delta = value1 - value2;
            return -tolerance < delta && tolerance > delta;
        }
    }
}
