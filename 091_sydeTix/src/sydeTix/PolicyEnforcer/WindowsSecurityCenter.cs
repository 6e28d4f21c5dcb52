/*
 * Queries Windows Security Center through WMI for antivirus and firewall products. Antivirus state
 * is read from the SecurityCenter2 namespace through a productState bit mask, falling back to the
 * older SecurityCenter namespace and its boolean properties. The firewall check picks the
 * namespace by OS major version. Each check stops at the first product reported as running.
 */
using System;

using System.Management;

namespace sydeTix.PolicyEnforcer
{
    class WindowsSecurityCenter
    {
        /// <summary>
        /// Status levels reported for the antivirus product.
        /// </summary>
        public enum ProgramStatus
        {
            NotRunning,
            RunningAndOldSignature,
            RunningAndUpToDate
        }

        /// <summary>
        /// Bit in productState tested for "running"; OldSignature is tested only once this bit is
        /// set.
        /// </summary>
        const uint Running = 0x1000;// (4096)
        const uint OldSignature = 0x010; // (16)

        /// <summary>
        /// If the SecurityCenter2 query finds no running product or throws, the older namespace is
        /// queried, and its results overwrite all three outputs.
        /// </summary>
        public static bool CheckAntivirus(out string AvName, out ProgramStatus status, out uint rawStateCode)
        {
            try {
                if (CheckAntivirus2(out AvName, out status, out rawStateCode)) {
                    return true;
                }
            } catch (Exception) {
            }
            return CheckAntivirus1(out AvName, out status, out rawStateCode);
        }

        // for windows above xp: vista, win7
        public static bool CheckAntivirus2(out string AvName, out ProgramStatus status, out uint rawStateCode)
        {
            // Outputs start as not running, with an empty name and a zero state, so they are
            // defined when no product is listed.
            string path = @"\\.\root\SecurityCenter2";

            status = ProgramStatus.NotRunning;
            AvName = "";
            rawStateCode = 0;
            bool found = false;
            using (var searcher = new ManagementObjectSearcher(path, "SELECT * FROM AntivirusProduct")) {
                using (var collection = searcher.Get()) {
                    foreach (ManagementBaseObject item in collection) {
                        // productState is parsed from its string form. A state with both the
                        // Running and OldSignature bits gives RunningAndOldSignature; one with
                        // only Running gives RunningAndUpToDate.
                        UInt32 itemState = UInt32.Parse(item.GetPropertyValue("productState").ToString());
                        String displayName = item.GetPropertyValue("displayName").ToString();

                        // Name and state are taken from every product examined, so on a false
                        // result they describe the last product listed, not a running one.
                        AvName = displayName;
                        rawStateCode = itemState;

                        if ((itemState & Running) == Running) {
                            if ((itemState & OldSignature) == OldSignature) {
                                status = ProgramStatus.RunningAndOldSignature;
                            } else {
                                status = ProgramStatus.RunningAndUpToDate;
                            }
                            found = true;
                            break;
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// The older namespace has no productState, so rawStateCode is always 0 here; on-access
        /// scanning stands for running and productUptoDate for current signatures.
        /// </summary>
        public static bool CheckAntivirus1(out string AvName, out ProgramStatus status, out uint rawStateCode)
        {
            string path = @"\\.\root\SecurityCenter";

            AvName = "";
            rawStateCode = 0;
            status = ProgramStatus.NotRunning;
            bool found = false;

            using (var searcher = new ManagementObjectSearcher(path, "SELECT * FROM AntivirusProduct")) {
                using (var collection = searcher.Get()) {
                    foreach (ManagementBaseObject item in collection) {
                        Boolean onAccess = Boolean.Parse(item.GetPropertyValue("onAccessScanningEnabled").ToString());
                        Boolean uptodate = Boolean.Parse(item.GetPropertyValue("productUptoDate").ToString());
                        String displayName = item.GetPropertyValue("displayName").ToString();

                        AvName = displayName;
                        rawStateCode = 0;
                        {
                            if (onAccess) {
                                if (uptodate) {
                                    status = ProgramStatus.RunningAndUpToDate;
                                } else {
                                    status = ProgramStatus.RunningAndOldSignature;
                                }
                                found = true;
                                break;
                            }
                        }
                    }
                }
            }
            return found;
        }


        /// <summary>
        /// Major version below 6 uses the older SecurityCenter namespace; anything else uses
        /// SecurityCenter2.
        /// </summary>
        public static bool CheckFirewall(out string fwName)
        {
            var version = Environment.OSVersion.Version;

            bool res = false;
            if (version.Major < 6) {
                res = CheckXPFirewall(out fwName);
            } else {
                res = CheckVistaAndAboveFirewall(out fwName);
            }
            return res;
        }

        #region private helpers
        /// <summary>
        /// Case-insensitive search for a property named Enabled or onAccessScanningEnabled; returns
        /// its exact stored name, or an empty string when neither exists.
        /// </summary>
        private static string GetFireWallStatusPropName(ManagementObject item)
        {
            string result = string.Empty;
            var props = item.Properties;
            foreach (PropertyData data in props) {
                if (data.Name.ToUpper() == "Enabled".ToUpper() || data.Name.ToUpper() == "onAccessScanningEnabled".ToUpper()) {
                    result = data.Name;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Queries the local machine by name. Products without either status property are skipped,
        /// and the first one whose status is true ends the search with true. fwName holds the last
        /// product examined.
        /// </summary>
        private static bool CheckXPFirewall(out string fwName)
        {
            bool res = false;
            fwName = string.Empty;

            var path = "\\\\" + Environment.MachineName + "\\root\\SecurityCenter";
            using (var searcher = new ManagementObjectSearcher(path, "SELECT * FROM FirewallProduct")) {
                using (var collection = searcher.Get()) {
                    foreach (ManagementBaseObject item in collection) {
                        string productName = item.GetPropertyValue("displayName").ToString(); 
                        fwName = productName;


                        String fwStatusName = GetFireWallStatusPropName(item as ManagementObject);
                        if (!String.IsNullOrEmpty(fwStatusName)) {
                            Boolean on = Boolean.Parse(item.GetPropertyValue(fwStatusName).ToString());
                            if (on) {
                                res = true;
                                break;
                            }
                        }
                    }
                }
            }
            return res;
        }

        // this method is for vista and above. Not support Windows XP because XP does not have security center 2
        private static bool CheckVistaAndAboveFirewall(out string fwName)
        {
            // Only the Running bit of productState matters here; signature bits are ignored.
            bool res = false;
            fwName = string.Empty;

            var path = "\\\\" + Environment.MachineName + "\\root\\SecurityCenter2";
            using (var searcher = new ManagementObjectSearcher(path, "SELECT * FROM FirewallProduct")) {
                using (var collection = searcher.Get()) {
                    foreach (ManagementBaseObject item in collection) {
                        string productName = item.GetPropertyValue("displayName").ToString();
                        fwName = productName;

                        UInt32 itemState = UInt32.Parse(item.GetPropertyValue("productState").ToString());
                        if ((itemState & Running) == Running) {
                            res = true;
                            break;
                        }
                    }
                }
            }
            return res;
        }


        #endregion

        /// <summary>
        /// Interactive console loop of up to 1000 antivirus checks. 'q' or 'g' ends it at once; any
        /// other key waits for a line before the next check. The WinXPSP2FireWall instance is
        /// disposed on every exit path.
        /// </summary>
        public static void Test()
        {
            using (new WinXPSP2FireWall()) {
                int n = 0;
                while (n++ < 1000) {
                    string name;
                    ProgramStatus Status;
                    uint state;

                    bool res = CheckAntivirus(out name, out Status, out state);
                    Console.WriteLine(res ? "Security Center Antivirus is enabled." : "Security Center Antivirus is disabled.");
                    Console.WriteLine();

                    char ch = Console.ReadKey().KeyChar;
                    if (ch == 'q') {
                        return;
                    }
                    if (ch == 'g') {
                        Console.WriteLine("collect.");
                        return;
                    }
                    Console.ReadLine();
                }
            }
        }
    }
}
