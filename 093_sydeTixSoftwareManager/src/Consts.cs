/*
 * Builds the HKLM subkey paths for the client key and its config key once, when the type is first
 * used. In a 64-bit process, where the pointer size is 8, the paths go under Wow6432Node, so
 * 64-bit and 32-bit builds address the same keys.
 */
using System;

namespace sydeTix.SoftwareManager
{
    public static class Consts
    {
        #region Registry
        public static readonly string LocalMachine_MobilityClientConfigRegistryPath;
        public static readonly string LocalMachine_MobilityClientRegistryPath;

        static Consts()
        {
            bool is64bit = IntPtr.Size == 8;

            string path = @"Software\";
            if (is64bit)
            {
                path += @"Wow6432Node\";
            }
            LocalMachine_MobilityClientConfigRegistryPath = path + @"OM\MobilityClientConfig\";
            LocalMachine_MobilityClientRegistryPath = path + @"OM\MobilityClient";
        }

        #endregion Registry
    }
}
