/*
 * Reports whether the Windows firewall is on. On major version 6 or later it asks the COM firewall
 * policy object about each active network profile; earlier systems go through WinXPSP2FireWall.
 */
using System;
using System.Linq;
using NetFwTypeLib;

namespace sydeTix
{
    class WindowsFirewall
    {
        //from NetFwTypeLib 
        private static bool CheckWindowsVistaWin7Firewall(out string comment)
        {
            // Throws on versions below 6; IsWindowsFirewallOn calls this only when the major
            // version is 6 or more.
            var version = Environment.OSVersion.Version;
            if (version.Major < 6) {
                throw new NotSupportedException("CheckWindowsVistaWin7Firewall only supports Windows Vista or Win7, OS Major: " + version.Major);
            }
            comment = String.Empty;

            INetFwPolicy2 mgr = (INetFwPolicy2)Activator.CreateInstance(
                   Type.GetTypeFromProgID("HNetCfg.FWPolicy2"));
            try {
                // CurrentProfileTypes is a bit set of active profiles. Only profiles whose bit is
                // set are queried, and any active profile with the firewall off makes the result
                // false. Example: private and public active, private on and public off gives
                // "types: 6, domain: False, private: True, public: False".
                int current = mgr.CurrentProfileTypes;
                int domain = 0x1 & current;
                int priv = 0x2 & current;
                int publ = 0x4 & current;
                bool domainEnabled = false, privateEnabled = false, publicEnabled = false;
                if (domain != 0) {
                    domainEnabled = mgr.get_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN);
                }
                if (priv != 0) {
                    privateEnabled = mgr.get_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE);
                }
                if (publ != 0) {
                    publicEnabled = mgr.get_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC);
                }
                if ((domain != 0 && !domainEnabled) || (priv != 0 && !privateEnabled) || (publ != 0 && !publicEnabled)) {
                    comment = String.Format("types: {0}, domain: {1}, private: {2}, public: {3}", current, domainEnabled, privateEnabled, publicEnabled);
                    return false;
                }

                return true;
            } catch (Exception ex) {
                comment = String.Format("Exception {0}", ex.Message);
                return false;
            }
        }

        public static bool IsWindowsFirewallOn(out string comment) 
        {
            comment = string.Empty;
            var version = Environment.OSVersion.Version;
            if (version.Major >= 6) {
                return CheckWindowsVistaWin7Firewall(out comment);
            } else {
                // The using block disposes the XP checker after its single query.
                using (var winFirewall = new WinXPSP2FireWall()) {
                    return winFirewall.IsWindowsFirewallOn();
                }
            }
        }
    }
}
