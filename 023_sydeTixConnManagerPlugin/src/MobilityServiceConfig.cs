/*
 * Installs, detects and starts the iMobilityService Windows service for the plugin. Install()
 * reads the service folder from the AppDataPath value under the mobility client's HKLM key and
 * appends the executable name. It hands the full path to the private Install overload, which runs
 * the assembly's installers in a separate AppDomain. InstallRegkeyFound reports whether the same
 * HKLM key asks for installation, and StartMobilityService calls IsMobilityServiceExists before
 * starting a stopped service. All methods are static and share one logger set up by the static
 * constructor; failures are logged and returned as false, though IsMobilityServiceExists has no
 * catch of its own.
 */
using System;
using System.Configuration.Install;
using System.Collections;
using System.IO;
using System.ServiceProcess;
using System.Reflection;
using System.Security.Principal;
using sydeTix.Constants;
using Microsoft.Win32;

namespace sydeTix.ConnManagerPlugin
{
    class MobilityServiceConfig
    {
        const string OMServiceName = "iMobilityService";
        const string RegKeyInstallMS = "InstallMobilityService";
        /// <summary>
        /// Shared by every static method and assigned once in the static constructor, before any of
        /// them runs.
        /// </summary>
        static Logger.IAppLog _log;
        #region Constructor
        static MobilityServiceConfig()
        {
            _log = new Logger.AppLog("ConnMgrPlugin: ", true);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Opens the key read-only and returns AppDataPath, or an empty string when that value is
        /// absent.
        /// </summary>
        private static string GetMobilityServiceExePath()
        {
            string path = string.Empty;
            using (RegistryKey rk = Registry.
                                    LocalMachine.
                                    OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, false))
            {
                path = (string)rk.GetValue("AppDataPath", string.Empty);
            }
            return path;
        }

        private static bool Install(string fullpath)
        {
            // Checked first so that no AppDomain is created for a missing file; an empty path is
            // logged as a placeholder text.
            if (!File.Exists(fullpath))
            {
                _log.Error("Invalid service install call. The module {0} does not exist",
                    string.IsNullOrEmpty(fullpath) ? "<empty path>" : fullpath);
                return false;
            }

            bool returnVal = true;
            AssemblyInstaller installer = null;
            // Holds installer state across Install, Commit and, on failure, Rollback, so the same
            // dictionary is passed to each.
            IDictionary installerBag = new Hashtable();
            // The new domain loads the service assembly apart from this domain, so Unload in the
            // finally block can release it; the path serves only as the domain's friendly name.
            AppDomain installerDomain = AppDomain.CreateDomain(fullpath);
            try
            {
                // Creates the AssemblyInstaller inside the new domain with the path and an empty
                // command-line array; Unwrap returns a proxy to it.
                using (installer =
                    installerDomain.CreateInstance(
                    typeof(AssemblyInstaller).Assembly.FullName,
                    typeof(AssemblyInstaller).FullName,
                    false,
                    BindingFlags.CreateInstance |
                    BindingFlags.Public |
                    BindingFlags.Instance |
                    BindingFlags.ExactBinding,
                    null,
                    new object[] { fullpath, new string[0] },
                    null,
                    null,
                    null).Unwrap() as AssemblyInstaller)
                {
                    installer.UseNewContext = true;
                    // Commit runs only when Install completes without throwing; any exception
                    // jumps to the catch below.
                    installer.Install(installerBag);
                    installer.Commit(installerBag);
                }
            }
            catch (Exception ex)
            {
                // installer stays null if creating it in the other domain failed, leaving nothing
                // to roll back.
                if (installer != null)
                {
                    installer.Rollback(installerBag);
                }
                _log.Error(
                    "Exception during service install: {0}. Message: {1}, Inner exception: {2}",
                    fullpath, ex.Message, ex.InnerException);
                returnVal = false;
            }
            finally
            {
                // Runs on success and failure alike, so each call unloads the domain it created.
                AppDomain.Unload(installerDomain);
            }
            return returnVal;
        }

        /// <summary>
        /// True only for a non-empty value that lowercases to yes or true, so Yes or TRUE count but
        /// 1 does not; any exception while reading is logged and yields false.
        /// </summary>
        public static bool InstallRegkeyFound()
        {
            bool installRegKeyFound = false;
            try
            {
                using (RegistryKey rk = Registry.
                                        LocalMachine.
                                        OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, false))
                {
                    string installService = (string)rk.GetValue(RegKeyInstallMS, string.Empty);
                    if (!string.IsNullOrEmpty(installService))
                    {
                        string value = installService.ToLower();
                        if (value.Equals("yes") || value.Equals("true"))
                        {
                            installRegKeyFound = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return installRegKeyFound;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Exceptions from the registry read or path building are logged and turned into false.
        /// </summary>
        public static bool Install()
        {
            try
            {
                string mobilityServicePath = GetMobilityServiceExePath();
                string serviceExe = "iMobilityService.exe";
                // When AppDataPath is empty, Path.Combine yields only the bare file name, which
                // File.Exists then resolves against the current directory.
                string mobilityService = Path.Combine(mobilityServicePath, serviceExe);
                bool installed = Install(mobilityService);
                return installed;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return false;
            }
        }

        public static bool IsMobilityServiceExists()
        {
            bool returnVal = false;
            //Get all installed services
            ServiceController[] services = ServiceController.GetServices();
            // Names match case-insensitively under the current culture, so imobilityservice also
            // counts; the loop stops at the first match.
            foreach (ServiceController srv in services)
            {
                // Check if the iMobilityService exists
                if (srv.ServiceName.
                        Equals(
                        OMServiceName,
                        StringComparison.CurrentCultureIgnoreCase))
                {
                    returnVal = true;
                    break;
                }
            }
            if (!returnVal)
            {
                _log.Error("MobilityService does not exist");
            }
            return returnVal;
        }

        /// <summary>
        /// waitTime is in seconds; zero or less requests Start without waiting.
        /// </summary>
        public static void StartMobilityService(int waitTime = 0)
        {
            try
            {
                _log.Info("Attempting to start {0}", OMServiceName);
                // Constructing the controller does not query the service; Status is read only
                // after IsMobilityServiceExists returns true, because && short-circuits.
                ServiceController iMobilitySVC = new ServiceController(OMServiceName);
                // Is MobilityService installed and stopped?
                if (IsMobilityServiceExists() &&
                    iMobilitySVC.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    // Start it
                    _log.Info("Starting {0}", OMServiceName);
                    iMobilitySVC.Start();

                    // Wait for < waitTime > seconds for the service to start
                    if (waitTime > 0)
                    {
                        // new TimeSpan(0, 0, waitTime) turns seconds into a timeout, e.g. 90
                        // becomes 1 minute 30 seconds; if the service is not Running by then,
                        // WaitForStatus throws and the catch logs it.
                        iMobilitySVC.
                            WaitForStatus(ServiceControllerStatus.Running,
                                            new TimeSpan(0, 0, waitTime));
                        _log.Info("{0} status - {1}",
                            OMServiceName, iMobilitySVC.Status);
                    }
                    else
                    {
                        _log.Info("{0} start called",OMServiceName);
                    }
                }
                else
                {
                    // Reached whenever the service is missing or in any state other than Stopped,
                    // such as Running or StartPending.
                    _log.Info("{0} service already running",OMServiceName);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }
        #endregion
    }
}
