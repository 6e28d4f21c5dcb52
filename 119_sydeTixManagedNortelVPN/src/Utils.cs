/*
 * Helpers for a VPN client: finding, waiting for and fetching processes by name, reading an
 * install folder from the registry, checking the OS version, and splitting bracketed profile
 * names. CommandGenerator turns a connection dictionary into command-line arguments. It picks a
 * builder by the VPNAuthType value, and each builder sets IsOneAndHalfClick when required values
 * are missing. In that case the command is empty, or holds only the profile, and the user
 * completes the connection in the client.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using sydeTix.Logger;

namespace sydeTix.ManagedNortelVPN
{
    public class Utils
    {
        public const string NORTEL_INSTALLED_PATH = "ProductFolder";
        public const string NORTEL_Api_VPN_PROCESS = "Nvc";
        public const string NORTEL_CLI_VPN_PROCESS_NAME = "Extranet.exe";

        public const string VPN_AUTH_TYPE_KEY = "VPNAuthType";
        public const string AUTHTYPE_RADIUS = "Radius";
        public const string AUTHTYPE_RADIUS_HIGHER_CASE = "RADIUS";
        public const string AUTHTYPE_LDAP = "LDAP";
        public const string AUTHTYPE_LOCAL = "Local";

        public const string SELECTED_DESTINATION = "SelectedDestination";
        public const string DEFAULT_DESTINATION = "DefaultDestination";
        public const string USER_NAME = "UserName";
        public const string USER_PWD = "UserPassword";
        public const string USER_DOMAIN = "UserDomain";
        public const string GROUP_ID = "GroupId";
        public const string GROUP_PWD = "GroupPassword";
        public const string RUN_HIDDEN_ENABLED = "RunHiddenEnabled";

        /// <summary>
        /// Some tokens carry leading or trailing spaces and are joined with extra " " separators,
        /// so the built commands can contain double spaces.
        /// </summary>
        public const string CREATE_PROFILE_CMD_TOKEN = " -userprofile ";
        public const string CREATE_PROFILE_NONADMIN_USER_CMD_TOKEN = " -profile";
        public const string GROUP_AUTH_CERT_CMD_TOKEN = "-auth 10";
        public const string GROUP_AUTH_CMD_TOKEN = "-auth 10 ";
        public const string GROUP_AUTH0_CMD_TOKEN = " -auth 0 ";
        public const string GROUP_AUTH3_CMD_TOKEN = " -auth 3 ";
        public const string SERVERIP_CMD_TOKEN = "-serverip";
        public const string USER_CMD_TOKEN = "-user";
        public const string PASSWORD_CMD_TOKEN = "-pwd";
        public const string GROUPID_CMD_TOKEN = "-gid";
        public const string GROUPPWD_CMD_TOKEN = "-gpwd";
        public const string STARTRCERT_CMD_TOKEN = "-s";

        /// <summary>
        /// Any NT version with major number 6 returns true, so 6.0 through 6.3 all match; other
        /// major versions return false.
        /// </summary>
        public static bool IsVistaOrWindowsSevenOs()
        {

            OperatingSystem os = Environment.OSVersion;
            if ((os.Platform == PlatformID.Win32NT) && (os.Version.Major == 6))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Polls up to 50 times with a 400 ms sleep after each failed check, so it waits about 20
        /// seconds at most. It returns true as soon as a process is found, and false after the 50th
        /// sleep without a further check.
        /// </summary>
        public static bool WaitForNortelProcess(string name)
        {
            bool isProcessRunning = false;
            int waitCount = 0;
            while (!isProcessRunning)
            {
                isProcessRunning = IsNortelProcessRunning(name);
                if (isProcessRunning)
                    break;

                Thread.Sleep(400);

                waitCount++;
                if (waitCount == 50)
                    break;
            }
            return isProcessRunning;
        }

        /// <summary>
        /// Opens the subkey under HKEY_LOCAL_MACHINE and reads its ProductFolder value. The result
        /// is an empty string when the key is missing, and also on any exception, including a value
        /// that is not a string.
        /// </summary>
        public static string GetNortelInstallPathFromRegistry(string subkeyName)
        {
            string result = string.Empty;
            RegistryKey regkey = Registry.LocalMachine;
            RegistryKey nortelKey = null;
            try
            {
                nortelKey = regkey.OpenSubKey(subkeyName);
                if (nortelKey != null)
                {
                    result = (String)nortelKey.GetValue(NORTEL_INSTALLED_PATH, string.Empty);

                    nortelKey.Close();
                    regkey.Close();
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// The name must not include the extension, as GetProcessesByName expects.
        /// </summary>
        public static bool IsNortelProcessRunning(string name)
        {
            Process[] processlist = Process.GetProcessesByName(name);
            if (processlist.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first matching process, or null when none is running.
        /// </summary>
        public static Process GetNortelProcess(string name)
        {
            Process[] processlist = Process.GetProcessesByName(name);
            if (processlist.Length > 0)
            {
                return processlist[0];
            }
            return null;
        }

        public class CommandGenerator
        {
            /// <summary>
            /// The three checks are separate ifs, so a later match replaces an earlier command. A
            /// missing or empty type returns "" with IsOneAndHalfClick true. An unrecognised type
            /// returns "" with the flag false. The RADIUS/LDAP check uses case-sensitive Contains,
            /// so "radius" does not match. Only the "Connection Profile" check trims the value.
            /// </summary>
            public static string CreateCommandLine(Dictionary<string, string> data, bool ten_x_Version, bool isGlobalProfile, out bool IsOneAndHalfClick, IAppLog _log)
            {
                string cmd = "";
                IsOneAndHalfClick = false;
                string vpnAuthType;
                data.TryGetValue(VPN_AUTH_TYPE_KEY, out vpnAuthType);

                if (string.IsNullOrEmpty(vpnAuthType))
                {
                    IsOneAndHalfClick = true;
                    _log.Info("The Concentrator Authentication Type is not configured for Nortel");
                    return cmd;
                }

                if (vpnAuthType.Trim().Equals("Connection Profile", StringComparison.CurrentCultureIgnoreCase))
                {
                    _log.Info("The configured Nortel Concentrator Authentication Type is Connection Profile");
                    cmd = GenerateAuth10Command(data, ten_x_Version, isGlobalProfile, ref IsOneAndHalfClick);
                }

                if (vpnAuthType.Contains(AUTHTYPE_RADIUS) || vpnAuthType.Contains(AUTHTYPE_RADIUS_HIGHER_CASE) || vpnAuthType.Contains(AUTHTYPE_LDAP))
                {
                    _log.Info("The configured Nortel Concentrator Authentication Type is RADIUS or LDAP");
                    cmd = GenerateAuth3Command(data, ten_x_Version, ref IsOneAndHalfClick);
                }

                if (vpnAuthType.Equals(AUTHTYPE_LOCAL, StringComparison.CurrentCultureIgnoreCase))
                {
                    _log.Info("The configured Nortel Concentrator Authentication Type is Local");
                    cmd = GenerateAuth0Command(data, ten_x_Version, ref IsOneAndHalfClick);
                }

                return cmd;
            }


            /// <summary>
            /// The destination comes from SelectedDestination, with DefaultDestination as the
            /// fallback. There are four cases: no profile gives "" and the 1.5-click flag;
            /// certificate auth gives the profile plus "-auth 10"; a missing password gives the
            /// profile only and sets the flag; otherwise the password and an optional user are
            /// added. For example, a 10.x client with a non-global profile "My VPN", user bob,
            /// domain corp and password secret gives ` -userprofile  "My VPN" -auth 10  -user
            /// bob@corp -pwd secret`.
            /// </summary>
            static string GenerateAuth10Command(Dictionary<string, string> data, bool ten_x_Version, bool isGlobalProfile, ref bool IsOneAndHalfClick)
            {

                string cmd = "";
                string connProfileName;
                data.TryGetValue(SELECTED_DESTINATION, out connProfileName);
                if (string.IsNullOrEmpty(connProfileName))
                    data.TryGetValue(DEFAULT_DESTINATION, out connProfileName);
                string username;
                data.TryGetValue(USER_NAME, out username);
                string password;
                data.TryGetValue(USER_PWD, out password);
                string domain;
                data.TryGetValue(USER_DOMAIN, out domain);
                string runhiddenandstatrcert, isAuthByCertificate;
                data.TryGetValue("AuthByCertificate", out isAuthByCertificate);

                // The domain is added as user@domain only when both parts are present.
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(domain))
                    username = username + "@" + domain;

                // " -userprofile " is used only for a 10.x client with a non-global profile; every
                // other combination uses " -profile".
                string profile = ((ten_x_Version && !isGlobalProfile)) ? CREATE_PROFILE_CMD_TOKEN : CREATE_PROFILE_NONADMIN_USER_CMD_TOKEN;

                if (string.IsNullOrEmpty(connProfileName))
                {
                    IsOneAndHalfClick = true; //If no connection profile selected
                    return cmd;
                }
                else if (!string.IsNullOrEmpty(isAuthByCertificate) && isAuthByCertificate.Trim().ToLower().Equals("true"))
                {
                    // The profile name is always wrapped in quotes and escaped, unlike the other
                    // values, which QuoteArgument quotes only when needed.
                    cmd += (profile + " \"" + EscapeArgument(connProfileName) + "\"" + " " + GROUP_AUTH_CERT_CMD_TOKEN + " ");   //launch connection profile that authenticate by certificate profile.

                }
                else if (!string.IsNullOrEmpty(connProfileName) && string.IsNullOrEmpty(password))
                {
                    IsOneAndHalfClick = true; //If no password or certificate   
                    cmd += (profile + " \"" + EscapeArgument(connProfileName) + "\"");               //launch connection profile to display actual UI in 1.5-click case

                }
                else
                {

                    if (string.IsNullOrEmpty(username))
                    {
                        cmd += (profile + " \"" + EscapeArgument(connProfileName) + "\"" + " " + GROUP_AUTH_CMD_TOKEN + " " + "-pwd " + QuoteArgument(password));
                    }
                    else
                    {
                        cmd += (profile + " \"" + EscapeArgument(connProfileName) + "\"" + " " + GROUP_AUTH_CMD_TOKEN + " " + "-user " + QuoteArgument(username) + " " + "-pwd " + QuoteArgument(password));
                    }
                    data.TryGetValue(RUN_HIDDEN_ENABLED, out runhiddenandstatrcert);
                    // The -s token is appended only when the stored value is "false". Because
                    // ParseInitParametersXml stores the negation, that happens when the XML held
                    // anything other than false.
                    if (!string.IsNullOrEmpty(runhiddenandstatrcert) && runhiddenandstatrcert.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                    {
                        cmd += (" " + STARTRCERT_CMD_TOKEN);
                    }
                }
                return cmd;
            }
            /// <summary>
            /// Needs a destination, username and password. If any is missing, it sets the 1.5-click
            /// flag and returns "". For example, a 10.x client with destination gw1, user bob and
            /// password pw gives ` -ipsec  -auth 0  -serverip gw1 -user bob -pwd pw`.
            /// </summary>
            static string GenerateAuth0Command(Dictionary<string, string> data, bool ten_x_Version, ref bool IsOneAndHalfClick)
            {

                string cmd = "";
                string destination;
                string username;
                string password;
                string domain;
                bool incompleteProfile = false;
                string runhidden;

                data.TryGetValue(SELECTED_DESTINATION, out destination);
                if (string.IsNullOrEmpty(destination))
                    data.TryGetValue(DEFAULT_DESTINATION, out destination);
                data.TryGetValue(USER_NAME, out username);
                data.TryGetValue(USER_PWD, out password);
                data.TryGetValue(USER_DOMAIN, out domain);
                data.TryGetValue(RUN_HIDDEN_ENABLED, out runhidden);

                if (string.IsNullOrEmpty(destination) || string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                {
                    IsOneAndHalfClick = true;
                    incompleteProfile = true;
                }

                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(domain))
                    username = username + "@" + domain;

                if (!incompleteProfile)
                {
                    if (ten_x_Version)    //Nortel 10.x versions
                    {
                        cmd += " -ipsec ";
                    }

                    cmd = cmd + GROUP_AUTH0_CMD_TOKEN + " " + SERVERIP_CMD_TOKEN + " " + QuoteArgument(destination) + " " + USER_CMD_TOKEN + " " + QuoteArgument(username) + " " + PASSWORD_CMD_TOKEN + " " + QuoteArgument(password);
                    if (!string.IsNullOrEmpty(runhidden) && runhidden.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                    {
                        cmd = cmd + " " + STARTRCERT_CMD_TOKEN;
                    }
                }

                return cmd;


            }
            /// <summary>
            /// Like GenerateAuth0Command, but it also requires GroupId and GroupPassword. It uses "
            /// -auth 3 " and appends -gid and -gpwd with their values.
            /// </summary>
            static string GenerateAuth3Command(Dictionary<string, string> data, bool ten_x_Version, ref bool IsOneAndHalfClick)
            {


                string cmd = "";
                bool incompleteProfile = false;
                string destination;
                data.TryGetValue(SELECTED_DESTINATION, out destination);
                if (string.IsNullOrEmpty(destination))
                    data.TryGetValue(DEFAULT_DESTINATION, out destination);
                string username;
                data.TryGetValue(USER_NAME, out username);
                string password;
                data.TryGetValue(USER_PWD, out password);
                string domain;
                data.TryGetValue(USER_DOMAIN, out domain);
                string groupid;
                data.TryGetValue(GROUP_ID, out groupid);
                string grouppassword;
                data.TryGetValue(GROUP_PWD, out grouppassword);
                string runhiddenflag;
                data.TryGetValue(RUN_HIDDEN_ENABLED, out runhiddenflag);

                if (string.IsNullOrEmpty(destination)
                    || string.IsNullOrEmpty(username)
                    || string.IsNullOrEmpty(password)
                    || string.IsNullOrEmpty(groupid)
                    || string.IsNullOrEmpty(grouppassword))
                {
                    incompleteProfile = true;
                    IsOneAndHalfClick = true;
                }

                if (!incompleteProfile)
                {
                    if (ten_x_Version)    //Nortel 10.x versions
                    {
                        cmd += " -ipsec ";
                    }
                    if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(domain))
                        username = username + "@" + domain;

                    cmd = cmd + GROUP_AUTH3_CMD_TOKEN + " " + SERVERIP_CMD_TOKEN + " " + QuoteArgument(destination) + " " + USER_CMD_TOKEN + " " + QuoteArgument(username) + " " + PASSWORD_CMD_TOKEN + " " + QuoteArgument(password) + " " + GROUPID_CMD_TOKEN + " " + QuoteArgument(groupid) + " " +
                                        GROUPPWD_CMD_TOKEN + " " + QuoteArgument(grouppassword);
                    if (!string.IsNullOrEmpty(runhiddenflag) && runhiddenflag.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                    {
                        cmd += " " + STARTRCERT_CMD_TOKEN;
                    }
                }
                return cmd;
            }

            /// <summary>
            /// Escapes a value for use inside double quotes on a Windows command line. Backslashes
            /// before a quote are doubled and the quote is escaped, so `a\"b` becomes `a\\\"b`.
            /// Trailing backslashes are doubled, so `dir\` becomes `dir\\`, which keeps the closing
            /// quote a delimiter.
            /// </summary>
            static string EscapeArgument(string value)
            {
                if (string.IsNullOrEmpty(value))
                    return value;
                string escaped = Regex.Replace(value, @"(\\*)""", "$1$1\\\"");
                return Regex.Replace(escaped, @"(\\+)$", "$1$1");
            }

            /// <summary>
            /// A value without a space, tab or quote is returned as is, for example `pw`. Otherwise
            /// it is escaped and wrapped, for example `p w` becomes `"p w"`. Null and empty are
            /// returned unchanged, so an empty password leaves nothing after -pwd.
            /// </summary>
            static string QuoteArgument(string value)
            {
                if (string.IsNullOrEmpty(value) || value.IndexOfAny(new char[] { ' ', '\t', '"' }) < 0)
                    return value;
                return "\"" + EscapeArgument(value) + "\"";
            }
        }

        /// <summary>
        /// Collects the text between each '[' and the next ']' in order, so "[A] x [B]" gives A and
        /// B, and text outside the brackets is dropped. The loop stops when no bracket remains or
        /// the input is used up. A null input throws at Equals.
        /// </summary>
        public static void ParseProfileInfo(string profileInfo, out List<string> profileList)
        {
            profileList = new List<string>();
            while (!profileInfo.Equals(""))
            {
                int begIndex = profileInfo.IndexOf( '[');
                int endIndex = profileInfo.IndexOf( ']');
                if (begIndex == -1 && endIndex == -1)
                    break;
                string name = profileInfo.Substring(begIndex + 1, endIndex - begIndex - 1);
                profileList.Add(name);
                profileInfo = profileInfo.Substring(endIndex + 1);
            }
        }

    }
}
