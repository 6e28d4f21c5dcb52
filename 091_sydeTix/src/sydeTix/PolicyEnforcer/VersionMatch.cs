/*
 * Compares dotted version strings against patterns that may end in a wildcard "x", either as an
 * equality-by-prefix test or as a greater-or-equal test.
 */
using System;

namespace sydeTix.PolicyEnforcer
{
    public class VersionMatch
    {
        /// <summary>
        /// A compare type other than eq or geq yields false.
        /// </summary>
        static public bool IsMatching(string version, string pattern, CompareType compareType)
        {
            var res = false;
            switch (compareType) {
                case CompareType.eq:
                    res = EqualMatch(version, pattern);
                    break;
                case CompareType.geq:
                    res = GreaterOrEqualMatch(version, pattern);
                    break;
            }
            return res;
        }

        /// <summary>
        /// The trailing "x" is cut and the rest is a plain prefix test: "1.2.x" becomes "1.2.",
        /// which matches "1.2.7" but not "1.20".
        /// </summary>
        static private bool EqualMatch(string version, string pattern)
        {
            if (pattern.EndsWith("x")) {
                pattern = pattern.Substring(0, pattern.Length - 1);
            }
            return version.StartsWith(pattern);
        }

        /// <summary>
        /// Example: version "1.10.3" with pattern "1.9.x" trims the pattern to "1.9". That is not a
        /// prefix, so the parts are compared numerically: 1 equals 1, then 10 &gt; 9 gives true.
        /// Version "1.8.0" gives false at the second part.
        /// </summary>
        static private bool GreaterOrEqualMatch(string version, string pattern)
        {
            if (pattern.EndsWith("x")) {
                pattern = pattern.Substring(0, pattern.Length - 1);
            }
            if (pattern.EndsWith(".")) {
                pattern = pattern.Substring(0, pattern.Length - 1);
            }
            if (pattern == string.Empty) { // match any pattern that starts with nothing.
                return true;
            }
            // The prefix test is textual, so pattern "1.2" also accepts "1.20" here.
            if (version.StartsWith(pattern)) {
                return true;
            }

            char[] seps = new char[] { '.' };
            string[] verArray = version.Split(seps);
            string[] patArray = pattern.Split(seps);
            for (int i = 0; i < patArray.Length; i++) {
                // A version with fewer parts than the pattern fails, so "1" against "1.2" is
                // false.
                if (verArray.Length == i) {
                    return false;
                }

                string curVer = verArray[i];
                string curPat = patArray[i];

                int verNum, patNum;
                if (int.TryParse(curPat, out patNum)) {
                    // When the pattern part is numeric but the version part is not, that part is
                    // skipped; a non-numeric pattern part must match exactly.
                    if (int.TryParse(curVer, out verNum)) {
                        if (verNum > patNum) {
                            return true;
                        } else if (verNum < patNum) {
                            return false;
                        }
                    }
                } else {
                    if (curVer != curPat) {
                        return false;
                    }
                }
            }
            // All parts equal counts as greater or equal.
            return true;
        }

        public enum CompareType {
            eq,
            geq
        }
    }
}
