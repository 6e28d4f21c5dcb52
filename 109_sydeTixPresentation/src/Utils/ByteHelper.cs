/*
 * Formats byte counts or rates as text with binary units (1024 steps), picking the unit from the
 * size. FormatBytesToString rewrites the {1} placeholder into a 'U' item on the same
 * BytesFormattable argument. The numeric item's ToString then chooses the unit and stores it, and
 * the 'U' item reads it back. A numeric format may also name a minimum unit, such as "KB1", or ask
 * for bits with a lowercase b, such as "Kb1".
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace sydeTix.Presentation.Utils {
    public static class ByteHelper {
        public const long B = 1;
        public const long KB = 1024; //1024 bytes
        public const long MB = 1048576; // 1024 kb
        public const long GB = 1073741824; //1024 mb
        public const long TB = 1099511627776; //1024gb
        static readonly string[] _units = { "B", "KB", "MB", "GB", "TB" };
        static readonly string[] _bitUnits = { "b", "Kb", "Mb", "Gb", "Tb" };
        /// <summary>
        /// Only byte unit names are keys; the case-insensitive comparer lets a bit name such as
        /// "Kb" find the index of "KB".
        /// </summary>
        static readonly Dictionary<string, int> _unitToIndex = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        static ByteHelper() {
            for (int i = 0; i < _units.Length; i++) {
                _unitToIndex[_units[i]] = i;
            }
        }
        public static string ConvertBytesToShortString(long bytes) {
            return FormatBytesToString(bytes, "{0:F1}{1}");
        }
        public static string ConvertBytesToString(long bytes) {
            return FormatBytesToString(bytes, "{0:F1} ({1})");
        }
        public static string ConvertByteRateToString(long bytes) {
            // For example 2048 becomes 2.0 after one division by 1024 and is shown as "2.0
            // (KBPS)".
            return FormatBytesToString(bytes, "{0:F1} ({1}PS)");
        }
        public static string FormatBytesToString(double bytes, string format, IFormatProvider provider = null) {
            if(format == null) throw new ArgumentNullException("format");
            // NaN and the infinities are returned as bare symbols, with no units.
            if(double.IsNaN(bytes)) return NumberFormatInfo.CurrentInfo.NaNSymbol;
            else if(double.IsPositiveInfinity(bytes)) return "∞";
            else if(double.IsNegativeInfinity(bytes)) return "-∞";
            var value = new BytesFormattable(bytes);
            // After this both placeholders refer to argument 0, so only the one value object is
            // passed.
            format = format.Replace("{1}", "{0:U}");
            provider = provider ?? NumberFormatInfo.CurrentInfo;
            // the first pass determines the units, so they are known wherever they appear in the format
            string.Format(provider, format, value);
            // For example 1536 bytes with "{0:F1}{1}" gives 1536/1024 = 1.5 and units KB, so the
            // result is "1.5KB".
            return string.Format(provider, format, value);
        }
        class BytesFormattable : IFormattable {
            public BytesFormattable(double bytes) {
                Bytes = bytes;
            }
            public double Bytes {
                get;
                set;
            }
            public double Value {
                get;
                set;
            }
            public string Units {
                get;
                set;
            }
            public override string ToString() {
                return Bytes.ToString();
            }
            public string ToString(string format, IFormatProvider formatProvider) {
                format = format ?? string.Empty;
                // Returns the units stored by the latest numeric formatting of this object; before
                // any numeric formatting this is null, which string.Format writes as empty.
                if (format.Length > 0 && char.ToUpperInvariant(format[0]) == 'U') return Units;
                bool isBits = false;
                int maxDivision = 0;
                // A two-letter unit prefix such as "KB1" sets a minimum of one division and leaves
                // "F1" as the number format, and a lowercase second letter, as in "Kb1", switches
                // to bits. The single-letter "B" or "b" prefix is handled the same way. Any other
                // format reaches double.ToString unchanged, with no minimum unit.
                if (format.Length > 1 && char.ToUpperInvariant(format[1]) == 'B' && _unitToIndex.TryGetValue(format.Substring(0, 2), out maxDivision)) {
                    isBits = format[1] == 'b';
                    format = 'F' + format.Substring(2);
                }
                else if (format.Length > 0 && char.ToUpperInvariant(format[0]) == 'B' && _unitToIndex.TryGetValue(format.Substring(0, 1), out maxDivision)) {
                    isBits = format[0] == 'b';
                    format = 'F' + format.Substring(1);
                }
                var adjusted = isBits ? Bytes * 8 : Bytes;
                int division;
                for (division = 0; division < _units.Length - 1 && division < maxDivision; division++) adjusted /= 1024;
                // Keeps dividing while the value would show as 1000 or more at one decimal,
                // stopping at TB. For example 1,048,000 bytes is 1023.4 after one division, still
                // at least 999.5, so one more division gives about 0.9995, printed as "1.0" MB.
                for (; division < _units.Length - 1 && adjusted >= 999.5; division++) adjusted /= 1024;
                maxDivision = Math.Max(maxDivision, division);
                // "F?" drops the decimal when it would be zero: 2.04 rounds to 2.0 and to 2, so F0
                // prints "2"; 2.5 keeps F1 and prints "2.5".
                if (string.Equals(format, "F?", StringComparison.InvariantCultureIgnoreCase)) {
                    format = Math.Round(adjusted, 1) - Math.Round(adjusted, 0) == 0 ? "F0" : "F1";
                }
                var result = adjusted.ToString(format);
                Units = isBits ? _bitUnits[maxDivision] : _units[maxDivision];
                return result;
            }
        }
    }
}
