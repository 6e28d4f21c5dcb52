/*
 * Exposes the policy enforcer to the command host as static handlers of the form (parameter, ref
 * StringBuilder) returning an int code. One group checks or enables security products, either
 * through the Windows Security Center and firewall helpers or through the OesisCommonLib wrappers,
 * which take a 'productId productVersion' parameter validated by CheckOpswatArgs. Constructing an
 * instance registers handlers for Internet, VPN and profile-update messages and builds one static
 * EnforcerEngine when the profile holds the config file. The OnMsg handlers forward events to that
 * engine only while m_initialized is set, and OnUpdateReload creates or reconfigures the engine
 * when the config changes. All enforcement state is static, so every instance shares one engine.
 */
using System;
using System.IO;
using System.Text;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using sydeTix.PolicyEnforcer.Config;

namespace sydeTix.PolicyEnforcer
{
    public class EnforcerPlugin : IDisposable
    {
        #region protected or private variables

        /// <summary>
        /// Per-instance guard: a second Dispose on the same instance only logs an error.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Shared by every static handler; it is created in the static constructor, so it exists
        /// before any handler can run.
        /// </summary>
        private static IAppLog _log;

        // for device compliance enforcement
        const string EnforcerConfigFileName = "PolicyEnforcerConfig.xml";
        /// <summary>
        /// Gates every OnMsg handler: set only after an EnforcerEngine reports success, cleared by
        /// an explicit Dispose or when the config file disappears, so an engine object can exist
        /// while this stays false.
        /// </summary>
        static bool m_initialized = false;			// to support the possibility of missing opswat libraries
        /// <summary>
        /// Full path of the profile's config file, set by each constructor; if OnUpdateReload runs
        /// before any instance is built it is still null, and File.Exists(null) returns false, so
        /// the handler only clears m_initialized.
        /// </summary>
        private static string _configFileName = null;
        /// <summary>
        /// One engine for the whole process, created lazily by the constructor or by OnUpdateReload
        /// and released only by an explicit Dispose.
        /// </summary>
        private static EnforcerEngine _enforcerEngine = null;


        #endregion

        #region StringCheck / Remediate APIs
        #region Security product related CLI api

        /// <summary>
        /// The parameter is ignored. Compliant only when Security Center reports an antivirus and
        /// its status is RunningAndUpToDate; otherwise the detected name and the state code are
        /// written, the code in hex, e.g. 255 appears as 0xFF.
        /// </summary>
        public static int CheckSecurityCenterAntivirus(string parameter, ref StringBuilder outputstr)
        {
            string productName;
            WindowsSecurityCenter.ProgramStatus status;
            uint stateCode;

            var found = WindowsSecurityCenter.CheckAntivirus(out productName, out status, out stateCode);

            if (!found)
            {
                outputstr.AppendLine(String.Format("Antivirus was not found in security center, detected: {0}, statecode: 0x{1:X}", productName, stateCode));
                return (int)CheckReturnCode.NonCompliant;
            }

            if (status != WindowsSecurityCenter.ProgramStatus.RunningAndUpToDate)
            {
                outputstr.AppendLine(String.Format("Antivirus was not up to date, detected: {0}, statecode: 0x{1:X}", productName, stateCode));
                return (int)CheckReturnCode.NonCompliant;
            }

            outputstr.AppendLine("Antivirus is running and up to date.");
            return (int)CheckReturnCode.Compliant;
        }

        /// <summary>
        /// A failure with an empty product name means no firewall was reported at all, while a
        /// non-empty name is a firewall that exists but is not running.
        /// </summary>
        public static int CheckSecurityCenterFirewall(string parameter, ref StringBuilder outputstr)
        {
            string productName;

            var found = WindowsSecurityCenter.CheckFirewall(out productName);
            if (!found)
            {
                if (String.IsNullOrEmpty(productName))
                {
                    outputstr.AppendLine("Firewall was not found.");
                }
                else
                {
                    outputstr.Append("Firewall is not running: ");
                    outputstr.AppendLine(productName);
                }

                return (int)CheckReturnCode.NonCompliant;
            }

            outputstr.Append("Firewall is running: ");
            outputstr.AppendLine(productName);
            return (int)CheckReturnCode.Compliant;
        }

        /// <summary>
        /// Queries the built-in Windows firewall directly instead of through Security Center; info
        /// carries the helper's explanation when it is off or absent.
        /// </summary>
        public static int CheckWindowsFirewall(string parameter, ref StringBuilder outputstr)
        {
            string info;

            var found = WindowsFirewall.IsWindowsFirewallOn(out info);
            if (!found)
            {
                outputstr.AppendLine("Windows firewall was not found, comment: " + info);
                return (int)CheckReturnCode.NonCompliant;
            }

            outputstr.AppendLine("Windows firewall is running.");
            return (int)CheckReturnCode.Compliant;
        }
        #endregion

        #region Opswat OESIS wrappers

        /// <summary>
        /// The parameter is parsed as a bool that turns on per-product state output; anything
        /// TryParse rejects, including null, leaves showState false. Always returns Compliant,
        /// because listing is not a check.
        /// </summary>
        public static int ListSecurityProducts(string parameter, ref StringBuilder outputstr)
        {
            var listing = new SecurityProductsListing(_log);
            bool showState;
            bool.TryParse(parameter, out showState);
            listing.ListSecurityProducts(showState, outputstr);

            return (int)CheckReturnCode.Compliant;
        }

        /// <summary>
        /// Same contract as ListSecurityProducts, but lists the all-products section instead of the
        /// three security sections.
        /// </summary>
        public static int ListAllProducts(string parameter, ref StringBuilder outputstr)
        {
            var listing = new SecurityProductsListing(_log);
            bool showState;
            bool.TryParse(parameter, out showState);
            listing.ListAllProducts(showState, outputstr);

            return (int)CheckReturnCode.Compliant;
        }

        /// <summary>
        /// The parameter must be 'productId productVersion' as printed by ListSecurityProducts; a
        /// bad parameter yields NonCompliant plus a hint line, otherwise the real-time protection
        /// state is printed and mapped to the return code.
        /// </summary>
        public static int IsAntivirusEnabled(string parameter, ref StringBuilder outputstr)
        {
            int productId;
            string productVersion;

            if (!CheckOpswatArgs(parameter, out productId, out productVersion, ref outputstr))
            {
                return SecurityReturnCode(false);
            }

            var avObject = new OesisCommonLib.Antivirus(productId, productVersion, _log);
            var enabled = avObject.IsRTPEnabled();

            outputstr.AppendLine(enabled.ToString());
            return SecurityReturnCode(enabled);
        }

        public static int IsAntispywareEnabled(string parameter, ref StringBuilder outputstr)
        {
            int productId;
            string productVersion;

            if (!CheckOpswatArgs(parameter, out productId, out productVersion, ref outputstr))
            {
                return SecurityReturnCode(false);
            }

            var obj = new OesisCommonLib.Antispyware(productId, productVersion, _log);
            var state = obj.IsRTPEnabled();

            outputstr.AppendLine(state.ToString());
            return SecurityReturnCode(state);
        }

        /// <summary>
        /// Same flow as IsAntivirusEnabled, using the firewall wrapper and its enabled state.
        /// </summary>
        public static int IsFirewallEnabled(string parameter, ref StringBuilder outputstr)
        {
            int productId;
            string productVersion;

            if (!CheckOpswatArgs(parameter, out productId, out productVersion, ref outputstr))
            {
                return SecurityReturnCode(false);
            }

            var obj = new OesisCommonLib.Firewall(productId, productVersion, _log);
            var state = obj.IsFirewallEnabled();

            outputstr.AppendLine(state.ToString());
            return SecurityReturnCode(state);
        }

        /// <summary>
        /// Enables real-time protection, then queries it again, so the result reflects the
        /// product's state after the call rather than the enable call itself.
        /// </summary>
        public static int EnableAntivirus(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("EnableAntivirus({0})", parameter);

            int productId;
            string productVersion;

            if (!CheckOpswatArgs(parameter, out productId, out productVersion, ref outputstr))
            {
                return SecurityReturnCode(false);
            }

            var obj = new OesisCommonLib.Antivirus(productId, productVersion, _log);

            obj.EnableRTP();
            var state = obj.IsRTPEnabled();

            outputstr.AppendLine(state.ToString());
            return SecurityReturnCode(state);
        }

        /// <summary>
        /// Unlike the other OESIS wrappers here, exceptions from parsing or the library are caught,
        /// logged, written to the output and reported as NonCompliant.
        /// </summary>
        public static int EnableAntispyware(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("EnableAntispyware({0})", parameter);

            try
            {
                int productId;
                string productVersion;

                if (!CheckOpswatArgs(parameter, out productId, out productVersion, ref outputstr))
                {
                    return SecurityReturnCode(false);
                }

                var obj = new OesisCommonLib.Antispyware(productId, productVersion, _log);
                obj.EnableRTP();
                var state = obj.IsRTPEnabled();

                outputstr.AppendLine(state.ToString());

                return SecurityReturnCode(state);
            }
            catch (Exception e)
            {
                string msg = string.Format("Exception: {0}", e.ToString());
                _log.Error(msg);
                outputstr.AppendLine(msg.ToString());
                return SecurityReturnCode(false);
            }
        }

        public static int EnableFirewall(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("EnableFirewall({0})", parameter);

            int productId;
            string productVersion;

            if (!CheckOpswatArgs(parameter, out productId, out productVersion, ref outputstr))
            {
                return SecurityReturnCode(false);
            }

            var obj = new OesisCommonLib.Firewall(productId, productVersion, _log);

            obj.EnableFirewall();
            var state = obj.IsFirewallEnabled();

            outputstr.AppendLine(state.ToString());
            return SecurityReturnCode(state);
        }
        #endregion

        #region Support methods

        /// <summary>
        /// Maps true to Compliant and false to NonCompliant, so the OESIS wrappers return the same
        /// codes as the Security Center checks.
        /// </summary>
        private static int SecurityReturnCode(bool success)
        {
            // Some ugly rework of bool and return value expectations is handled here
            return success ? (int)CheckReturnCode.Compliant : (int)CheckReturnCode.NonCompliant;
        }

        /// <summary>
        /// Splits on spaces, dropping empty entries, and needs exactly two tokens with an integer
        /// first: '1234 5.0' gives productId 1234 and version '5.0', while '1234' or '1234 5.0 x'
        /// fails. On failure the version stays empty; a null parameter throws in Split.
        /// </summary>
        private static bool ParseProductSpec(string parameter, out int productId, out string productVersion)
        {
            productId = 0;
            productVersion = "";

            var tokenSep = new[] { ' ' };

            var args = parameter.Split(tokenSep, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length != 2)
            {
                _log.Error("ParseProductSpec: Wrong args in {0}", parameter);
                return false;
            }

            var success = int.TryParse(args[0], out productId);
            if (!success)
            {
                _log.Error("ParseProductSpec: Failure parsing for productId in {0}", parameter);
                return false;
            }

            productVersion = args[1];

            return true;
        }

        /// <summary>
        /// Wraps ParseProductSpec and adds a user-facing hint to the output on failure, so each
        /// wrapper only has to return its failure code.
        /// </summary>
        private static bool CheckOpswatArgs(string parameter, out int productId, out string productVersion, ref StringBuilder sb)
        {
            if (!ParseProductSpec(parameter, out productId, out productVersion))
            {
                _log.Error("CheckOpswatArgs: Wrong Args: '{0}'", parameter);
                sb.AppendLine("Error: Provide ProductId and ProductVersion as shown by ListSecurityProducts");
                return false;
            }

            return true;
        }
        #endregion
        #endregion

        #region constructor/destructor
        /// <summary>
        /// Runs before any static handler or instance: it opens the log file and hands the command
        /// proxy the same logger, so handlers can log even when no instance was constructed.
        /// </summary>
        static EnforcerPlugin()
        {
            AppLog.Initialize("BusPlugins.log");
            _log = new AppLog("`Enf:", true);

            EnforcerEPCmdProxy.SetLog(_log);
        }

        /// <summary>
        /// Handlers are registered before the config file check, so OnUpdateReload still runs later
        /// and can build the engine once an update delivers the file. The engine is built only if
        /// none exists; a failed build keeps the engine object but leaves m_initialized false.
        /// </summary>
        public EnforcerPlugin()
        {
            // create enforcer objects only if there is a configuration file
            var profilePathString = sydeTix.galroLor.ActivePath.GetActiveProfilePath();
            _log.Info("*** ActiveProfilePath={0}", profilePathString);
            // Written to the shared static, so OnUpdateReload uses the path of the most recently
            // constructed instance.
            _configFileName = Path.Combine(profilePathString, EnforcerConfigFileName);

            // Start monitoring for Internet connection events
            EnforcerEPCmdProxy.Instance.ExecuteEPCmd("message /register ConnManager.MsgDisconnected sydeTix.PolicyEnforcer.OnMsgInetDisconnected");
            EnforcerEPCmdProxy.Instance.ExecuteEPCmd("message /register ConnManager.MsgPreConnect sydeTix.PolicyEnforcer.OnMsgInetPreConnect");

            // Start monitoring for VPN connection events
            EnforcerEPCmdProxy.Instance.ExecuteEPCmd("message /register VPNAssistant.MsgPreConnect sydeTix.PolicyEnforcer.OnMsgVpnPreConnect");

            // Start monitoring for profile update events
            EnforcerEPCmdProxy.Instance.ExecuteEPCmd("message /register /m Updater.CompleteReload.Profile sydeTix.PolicyEnforcer.OnUpdateReload");
            EnforcerEPCmdProxy.Instance.ExecuteEPCmd("message /register /m Updater.SpecificReload.Directory sydeTix.PolicyEnforcer.OnUpdateReload");

            if (!File.Exists(_configFileName))
            {
                _log.Info("Config file is unavailable - PolicyEnforcer is not launched");
                return;
            }

            if (_enforcerEngine == null)
            {
                bool succeeded = false;
                _enforcerEngine = new EnforcerEngine(_log, _configFileName, out succeeded);

                if (succeeded)
                {
                    m_initialized = true;
                }
            }
        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~EnforcerPlugin()
        {
            Dispose(false);
        }

        /// <summary>
        /// Explicitly disposing any instance disposes and clears the shared static engine.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _log.Info("Dispose({0})", disposing);

            if (!_disposed)
            {
                if (disposing && _enforcerEngine != null)
                {
                    // Afterwards the OnMsg handlers return 0 without touching an engine until
                    // OnUpdateReload builds a new one.
                    _enforcerEngine.Dispose();
                    _enforcerEngine = null;
                    m_initialized = false;
                }

                _disposed = true;

                _log.Info("PolicyEnforcerPlugin is disposed.");
            }
            else
            {
                _log.Error("Trying to Dispose ConflictDetectorPlugin after being disposed.");
            }
        }

        #endregion

        #region implementation of OnMsg handlers
        
        /// <summary>
        /// Returns 0 in every case; when not initialized the event is only logged.
        /// </summary>
        public static int OnMsgInetDisconnected(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("ENFORCER CLIENT HAS BEEN CALLED FOR INET Disconnected .....");
            if (!m_initialized)
            {
                return 0;
            }

            _enforcerEngine.OnMsgInetDisconnected();
            return 0;
        }

        /// <summary>
        /// Returns 0 when enforcement is off or the engine accepts the pre-connect check, and 2
        /// when the engine's check fails.
        /// </summary>
        public static int OnMsgInetPreConnect(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("ENFORCER CLIENT HAS BEEN CALLED FOR INET PreConnect .....");
            if (!m_initialized)
            {
                return 0;
            }

            bool success = _enforcerEngine.OnMsgInetPreConnect();

            if (success)
            {
                return 0;
            }
            else
            {
                return 2;
            }
        }

        /// <summary>
        /// Same return contract as OnMsgInetPreConnect, applied to VPN pre-connect events.
        /// </summary>
        public static int OnMsgVpnPreConnect(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("ENFORCER CLIENT HAS BEEN CALLED FOR VPN PreConnect .....");
            if (!m_initialized)
            {
                return 0;
            }

            bool success = _enforcerEngine.OnMsgVpnPreConnect();

            if (success)
            {
                return 0;
            }
            else
            {
                return 2;
            }
        }

        /// <summary>
        /// Handles both update messages registered in the constructor. If the config file is gone,
        /// enforcement is switched off but the engine is kept. With no engine, one is built from
        /// the file without consulting IsReloadRequired. An existing engine is reconfigured only
        /// when the message concerns the config file. Returns 1 when building or reconfiguring
        /// fails, leaving m_initialized as it was, else 0.
        /// </summary>
        public static int OnUpdateReload(string parameter, ref StringBuilder outputstr)
        {
            if (!File.Exists(_configFileName))
            {
                m_initialized = false;
            }
            else
            {
                if (_enforcerEngine == null)
                {
                    // If updated, create an enforcer engine from the update config file
                    bool success = false;
                    _enforcerEngine = new EnforcerEngine(_log, _configFileName, out success);
                    if (success)
                    {
                        m_initialized = true;
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    if (IsReloadRequired(parameter))
                    {
                        _log.Info("Applying the updated enforcer policy");
                        if (_enforcerEngine.SetConfiguration(_configFileName))
                        {
                            m_initialized = true;
                            return 0;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// The first space-separated token names the update message. A complete profile reload
        /// always counts; a directory reload counts only if its comma-separated second token lists
        /// the config file name, compared case-insensitively, e.g.
        /// 'Updater.SpecificReload.Directory a.xml,policyenforcerconfig.xml' returns true.
        /// </summary>
        private static bool IsReloadRequired(string parameter)
        {
            bool reload = false;
            var args = parameter.Split(' ');
            string reloadReason = args[0];
            if (string.Compare(reloadReason, @"Updater.CompleteReload.Profile", true) == 0)
            {
                reload = true;
            }
            else if (string.Compare(reloadReason, @"Updater.SpecificReload.Directory", true) == 0
                && args.Length > 1)
            {
                var dirs = args[1].Split(',');
                foreach (string dir in dirs)
                {
                    if (string.Compare(dir, EnforcerConfigFileName, true) == 0)
                    {
                        reload = true;
                    }
                }
            }

            return reload;
        }
        #endregion
    }
}
