using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using sydeTix.Constants;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Facts about the user logged on at the console, for code that may run as that user (the UI)
    /// or as the local system account (the service). In the service the user is reached through
    /// the token of the active console session.
    /// </summary>
    public class CurrentUserUtils
    {
        private const string KEY_LANGUAGE = "Language";
        private const string KEY_DEFAULT_LANGUAGE = "DefaultLanguage";
        private const string KEY_ALLOW_USER_MODIFY_LOCALE = "AllowUserModifyLocale";
        private const string AppUserModelId = "sydeTix.MobilityClient";

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();
        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);

        private WindowsImpersonationContext _impersonationContext;

        /// <summary>
        /// The machine-wide data folder of the product, e.g. C:\ProgramData\NGC.
        /// </summary>
        public static string GetCommonUserAppDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Consts.NGC_FOLDER_NAME);
        }

        /// <summary>
        /// The logged-on user's data folder of the product, e.g. C:\Users\joe\AppData\Roaming\NGC.
        /// The service finds the user's profile folder under ProfileList by the user's SID; an
        /// empty string when there is no such user.
        /// </summary>
        public static string GetCurrentUserAppDataPath()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (IsSystemContext())
            {
                using (RegistryKey profile = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + GetLoggedOnUserSID()))
                {
                    string profilePath = profile == null ? null : profile.GetValue("ProfileImagePath") as string;
                    if (string.IsNullOrEmpty(profilePath))
                    {
                        return string.Empty;
                    }
                    appData = Path.Combine(profilePath, @"AppData\Roaming");
                }
            }
            return Path.Combine(appData, Consts.NGC_FOLDER_NAME);
        }

        /// <summary>
        /// The SID of the logged-on user, or an empty string when there is none.
        /// </summary>
        public static string GetLoggedOnUserSID()
        {
            try
            {
                using (WindowsIdentity identity = GetLoggedOnUserIdentity())
                {
                    return identity.User.Value;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The name (DOMAIN\user) of the logged-on user, or an empty string when there is none.
        /// </summary>
        public static string GetCurrentLoggedInUsername()
        {
            try
            {
                using (WindowsIdentity identity = GetLoggedOnUserIdentity())
                {
                    return identity.Name;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The locale the user chose (Language under the user's preferences), else the machine's
        /// default language, else the locale of the operating system.
        /// </summary>
        public static string GetUserLocale()
        {
            string locale = null;
            try
            {
                using (RegistryKey key = OpenLoggedOnUserKey(Consts.CurrentUser_MobilityPreferencesRegistryPath))
                {
                    if (key != null)
                    {
                        locale = key.GetValue(KEY_LANGUAGE) as string;
                    }
                }
                if (string.IsNullOrEmpty(locale))
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath))
                    {
                        if (key != null)
                        {
                            locale = key.GetValue(KEY_DEFAULT_LANGUAGE) as string;
                        }
                    }
                }
            }
            catch (Exception)
            {
                locale = null;
            }
            return string.IsNullOrEmpty(locale) ? CultureInfo.CurrentUICulture.Name : locale;
        }

        /// <summary>
        /// Whether the user may choose the client's language: yes unless the machine's client key
        /// holds AllowUserModifyLocale = 0.
        /// </summary>
        public static bool GetAllowUserModifyLocale()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath))
                {
                    object value = key == null ? null : key.GetValue(KEY_ALLOW_USER_MODIFY_LOCALE);
                    return value == null || Convert.ToInt32(value) != 0;
                }
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Gives the process the client's application id, so that the windows of the client's
        /// programs share one taskbar button; false where the shell cannot do it.
        /// </summary>
        public static bool TrySetTaskbarGrouping()
        {
            try
            {
                return SetCurrentProcessExplicitAppUserModelID(AppUserModelId) == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// From the service, makes the calling thread act as the logged-on user until
        /// UndoImpersonateCurrentLoggedOnUser; a process that already runs as the user stays as it is.
        /// True when the thread now acts as the user, false when no logged-on user can be reached.
        /// </summary>
        public bool ImpersonateCurrentLoggedOnUser()
        {
            if (!IsSystemContext())
            {
                return true;
            }
            try
            {
                using (WindowsIdentity identity = GetLoggedOnUserIdentity())
                {
                    _impersonationContext = identity.Impersonate();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return _impersonationContext != null;
        }

        public void UndoImpersonateCurrentLoggedOnUser()
        {
            if (_impersonationContext != null)
            {
                _impersonationContext.Undo();
                _impersonationContext.Dispose();
                _impersonationContext = null;
            }
        }

        /// <summary>
        /// The access token of the logged-on user (the process's own token when it runs as the
        /// user), or null when there is no such user.
        /// </summary>
        public static SafeAccessTokenHandle GetCurrentUserToken()
        {
            try
            {
                if (!IsSystemContext())
                {
                    return WindowsIdentity.GetCurrent().AccessToken;
                }
                IntPtr token;
                return WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out token) ? new SafeAccessTokenHandle(token) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The folder of the user-defined VPN configuration (VPNConnectionConfigEx.XML and
        /// AccountsEx.XML): the active profile's folder, where the accounts are read from.
        /// </summary>
        public static string GetUserConfiguredVPNConfigPath()
        {
            return ActivePath.GetActiveProfilePath();
        }

        public static bool IsSystemContext()
        {
            using (WindowsIdentity current = WindowsIdentity.GetCurrent())
            {
                return current.IsSystem;
            }
        }

        private static WindowsIdentity GetLoggedOnUserIdentity()
        {
            if (!IsSystemContext())
            {
                return WindowsIdentity.GetCurrent();
            }
            IntPtr token;
            if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "WTSQueryUserToken failed");
            }
            try
            {
                return new WindowsIdentity(token);
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>
        /// The user's own hive: HKEY_CURRENT_USER for the user, HKEY_USERS\&lt;SID&gt; for the service.
        /// </summary>
        private static RegistryKey OpenLoggedOnUserKey(string subKey)
        {
            if (!IsSystemContext())
            {
                return Registry.CurrentUser.OpenSubKey(subKey);
            }
            string sid = GetLoggedOnUserSID();
            return string.IsNullOrEmpty(sid) ? null : Registry.Users.OpenSubKey(sid + @"\" + subKey);
        }

        /// <summary>
        /// The locale the user chose (Language under the user's preferences); null when none.
        /// </summary>
        public static string GetLocaleFromRegistry()
        {
            try
            {
                using (RegistryKey key = OpenLoggedOnUserKey(Consts.CurrentUser_MobilityPreferencesRegistryPath))
                {
                    string locale = key == null ? null : key.GetValue(KEY_LANGUAGE) as string;
                    return string.IsNullOrEmpty(locale) ? null : locale;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The language of the operating system's user interface, e.g. en-US.
        /// </summary>
        public static string GetOSLocale()
        {
            return CultureInfo.InstalledUICulture.Name;
        }

        /// <summary>
        /// The active profile's Profile.xml (the bundle it targets, its default and supported
        /// locales); null when it cannot be read.
        /// </summary>
        public static sydeTix.ConfigMgr.Profile GetProfileConfig()
        {
            try
            {
                string path = Path.Combine(ActivePath.GetActiveProfilePath(), "Profile.xml");
                using (var stream = File.OpenRead(path))
                {
                    return (sydeTix.ConfigMgr.Profile)new System.Xml.Serialization.XmlSerializer(typeof(sydeTix.ConfigMgr.Profile)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The languages the client offers: the active profile's supported locales, en-US when the
        /// profile names none.
        /// </summary>
        public static System.Collections.Generic.List<CultureInfo> GetSupportedCultures()
        {
            var cultures = new System.Collections.Generic.List<CultureInfo>();
            var profile = GetProfileConfig();
            if (profile != null && profile.TargetBundle != null && profile.TargetBundle.SupportedLocaleList != null)
            {
                foreach (var locale in profile.TargetBundle.SupportedLocaleList)
                {
                    try
                    {
                        cultures.Add(CultureInfo.GetCultureInfo(locale.Locale));
                    }
                    catch (CultureNotFoundException)
                    {
                    }
                }
            }
            if (cultures.Count == 0)
            {
                cultures.Add(CultureInfo.GetCultureInfo("en-US"));
            }
            return cultures;
        }

        /// <summary>
        /// Writes where the user's locale comes from (user choice, machine default, system), for the
        /// client's test menu.
        /// </summary>
        public static void TestGetUserLocale(System.Text.StringBuilder sb)
        {
            sb.AppendFormat("User choice: {0}\n", GetLocaleFromRegistry() ?? "(none)");
            sb.AppendFormat("Operating system: {0}\n", GetOSLocale());
            sb.AppendFormat("User locale: {0}\n", GetUserLocale());
            sb.AppendFormat("User may change it: {0}\n", GetAllowUserModifyLocale());
        }
    }
}
