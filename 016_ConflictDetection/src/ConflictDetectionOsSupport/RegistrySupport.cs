/*
 * Reads, compares, writes and deletes registry entries addressed by text paths such as
 * "HKEY_LOCAL_MACHINE\SOFTWARE\Example", whose first segment names the hive. Every public method
 * first resolves the path with ParseRegistryPath and then works on the subkey under the resolved
 * root. Values travel as strings: numbers as decimal or "0x" hex text, binary as space-separated
 * bytes, and multi-strings as space-separated words.
 */
using System;
using Microsoft.Win32;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace ConflictDetectionOsSupport
{
    public class RegistrySupport
    {
        private readonly IAppLog _log;

        public RegistrySupport(IAppLog log)
        {
            _log = log;
        }
        /// <summary>
        /// With an empty valueName, answers whether the key exists; otherwise, whether that value
        /// exists under it. Any exception counts as not present.
        /// </summary>
        public bool IsRegistryPresent(string key, string valueName)
        {
            try
            {
                string hkey, subkey;
                RegistryKey root;
                bool ok = ParseRegistryPath(key, out hkey, out subkey, out root);
                if (!ok)
                    return false;

                RegistryKey k = root.OpenSubKey(subkey, false);
                if (k == null)
                    return false; // not present

                bool no_value_name = (valueName == String.Empty);
                if (no_value_name)
                    return true; // present
                // GetValue hands back the supplied default when the value is missing. A fresh
                // object, which no stored value can equal, tells a missing value apart from any
                // real one.
                var sentinel = new Object();
                Object obj = k.GetValue(valueName, sentinel);
                if (obj == null)
                    return false; // not present
                if (Object.ReferenceEquals(obj, sentinel))
                    return false; // not present
                return true; // present
            }
            catch (Exception)
            {
                // not present
                return false;
            }
        }

        /// <summary>
        /// Compares the stored value with the text in 'to', interpreting that text by the value's
        /// registry kind. Missing keys or values, unparsable text and failed casts all yield false.
        /// </summary>
        public bool IsRegistryEq(string key, string valueName, string to)
        {
            bool res = false;
            var sentinel = new Object();
            try
            {
                string hkey, subkey;
                RegistryKey root;
                bool ok = ParseRegistryPath(key, out hkey, out subkey, out root);
                if (!ok) return false;

                RegistryKey k = root.OpenSubKey(subkey, false);
                if (k == null) return false;

                object obj = k.GetValue(valueName, sentinel);
                if (obj == null) return false;
                if (Object.ReferenceEquals(obj, sentinel)) return false;

                var kind = k.GetValueKind(valueName);
                switch (kind)
                {
                    case RegistryValueKind.DWord:
                        {
                            // "0x1F" and "31" both give 31: NumBase picks base 16 or 10, and
                            // Convert.ToInt32 with base 16 accepts the 0x prefix.
                            int n = Convert.ToInt32(to, NumBase(to));
                            return (int)obj == n;
                        }
                    case RegistryValueKind.QWord:
                        {
                            long n = Convert.ToInt64(to, NumBase(to));
                            return (long)obj == n;
                        }
                    case RegistryValueKind.String:
                        { return (string)obj == to; }
                    // GetValue expands environment variables in ExpandString values by default, so
                    // 'to' is compared against the expanded text.
                    case RegistryValueKind.ExpandString:
                        { return (string)obj == to; }
                    case RegistryValueKind.Binary:
                        {
                            var barr = (byte[])obj;
                            // 'to' is a space-separated byte list whose entries each choose their
                            // own base: "0x0A 20" matches stored bytes {10, 20}. A length mismatch
                            // fails before any entry is parsed.
                            var tarr = to.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            res = true;
                            if (barr.Length != tarr.Length)
                                res = false;
                            else for (int i = 0; i < tarr.Length; i++)
                                {
                                    var b = Convert.ToByte(tarr[i], NumBase(tarr[i]));
                                    if (barr[i] != b) { res = false; break; }
                                }
                            return res;
                        }
                    case RegistryValueKind.MultiString:
                        {
                            var sarr = (string[])obj;
                            // Splitting on spaces means "a b" matches exactly the two-element
                            // value {"a", "b"}.
                            var tarr = to.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            res = true;
                            if (sarr.Length != tarr.Length)
                                res = false;
                            else for (int i = 0; i < tarr.Length; i++)
                                if (sarr[i] != tarr[i]) { res = false; break; }
                            return res;
                        }
                    default:
                        _log.Error("Unhandled RegistryValueKind: {0}", kind);
                        return false;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Writes a value, creating the key path if needed; with a non-null prefix the request is
        /// logged first. Returns false for an unknown hive or for any exception, and the exception
        /// is also logged.
        /// </summary>
        public bool SetRegistry(string prefix, string key, string valueName, string value,
                                RegistryValueKind kind = RegistryValueKind.Unknown)
        {
            if (prefix != null) _log.Info("{0}SetRegistry({1}:{2}={3})", prefix, key, valueName, value);
            var updated = true;
            try
            {
                string hkey;
                string subkey;
                RegistryKey root;
                bool ok = ParseRegistryPath(key, out hkey, out subkey, out root);
                if (!ok)
                    return false;

                // CreateSubKey opens the key writable, creating it and any missing parents.
                RegistryKey k = root.CreateSubKey(subkey);
                try
                {
                    // Determine the value kind.
                    if (kind == RegistryValueKind.Unknown)
                    {
                        // When no kind is given, an existing value keeps its current kind and a
                        // new one becomes String, so writing "5" over a DWord stores the number 5.
                        var o = k.GetValue(valueName);
                        kind = (o == null) ? RegistryValueKind.String : k.GetValueKind(valueName);
                    }
                    switch (kind)
                    {
                        case RegistryValueKind.DWord:
                            {
                                int n = Convert.ToInt32(value, NumBase(value));
                                k.SetValue(valueName, n, kind);
                                break;
                            }
                        case RegistryValueKind.QWord:
                            {
                                long n = Convert.ToInt64(value, NumBase(value));
                                k.SetValue(valueName, n, kind);
                                break;
                            }
                        case RegistryValueKind.String:
                            {
                                k.SetValue(valueName, value, kind);
                                break;
                            }
                        case RegistryValueKind.ExpandString:
                            {
                                k.SetValue(valueName, value, kind);
                                break;
                            }
                        case RegistryValueKind.Binary:
                            {
                                // "0x0A 20" becomes the bytes {10, 20}. An entry above 255, or one
                                // that is not numeric, throws, and the method returns false.
                                var barr = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                var narr = new byte[barr.Length];
                                for (int i = 0; i < barr.Length; i++)
                                    narr[i] = Convert.ToByte(barr[i], NumBase(barr[i]));
                                k.SetValue(valueName, narr, kind);
                                break;
                            }
                        case RegistryValueKind.MultiString:
                            {
                                var sarr = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                k.SetValue(valueName, sarr, kind);
                                break;
                            }
                        default:
                            _log.Error("Unhandled RegistryValueKind: {0}", kind);
                            // Other kinds are written without a kind argument, so SetValue infers
                            // one from the string value.
                            k.SetValue(valueName, value);
                            break;
                    }
                    k.Close();
                }
                finally
                {
                    // The key is disposed even when a conversion or write throws; the exception
                    // still reaches the outer catch.
                    if (k != null) ((IDisposable)k).Dispose();
                }
            }
            catch (Exception ex)
            {
                updated = false;
                _log.Error(ex);
            }
            return updated;
        }

        /// <summary>
        /// Deletes the key with all its subkeys. DeleteSubKeyTree throws when the key does not
        /// exist, so a missing key also yields false along with a logged error.
        /// </summary>
        public bool RemoveRegistry(string prefix, string key)
        {
            if (prefix != null) _log.Info("{0}RemoveRegistry({1})", prefix, key);
            var updated = true;
            try
            {
                string hkey;
                string subkey;
                RegistryKey root;
                bool ok = ParseRegistryPath(key, out hkey, out subkey, out root);
                if (!ok)
                    return false;
                root.DeleteSubKeyTree(subkey);
            }
            catch (Exception ex)
            {
                updated = false;
                _log.Error(ex);
            }
            return updated;
        }

        /// <summary>
        /// Splits a path into hive name and subkey and picks the matching root. A leading backslash
        /// is stripped by recursion, one per call. Hive names must match exactly in upper case; any
        /// other first segment logs an error and returns false with a null root.
        /// </summary>
        private bool ParseRegistryPath(string path, out string hkey, out string subkey, out RegistryKey root)
        {
            // Somehow these are seen to have strings like this:
            //  \HKEY_CURRENT_USER\...
            // instead of
            //  HKEY_CURRENT_USER\...
            if (path.StartsWith("\\"))
                return ParseRegistryPath(path.Substring(1), out hkey, out subkey, out root);

            bool parsed = true; // optimistic scenario
            // A count of 2 keeps the rest intact: "HKEY_USERS\A\B" gives "HKEY_USERS" and "A\B".
            // Without a backslash there is no ss[1], so indexing it throws into the caller's
            // catch.
            var ss = path.Split(new[] { '\\' }, 2);
            hkey = ss[0];
            subkey = ss[1];
            switch (hkey)
            {
                case "HKEY_CLASSES_ROOT":
                    root = Registry.ClassesRoot;
                    break;
                case "HKEY_CURRENT_USER":
                    {
                        // Resolved under Registry.Users by the key name that GetLoggedOnUserSID
                        // returns, opened writable, rather than through Registry.CurrentUser, the
                        // hive of this process's account. If that key cannot be opened, root is
                        // null and its later use throws into the caller's catch.
                        var uid = CurrentUserUtils.GetLoggedOnUserSID();
                        root = Registry.Users.OpenSubKey(uid, true);
                        break;
                    }
                case "HKEY_LOCAL_MACHINE":
                    root = Registry.LocalMachine;
                    break;
                case "HKEY_USERS":
                    root = Registry.Users;
                    break;
                case "HKEY_CURRENT_CONFIG":
                    root = Registry.CurrentConfig;
                    break;
                case "HKEY_PERFORMANCE_DATA":
                    root = Registry.PerformanceData;
                    break;
                default:
                    // not present
                    root = null;
                    parsed = false;

                    _log.Error("Cannot parse registry path '{0}'", path);
                    break;
            }

            return parsed;
        }

        private int NumBase(string num)
        {
            // "0x" or "0X" selects hexadecimal; anything else is read as decimal.
            if (num.StartsWith(@"0x", StringComparison.OrdinalIgnoreCase))
                return 16;
            else
                return 10;
        }
    }
}
