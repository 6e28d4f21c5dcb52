/*
 * Reloads configuration files that sit in the active profile folder but are handled outside the
 * engine store. OptionalConfiguration.Load resolves a file name against the active profile path
 * and, matching the name without regard to case, hands the full path to a handler.
 * CorpNetworkDetection.xml reloads the venue manager, and Accounts.xml reloads administrator
 * accounts through MultiAccountMgr. Handlers report success as a bool and log the outcome; neither
 * reads the file itself, and both ask their singletons to reload.
 */
using sydeTix.Logger;
using System.IO;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.Shared.VenueDiscovery;
using sydeTix.ConfigMgr.ConfigUpdateActions;
using sydeTix.galroLor;

namespace sydeTix.ConfigMgr.ConfigUpdateActions
{
    /// <summary>
    /// A configuration file that loads outside the engine store.
    /// </summary>
    public interface IOptionalConfiguration
    {
        /// <summary>
        /// False when the file is not one this loader handles or fails to load.
        /// </summary>
        bool Load(string filepath);
    }

    public class OptionalConfiguration : IOptionalConfiguration
    {
        private readonly IAppLog _log = new AppLog();
        private const string CorpNetworkDetection = "CorpNetworkDetection.xml";

        /// <summary>
        /// Returns true when a recognised file reloads, or when an existing file matches no
        /// handler. Returns false when the handler fails or the file is absent.
        /// </summary>
        public bool Load(string filename)
        {
            bool retval = false;

            string path = Path.Combine(ActivePath.GetActiveProfilePath(), filename);

            if (File.Exists(path))
            {
                string file = Path.GetFileName(path);
                IOptionalConfiguration optionalConfigure = null;
                // The comparison ignores case, so "corpnetworkdetection.xml" matches too.
                if (string.Compare(file, CorpNetworkDetection, true) == 0)
                {
                    optionalConfigure = new CorpNetworkDetectionConfiguration();
                }
                else if (string.Compare(file, "Accounts.xml", true) == 0)
                {
                    optionalConfigure = new AccountsConfiguration();
                }

                if (optionalConfigure != null)
                {
                    // The handler receives the full profile path, not the bare name given to this
                    // method.
                    retval = optionalConfigure.Load(path);

                    if (retval)
                    {
                        _log.Info("Successfully loaded the file: {0}", path);
                    }
                    else
                    {
                        _log.Info("Failed to load file: {0}", path);
                    }
                }
                else
                {
                    _log.Info("Optional configuration file not avaialble");
                    retval = true;
                }
            }
            else
            {
                // When the venue discovery file is absent the venue manager is uninitialized;
                // false is returned for any absent file.
                if (string.Compare(Path.GetFileName(path), CorpNetworkDetection, true) == 0)
                {
                    VenueManager.VenueManagerInstance.UnInitialize();
                }
                _log.Info("This feature may not be enabled: {0}", path);
            }

            return retval;
        }
    }

    /// <summary>
    /// Handler for Accounts.xml; filepath is used only for logging.
    /// </summary>
    class AccountsConfiguration : IOptionalConfiguration
    {
        private readonly IAppLog _log = new AppLog();

        public bool Load(string filepath)
        {
            bool retval = MultiAccountMgr.Instance.ReloadAdminAccounts();
            if (retval)
            {
                _log.Info("Reload success:{0}", filepath);
            }
            else
            {
                _log.Info("Reload failed: {0}", filepath);
            }

            return retval;
        }
    }

    /// <summary>
    /// Handler for CorpNetworkDetection.xml; any venue manager return code other than SUCCEEDED
    /// counts as failure.
    /// </summary>
    class CorpNetworkDetectionConfiguration : IOptionalConfiguration
    {
        private readonly IAppLog _log = new AppLog();

        public bool Load(string filepath)
        {
            bool retval = false;
            VENUE_DISCOVERY_RETURN_CODES returnCode = VenueManager.VenueManagerInstance.Reload();
            if (returnCode == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
            {
                _log.Info("Reload success: {0}.", filepath);
                retval = true;
            }
            else
            {
                _log.Info("Reload failed: {0}", filepath);
            }
            return retval;
        }
    }
}
