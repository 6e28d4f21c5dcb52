using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace iMobility.ViewModel
{
    /// <summary>
    /// The privileges of this process's token, for the client's test menu.
    /// </summary>
    internal static class ProcessUtils
    {
        private const int TokenPrivileges = 3;
        private const uint SE_PRIVILEGE_ENABLED = 0x2;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr tokenHandle, int tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupPrivilegeName(string systemName, IntPtr luid, StringBuilder name, ref int nameLength);

        /// <summary>
        /// One line a privilege of this process's token: its name and whether it is enabled.
        /// </summary>
        public static string GetPrivilegeInfo()
        {
            var sb = new StringBuilder();
            using (var identity = WindowsIdentity.GetCurrent())
            {
                int length;
                GetTokenInformation(identity.Token, TokenPrivileges, IntPtr.Zero, 0, out length);
                IntPtr buffer = Marshal.AllocHGlobal(length);
                try
                {
                    if (!GetTokenInformation(identity.Token, TokenPrivileges, buffer, length, out length))
                    {
                        return "GetTokenInformation failed: " + Marshal.GetLastWin32Error();
                    }
                    int count = Marshal.ReadInt32(buffer);
                    for (int i = 0; i < count; i++)
                    {
                        // TOKEN_PRIVILEGES: a count, then LUID_AND_ATTRIBUTES (8-byte LUID, 4-byte attributes).
                        IntPtr entry = IntPtr.Add(buffer, 4 + i * 12);
                        var name = new StringBuilder(64);
                        int nameLength = name.Capacity;
                        LookupPrivilegeName(null, entry, name, ref nameLength);
                        bool enabled = ((uint)Marshal.ReadInt32(entry, 8) & SE_PRIVILEGE_ENABLED) != 0;
                        sb.AppendFormat("{0}: {1}\n", name, enabled ? "enabled" : "disabled");
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            return sb.ToString();
        }
    }
}
