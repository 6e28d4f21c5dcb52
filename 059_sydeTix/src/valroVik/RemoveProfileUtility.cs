/*
 * Finds the one installed profile by reading values under Software\sydeTix in the local machine
 * registry and pairing them with a single InstallShield installation-information directory, then
 * supplies the steps used to remove it silently. GetProfileInfo returns null when a registry piece
 * is missing and throws when the registry and directories disagree or are ambiguous; Program calls
 * it before the uninstall, and again afterwards to confirm removal. CreateInstallShieldScript
 * builds a response file from a version-specific resource template and the profile Id.
 * ShutDownClient stops the GUI processes and the engine service before setup runs, and
 * ParseLogFileForResult reads the result code that setup writes to its log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using Microsoft.Win32;
using sydeTix.DalvaRo.AppLogging;


namespace sydeTix.valroVik
{
    internal class RemoveProfileUtility
    {
        public class ProfileInfo
        {
            public string AppName { get; private set; }
            public string Version { get; private set; }
            public string InstallPath { get; private set; }
            public string InstallShieldPath { get; private set; }
            public string Id { get; private set; }

            private ProfileInfo() { }

            internal ProfileInfo(string appName, string version, string installPath,
                string installShieldPath)
            {
                AppName = appName;
                Version = version;
                InstallPath = installPath;
                InstallShieldPath = installShieldPath;

                // The Id is the five digits just before a closing brace at the end of the path;
                // for example, a directory ending "00012345}" gives "12345". When nothing matches,
                // the group value is an empty string rather than null.
                var regEx = Regex.Match(InstallShieldPath, @"(?<id>\d{5})}$", RegexOptions.CultureInvariant);
                Id = regEx.Groups["id"].Value;
            }

            /// <summary>
            /// Pads each label to 17 characters so the values line up in the Show message box and
            /// the log; the last line has no trailing newline because callers append their own.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.AppendLine("[Profile Info]");
                sb.AppendFormat("  {0,-17}: {1}{2}", "ProfileId", Id, Environment.NewLine);
                sb.AppendFormat("  {0,-17}: {1}{2}", "AppName", AppName, Environment.NewLine);
                sb.AppendFormat("  {0,-17}: {1}{2}", "Version", Version, Environment.NewLine);
                sb.AppendFormat("  {0,-17}: {1}{2}", "InstallPath", InstallPath, Environment.NewLine);
                sb.AppendFormat("  {0,-17}: {1}", "InstallShieldPath", InstallShieldPath);
                return sb.ToString();
            }
            
        }

        /// <summary>
        /// Returns null when a registry key or value is missing, and throws when there are several
        /// version subkeys, no installation directory, or more than one matching directory.
        /// </summary>
        public static ProfileInfo GetProfileInfo()
        {
            var profiles = new List<ProfileInfo>();
            string installShieldInstallationInfoPath = null;
            string envVar = string.Empty;

            RegistryKey sydeTixKey = Registry.LocalMachine.OpenSubKey(@"Software\sydeTix");
            if (sydeTixKey == null)
            {
                return null;
            }

            RegistryKey connectEngineKey = sydeTixKey.OpenSubKey("sydeTixConnectEngine");
            if (connectEngineKey == null)
            {
                return null;
            }

            string appName = Convert.ToString(connectEngineKey.GetValue("sydeTixAppName"));
            if (string.IsNullOrEmpty(appName))
            {
                return null;
            }

            RegistryKey appKey = sydeTixKey.OpenSubKey(appName);
            if (appKey == null)
            {
                return null;
            }
            // Exactly one subkey is required, because its name is read as the installed version
            // below.
            if (appKey.SubKeyCount != 1)
            {
                throw new Exception("More than one sydeTixConnect version found in the registry.");
            }

            string sydeTixCVersion = appKey.GetSubKeyNames()[0];
            string sydeTixCInstallPath = Convert.ToString(connectEngineKey.GetValue("InstallPath"));
            if (string.IsNullOrEmpty(sydeTixCInstallPath))
            {
                return null;
            }

            // An 8-byte pointer means a 64-bit process, so the x86 Program Files variable is read;
            // otherwise the plain variable is used.
            if (IntPtr.Size == 8)
            {
                envVar = "ProgramFiles(x86)";
            }
            else
            {
                envVar = "ProgramFiles";
            }
            // If the environment variable is unset, Path.Combine receives null and throws
            // ArgumentNullException. That exception is swallowed so the path stays null and the
            // DirectoryNotFoundException below is raised instead.
            try
            {
                installShieldInstallationInfoPath = Path.Combine(Environment.GetEnvironmentVariable(envVar),
                    @"InstallShield Installation Information");
                if (!Directory.Exists(installShieldInstallationInfoPath))
                {
                    installShieldInstallationInfoPath = null;
                }
            }
            catch (ArgumentNullException) { }

            if (string.IsNullOrEmpty(installShieldInstallationInfoPath))
            {
                throw new DirectoryNotFoundException(
                    "InstallShield Installation Information directory not found.");
            }

            // Matches only the subdirectories whose names begin with this fixed prefix; the
            // asterisk stands for the remaining characters.
            string[] dirs = Directory.GetDirectories(installShieldInstallationInfoPath,
                @"{AB6FFA58-F491-11D3-8951-0000000*");
            foreach (string path in dirs)
            {
                // A directory counts as a profile only if all four setup files are present, so
                // partly cleaned directories are ignored.
                if (File.Exists(Path.Combine(path, "setup.exe")) &&
                    File.Exists(Path.Combine(path, "setup.ilg")) &&
                    File.Exists(Path.Combine(path, "layout.bin")) &&
                    File.Exists(Path.Combine(path, "data1.cab")))
                {
                    // The last segment of the key's full registry name is the same as appName.
                    profiles.Add(new ProfileInfo(
                        appKey.Name.Split('\\').Last(),
                        sydeTixCVersion,
                        sydeTixCInstallPath,
                        path));
                }
            }

            // For right now, I think this if statement should be true any time we find
            // a registry key for an installed profile.  If sydeTixConnectEngine isn't
            // installed, InstallShield would have had to remove the registry key, so we
            // shouldn't ever have to deal with scenarios where the registry key exists
            // without a backing InstallShield Installation Info folder.
            if (profiles.Count == 0)
            {
                // A version was read from the registry but no directory backs it, so the state is
                // reported as an error rather than as "not found".
                if (!string.IsNullOrEmpty(sydeTixCVersion))
                {
                    throw new Exception(
                        "sydeTixConnect reference found in registry with no viable " +
                        "InstallShield Installation Information.");
                }

                return null;
            }
            else if (profiles.Count > 1)
            {
                throw new Exception(
                    "More than one viable InstallShield Installation Information directory found.");
            }

            return profiles[0];
        }


        /// <summary>
        /// Using the provided profile info, will create a random .iss (InstallShield script) file.
        /// </summary>
        /// <param name="profileInfo">
        /// Profile information about the installed sydeTixConnect profile to be removed.
        /// </param>
        /// <returns>A path to a newly created .iss (InstallShield) file.</returns>
        public static string CreateInstallShieldScript(ProfileInfo profileInfo)
        {
            // Parse the profile version
            Match match = Regex.Match(profileInfo.Version, @"^(?<v>\d\.\d)");
            if (!match.Success)
            {
                throw new Exception("Failed parsing profile version.");
            }

            // Determine the ISS resource based on the specific profile version
            string key = @"_" + Regex.Replace(match.Groups["v"].Value, @"\.", "_");
            // A version of "4.2.1" matches "4.2", which becomes the resource key "_4_2". Any
            // version whose first two parts have more than one digit fails the match above.
            string rawIssFile = sydeTix.valroVik.Properties.Resources.ResourceManager.GetString(key);
            if (rawIssFile == null)
            {
                throw new Exception(string.Format(
                    "ISS Template not found for sydeTixConnect version: {0}",
                    profileInfo.Version));
            }
            // Every {0} in the template is replaced with the profile Id, so any literal braces in
            // a template must be doubled or Format throws.
            string issData = string.Format(rawIssFile, profileInfo.Id);

            // Write out the script to a temp file
            string filePath = string.Empty;
            try
            {
                // GetTempFileName creates a unique .tmp file. The writer then creates or
                // overwrites the sibling path that has the .iss extension.
                filePath = Path.GetTempFileName();
                filePath = Path.ChangeExtension(filePath, ".iss");
                using (var sw = new StreamWriter(filePath))
                {
                    sw.Write(issData);
                }
            }
            catch
            {
                // If anything fails, rethrow the exception
                throw;
            }

            return filePath;
        }


        /// <summary>
        /// Parse and InstallShield Setup log for the result code.
        /// </summary>
        /// <param name="logFilePath">Path to the log file to be parsed.</param>
        /// <returns>The parsed ResultCode from the log.</returns>
        public static int ParseLogFileForResult(string logFilePath)
        {
            // This starting value is never returned, because the method either parses a code or
            // throws.
            Int32 resultCode = -100;
            using (var sr = new StreamReader(logFilePath))
            {
                string content = sr.ReadToEnd();

                // Multiline lets ^ and $ match at each line, so the section header and the
                // ResultCode line must be adjacent. For example,
                // "[ResponseResult]\r\nResultCode=-3\r\n" yields -3; a value outside the Int32
                // range makes Parse throw.
                const string regEx = @"^\[ResponseResult\]\r*\n^ResultCode=(?<rc>\-*\d+)\r*\n*$";
                Match m = Regex.Match(content, regEx, RegexOptions.Multiline);
                if (!m.Success)
                {
                    throw new Exception(
                        "Failed parsing the ISS log for a ResultCode.");
                }
                resultCode = Int32.Parse(m.Groups["rc"].Value);
            }

            return resultCode;
        }

        /// <summary>
        /// Runs after Setup.exe has been copied and before the copy is started, so the client is
        /// not running during removal.
        /// </summary>
        public static void ShutDownClient()
        {
            // Kill any GUI's that may be running
            Process[] guiProcess = Process.GetProcessesByName("sydeTixConnectGUI");
            foreach (Process p in guiProcess)
            {
                // Each process found by that name is killed without waiting for it to exit.
                p.Kill();
                p.Dispose();
            }

            // Stop the sydeTixConnectEngine so we don't have a pending reboot in progress state.
            var sc = new ServiceController("sydeTixConnectEngine");
            // Reading Status of a service that is not installed throws InvalidOperationException.
            // This happens outside the try, so the exception reaches the caller.
            if (sc.Status != ServiceControllerStatus.Stopped)
            {
                // Writes go to the static writer, so AppLogFile.Open must already have been
                // called, as the uninstall path in Main does.
                var log = new AppLogFile();
                try
                {
                    sc.Stop();
                    // If the service is not stopped within 10 seconds, WaitForStatus throws a
                    // timeout. That exception is logged and removal continues.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                }
                catch (Exception ex)
                {
                    log.Write(LogLevel.Error, "Exception while stopping " +
                        "sydeTixConnectEngine service. Exception: {0}", ex.Message);
                }
            }
            sc.Dispose();
        }
    }
}
