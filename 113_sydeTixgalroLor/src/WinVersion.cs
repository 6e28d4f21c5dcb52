/*
 * Works out once per process which Windows generation is running and a readable OS name, and
 * exposes them as read-only static fields. The static constructor compares the major and minor
 * numbers of Environment.OSVersion to set the or-above flags, then builds the names through
 * GetOSName. GetOSName maps known version numbers to fixed names and otherwise uses
 * GetOSProductName's registry read. Both name lookups swallow exceptions and yield "Unknown".
 */
using System;
using sydeTix.Constants;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    public static class WinVersion
    {
        /// <summary>
        /// The static constructor replaces these false initializers before any of the fields can be
        /// read.
        /// </summary>
        public static readonly bool XPOrAbove = false;
        public static readonly bool VistaOrAbove = false;
        public static readonly bool Win7OrAbove = false;
        public static readonly bool Win8OrAbove = false;
        public static readonly string OsShortName;
        public static readonly string OsLongName;

        static WinVersion()
        {
            OperatingSystem os = System.Environment.OSVersion;
            // The flag checks below look only at version numbers and never at the platform.
            Logic.Assert(os.Platform == PlatformID.Win32NT);

            XPOrAbove = os.Version.Major >= 5;
            VistaOrAbove = os.Version.Major >= 6;
            // Version 6.1 gives true, 6.0 gives false, and any major above 6, such as 10.0, gives
            // true; Win8OrAbove has the same shape with minor 2.
            Win7OrAbove = (os.Version.Major == 6 && os.Version.Minor >= 1) || os.Version.Major > 6;
            Win8OrAbove = (os.Version.Major == 6 && 2 <= os.Version.Minor) || os.Version.Major > 6;
            OsShortName = GetOSName();
            // A short name of "Windows 7", for example, gives "OS:: Name:Windows 7, Version:"
            // followed by the OSVersion string.
            OsLongName = String.Format("OS:: Name:{0}, Version:{1}", OsShortName, os.VersionString);
        }

        private static string GetOSName()
        {
            string os_name = "Unknown";
            try
            {
                OperatingSystem os = System.Environment.OSVersion;
                switch (os.Platform)
                {
                    case PlatformID.Win32Windows:
                        {
                            int minor = os.Version.Minor;
                            // A minor value other than 0, 10 or 90 matches no case and leaves the
                            // name as "Unknown".
                            switch (minor)
                            {
                                case 0:
                                    os_name = "Windows 95"; break;
                                case 10:
                                    os_name = "Windows 98"; break;
                                case 90:
                                    os_name = "Windows ME"; break;
                            }

                            break;
                        }
                    case PlatformID.Win32NT:
                        {
                            int major = os.Version.Major;

                            switch (major)
                            {
                                case 3:
                                    os_name = "Windws NT 3.51"; break;
                                case 4:
                                    os_name = "Windows NT 4"; break;

                                // Each break inside these ifs leaves the major switch, and a minor
                                // above 2 reaches the last break with the name still "Unknown".
                                case 5:
                                    {
                                        if (os.Version.Minor == 0)
                                        {
                                            os_name = "Windows 2000";
                                            break;
                                        }
                                        if (os.Version.Minor == 1)
                                        {
                                            os_name = "Windows XP";
                                            break;
                                        }
                                        if (os.Version.Minor == 2)
                                        {
                                            os_name = "Windows Server 2003";
                                            break;
                                        }
                                        break;
                                    }
                                case 6:
                                    switch (os.Version.Minor)
                                    {
                                        case 0:
                                            os_name = "Windows Vista"; break;
                                        case 1:
                                            os_name = "Windows 7"; break;
                                        // Minor 2 and above under major 6 have no fixed name here,
                                        // so the registry product name is used instead.
                                        default:
                                            os_name = GetOSProductName();
                                            break;
                                    }
                                    break;
                                default:
                                    //get os name from registry
                                    os_name = GetOSProductName();
                                    break;
                            }

                            break;
                        }
                    default:
                        os_name = GetOSProductName();
                        break;
                }
            }
            catch (Exception)
            {
            }

            return os_name;
        }

        /// <summary>
        /// Returns "Unknown" when the registry read throws, and otherwise passes on whatever value
        /// the read returns.
        /// </summary>
        public static string GetOSProductName()
        {
            string os_name = "Unknown";
            try
            {
                os_name = ActivePath.GetRegistryValue(Consts.LocalMachine_WindowsNTVersionRegistryPath, "ProductName");
            }
            catch (Exception)
            {
            }

            return os_name;
        }
    }
}
