/*
 * Compares two dot-separated version strings segment by segment. A segment is read as an integer
 * when the first string's segment parses, and as literal text otherwise; isComparable reports when
 * the strings cannot be ordered.
 */
namespace ConflictDetection.XmlExpressions {
    using System;

    public class VersionCompare {
        public static int Compare(string v1, string v2, out bool isComparable) {
            isComparable = true;

            if(v1 == v2) {
                return 0;
            }

            var splitter = new char[] { '.' };
            var v1f = v1.Split(splitter);
            var v2f = v2.Split(splitter);

            var len = Math.Min(v1f.Length, v2f.Length);
            for(var i = 0; i < len; i++) {
                var s1 = v1f[i];
                var s2 = v2f[i];

                int n1;
                if(int.TryParse(s1, out n1)) {
                    int n2;
                    if(int.TryParse(s2, out n2)) {
                        var n = (n1 - n2);
                        if(n != 0) {
                            // Only the sign is meaningful: "1.10" against "1.9" returns 1.
                            return (n1 - n2);
                        }
                    }
                    else {
                        // A numeric segment facing a non-numeric one cannot be ordered.
                        isComparable = false;
                        return 0;
                    }
                }
                else if(s1 == s2) {
                    // Move onto the next word
                }
                else {
                    // Different letters
                    isComparable = false;
                    return 0;
                }
            }

            // All shared segments matched, so the one with more segments ranks higher: "1.2"
            // against "1.2.0" returns -1.
            return v1f.Length - v2f.Length;
        }
    }
}
