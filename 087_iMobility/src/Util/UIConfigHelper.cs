namespace iMobility.Util {
    using System;
    using System.IO;

    /// <summary>
    /// Shared null-tolerant helpers for formatting, path resolving and cloning of the config types.
    /// </summary>
    internal static class UIConfigHelper {

        /// <summary>
        /// BrushToString.
        /// </summary>
        public static string BrushToString(UIConfigBrush brush) {
            if (brush == null) {
                return "";
            }
            return brush.ToString();
        }

        /// <summary>
        /// Resolves an absolute path name.
        /// </summary>
        /// <param name="filename">Filename.</param>
        /// <returns>A full path if the file exists, otherwise the original filename.</returns>
        public static string ResolvePath(string filename) {
            // Null, empty and rooted paths are returned as given. A relative path is swapped for
            // its full path only when that file exists under the active profile, for example
            // "logo.png" becomes "<profile folder>\logo.png".
            if (!String.IsNullOrEmpty(filename) && !Path.IsPathRooted(filename)) {
                string full = Path.Combine(Utils.GetActiveProfilePath(), filename);
                
                if (File.Exists(full)) {
                    filename = full;
                }
            }
            return filename;
        }

        /// <summary>
        /// TryClone.
        /// </summary>
        public static T TryClone<T>(T item) where T: class, ICloneable {
            // Null in gives null out, so optional config parts can be copied without checks.
            if (item != null) {
                return (T)item.Clone();
            }
            return default(T);
        }
    }
}
