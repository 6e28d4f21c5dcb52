/*
 * Decides whether the machine meets a policy's connection requirements and acts on the outcome.
 * OpswatConfig gathers, from the Internet and VPN policies, every security type any enforcement
 * requires, plus a vendor-to-product table per security type; Enforcement hands that to an Opswat
 * checker at construction. Each enforcement call runs CheckRequirement over security interfaces,
 * known apps, processes, services and expressions. It then drops failures the user already
 * acknowledged, runs remediation for conditions that carry one, rechecks, and asks UserInteraction
 * about what still fails. The auto-teardown entry points disconnect the Internet or VPN link when
 * enforcement ends in failure.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using sydeTix.Logger;
using sydeTix.Utils;
using sydeTix.PolicyEnforcer.Config;


namespace sydeTix.PolicyEnforcer
{
    /// <summary>
    /// Maps each security type to the vendor-to-product table that CreateSecurityProducts builds
    /// for it.
    /// </summary>
    public class SecurityProducts : Dictionary<SecurityType, ProductSection>
    {
    }

    /// <summary>
    /// Flattened view of the policy config for the Opswat checker; both fields are assigned only in
    /// the constructor.
    /// </summary>
    public class OpswatConfig
    {
        /// <summary>
        /// Union of the security types named in any ConditionSecurityCategory of the Internet or
        /// VPN pre-connect and auto-teardown enforcements; the HashSet keeps each type once even
        /// when several policies require it.
        /// </summary>
        public readonly HashSet<SecurityType> RequireSecurityInterfaces;
        public readonly SecurityProducts SecurityProducts;

        public OpswatConfig(PolicyEnforcerConfig cfg)
        {
            RequireSecurityInterfaces = CreateRequireSecurityInterfaces(cfg);
            SecurityProducts = CreateSecurityProducts(cfg.SecurityProductsTable);
        }

        /// <summary>
        /// A missing Internet or VPN policy contributes nothing, so a config with neither yields an
        /// empty set.
        /// </summary>
        private HashSet<SecurityType> CreateRequireSecurityInterfaces(PolicyEnforcerConfig cfg)
        {
            HashSet<SecurityType> set = new HashSet<SecurityType>();

            if (cfg.InternetPolicy != null) {
                AddSecurityInterfaces(cfg.InternetPolicy.SecureConnect, set);
            }
            if (cfg.VPNPolicy != null) {
                AddSecurityInterfaces(cfg.VPNPolicy.SecureConnect, set);
            }

            return set;
        }

        /// <summary>
        /// Both PreConnect and AutoTearDown are scanned, so a type required only at teardown is
        /// still included.
        /// </summary>
        private void AddSecurityInterfaces(SecureConnect secureConnect, HashSet<SecurityType> set)
        {
            if (secureConnect == null) {
                return;
            }
            if (secureConnect.PreConnect != null) {
                AddSecurityInterfaces(secureConnect.PreConnect.Enforcement, set);
            }
            if (secureConnect.AutoTearDown != null) {
                AddSecurityInterfaces(secureConnect.AutoTearDown.Enforcement, set);
            }
        }

        /// <summary>
        /// Any null link in the chain from enforcement to its security categories is treated as "no
        /// requirements" rather than as an error.
        /// </summary>
        private void AddSecurityInterfaces(Config.Enforcement enforcement, HashSet<SecurityType> set)
        {
            if (enforcement == null || enforcement.Require == null || enforcement.Require.ConditionSecurityCategory == null) {
                return;
            }
            foreach (ConditionSecurityCategory securityCategory in enforcement.Require.ConditionSecurityCategory ) {
                set.Add(securityCategory.SecurityType);
            }
        }

        /// <summary>
        /// A null table gives an empty map. Within a section, a repeated vendor name overwrites the
        /// earlier product, and a later section with the same security type replaces the earlier
        /// section's table.
        /// </summary>
        private SecurityProducts CreateSecurityProducts(Config.SecurityProducts securityProducts)
        {
            SecurityProducts products = new SecurityProducts();

            if (securityProducts != null) {
                foreach(SecuritySection securitySection in securityProducts.Section) {
                    ProductSection section = new ProductSection();

                    foreach(SecurityVendor vendor in securitySection.Vendor) {
                        section[vendor.Name] = vendor.Product;
                    }
                    products[securitySection.SecurityType] = section;
                }
            }
            return products;
        }
    }

    /// <summary>
    /// Runs policy enforcement and owns the cached Opswat checker, which Dispose releases.
    /// </summary>
    public class Enforcement : IDisposable
    {
        #region member fields

        private bool _disposed = false;
        private readonly IAppLog _log;
        private readonly int _securityCheckFrequency;
        private readonly PolicyEnforcerConfigInternetPolicy _internetPolicy;
        private readonly PolicyEnforcerConfigVPNPolicy _vpnPolicy;
        private readonly Remediation _remediation;
        private readonly UserInteraction _userInteraction;
        private readonly ConnectivityActions _connectivityActions;
        private readonly DefaultEnforcement _defaults;
        private readonly OpswatConfig _opswatConfig;
        /// <summary>
        /// Stays null when Opswat initialization fails; CheckSecurityInterface then reports every
        /// security interface as active.
        /// </summary>
        private readonly OpswatCached _opswatCached;

        #endregion

        #region construction

        /// <summary>
        /// Order matters: OpswatConfig must exist before the Opswat instance is built from it.
        /// Remediation receives the Opswat instance even when Initialize returned false, while only
        /// a successful initialization gets a cached wrapper.
        /// </summary>
        public Enforcement(IAppLog log, PolicyEnforcerConfig cfg, int securityCheckFrequency, UserInteraction userInteraction)
        {
            _log = log;
            _securityCheckFrequency = securityCheckFrequency;
            _internetPolicy = cfg.InternetPolicy;
            _vpnPolicy = cfg.VPNPolicy;
            _userInteraction = userInteraction;
            _connectivityActions = new ConnectivityActions(_log);
            _defaults = new DefaultEnforcement(_log, cfg);
            _opswatConfig = new OpswatConfig(cfg);


            Opswat opswat = new Opswat(_log, _opswatConfig);
            bool ok = opswat.Initialize();
            if (ok) {
                // Request timeout handed to the cached wrapper.
                int maxRequestTimeout = 10000;
                _opswatCached = new OpswatCached(_log, opswat, _opswatConfig, maxRequestTimeout);
            }
            _remediation = new Remediation(_log, opswat);
        }

        #endregion 

        #region implement IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Enforcement()
        {
            Dispose(false);
        }

        /// <summary>
        /// The first call disposes the cached checker, if one was created, and sets the flag; any
        /// later call only logs an error. The finalizer path (disposing false) takes the same
        /// steps.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _log.Info("Dispose({0})", disposing);
            if (!_disposed) {
                if (_opswatCached != null) {
                    _opswatCached.Dispose();
                }
                _disposed = true;
                _log.Info("Enforcement is disposed.");
            } else {
                _log.Error("Trying to Dispose Enforcement after being disposed.");
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// A null enforcement means the policy sets no requirement, so the connection is allowed.
        /// </summary>
        public bool EnforceSecurePreconnect(string source, Config.Enforcement enforcement, EnforcementType connType)
        {
            if (enforcement == null) {
                return true;
            }
            return PerformEnforcement(source, enforcement, connType);
        }

        /// <summary>
        /// Returns true, and tears nothing down, when the Internet policy has no auto-teardown
        /// enforcement, when the machine is offline, or when the connection manager reports no
        /// Internet connection or one it cannot disconnect. Only otherwise is enforcement run, and
        /// a failure disconnects the Internet link.
        /// </summary>
        public bool EnforceInternetAutoTeardown()
        {
            var policy = _internetPolicy;
            if (policy == null || policy.SecureConnect == null || policy.SecureConnect.AutoTearDown == null || policy.SecureConnect.AutoTearDown.Enforcement == null) {
                return true;
            }
            var enforcement = policy.SecureConnect.AutoTearDown.Enforcement;

            if (!OSUtil.IsConnectedToInternet()) {
                return true;
            }
            if (!EnforcerEPCmdProxy.Instance.ConnManagerIsInternetConnected()) {
                return true;
            }
            if (!EnforcerEPCmdProxy.Instance.ConnManagerIsDisconnectable()) {
                return true;
            }
            bool ok = PerformEnforcement("InternetAutoTeardown", enforcement, EnforcementType.Internet);
            if (!ok) {
                _connectivityActions.DisconnectInternet();
            }
            return ok;
        }

        /// <summary>
        /// Same as the Internet variant, but gated only on being online and on the VPN being
        /// connected; a failed enforcement disconnects the VPN.
        /// </summary>
        public bool EnforceVpnAutoTeardown()
        {
            var policy = _vpnPolicy;
            if (policy == null || policy.SecureConnect == null || policy.SecureConnect.AutoTearDown == null || policy.SecureConnect.AutoTearDown.Enforcement == null) {
                return true;
            }
            var enforcement = policy.SecureConnect.AutoTearDown.Enforcement;

            if (!OSUtil.IsConnectedToInternet()) {
                return true;
            }
            if (!EnforcerEPCmdProxy.Instance.VPNIsConnected()) {
                return true;
            }
            bool ok = PerformEnforcement("VpnAutoTeardown", enforcement, EnforcementType.VPN);
            if (!ok) {
                _connectivityActions.DisconnectVpn();
            }
            return ok;
        }

        #endregion

        #region private methods

        /// <summary>
        /// A pass at the first check returns at once. If every failure's key is among the user's
        /// cached answers, it also passes without prompting. Otherwise the failure list gets a
        /// top-level condition built from the enforcement's ActionOnFailure, conditions carrying a
        /// remediation action are remediated, and the requirement is checked again. Whatever still
        /// fails goes to the user, whose answer becomes the result.
        /// </summary>
        private bool PerformEnforcement(string source, Config.Enforcement enforcement, EnforcementType conntype)
        {
            _log.Info("PerformEnforcement({0}) ...", source);
            EnforcementRequire require = enforcement.Require;
            
            List<Condition> failedConditions;
            bool ok = CheckRequirement(require, out failedConditions);
            if (ok) {    // If it's pass, we are done.
                return true;
            }

            // The filtered list is used only for this emptiness test; the steps below keep working
            // on failedConditions.
            List<Condition> filteredConditions = FilterOutAcknowledgedConditions(failedConditions);
            if (filteredConditions.Count == 0) // If there is no conditions left in FailConds list, meaning all failed conditions are acknowledged. We are done.
            {
                return true;
            }

            // ConditionTop passes through AddFailedCondition like any other condition, so it is
            // added only if it, or a default registered for its key, has an action.
            ConditionTop failuresTop = new ConditionTop(source, enforcement.ActionOnFailure);
            AddFailedCondition(failuresTop, failedConditions);
            List<Condition> remediationList = failedConditions.FindAll(cond => cond.Action.Remediation != null);  // Any conditions that have remediation action.
            LogConditions("FailedConditions(Before Remediation)", failedConditions);
            LogConditions("RemediationList", remediationList);

            if (remediationList.Count != 0) {
                _remediation.PerformRemediation(source, remediationList);
                // The recheck replaces both failedConditions and ok. If remediation cleared every
                // failure, the list is empty, the user step is skipped and ok from the recheck is
                // returned.
                ok = CheckRequirement(require, out failedConditions);
            }
            // When no remediation ran, failedConditions is still the list from the first check.
            if (failedConditions.Count != 0) {
                AddFailedCondition(failuresTop, failedConditions);

                LogConditions("FailedConditions(After Remediation)", failedConditions);   // failedConditions can be changed
                ok = _userInteraction.PerformUserInteraction(failedConditions);
            }
            
            string sResult = ok ? "Passed" : "Failed";
            _log.Info("... PerformEnforcement({0}) {1}", source, sResult);
            return ok;
        }

        /// <summary>
        /// Without a working Opswat cache, every interface counts as active; otherwise the lookup
        /// time is logged in milliseconds.
        /// </summary>
        private bool CheckSecurityInterface(SecurityType securityInterface)
        {
            if (_opswatCached == null) {
                return true;
            }

            var start = DateTime.UtcNow;
            _log.Info("CheckSecurityInterface: Start");

            bool ok = _opswatCached.IsProtecting(securityInterface);

            double time = (DateTime.UtcNow - start).TotalMilliseconds;
            _log.Info("CheckSecurityInterface: Finish. Time={0}ms", time);
            return ok;
        }

        /// <summary>
        /// The command name is the fixed prefix plus the enum member's name, so a member Foo gives
        /// "sydeTix.PolicyEnforcer.CheckFoo"; any nonzero return code counts as a failure.
        /// </summary>
        private bool CheckKnownAppType(KnownAppType type)
        {
            string epcmdName = "sydeTix.PolicyEnforcer.Check" + type.ToString();
            int ret = EnforcerEPCmdProxy.Instance.ExecuteEPCmd(epcmdName);
            if (ret != 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Wraps a config condition in a Condition and, when the config gives no ActionOnFailure,
        /// substitutes the default condition registered under the same key. A condition that ends
        /// up with no Action is dropped, so it never reaches remediation or the user.
        /// </summary>
        private void AddFailedCondition(ConditionType condition, List<Condition> failedConditions)
        {
            Condition failedCondition = new Condition(condition);    // original xml config file represetation
            string key = failedCondition.Key;
            
            Condition defaultCondition;                              // defualt wneh nothing is there
            if (condition.ActionOnFailure == null && _defaults.Conditions.TryGetValue(key, out defaultCondition)) {
                failedCondition = defaultCondition;
            }
            if (failedCondition.Action == null) {
                return;
            }
            failedConditions.Add(failedCondition);
        }

        /// <summary>
        /// Every group and every entry is checked without stopping at the first failure, so
        /// failedConditions collects all failures in group order. A null require passes with an
        /// empty list; ok turns false as soon as any entry fails.
        /// </summary>
        private bool CheckRequirement(EnforcementRequire require, out List<Condition> failedConditions)
        {
            failedConditions = new List<Condition>();
            if (require == null) {
                return true;
            }

            bool ok = true;
            #region Check Security Interfaces
            if (require.ConditionSecurityCategory != null) {
                foreach (ConditionSecurityCategory category in require.ConditionSecurityCategory) {
                    SecurityType curInterface = category.SecurityType;
                    bool isSecurityActive = CheckSecurityInterface(curInterface);
                    if (!isSecurityActive) {
                        _log.Info("Required SecurityInterface {0} is inactive.", curInterface);
                        AddFailedCondition(category, failedConditions);
                        ok = false;
                    }
                }
            }
            #endregion


            #region Check KnownAppTypes

            if (require.ConditionKnownApp != null) {
                foreach (ConditionKnownApp app in require.ConditionKnownApp) {
                    KnownAppType type = app.Type;
                    bool isInstalledAndRunning = CheckKnownAppType(type);
                    if (!isInstalledAndRunning) {
                        _log.Info("Required KnownApp {0} is not running.", type);
                        AddFailedCondition(app, failedConditions);
                        ok = false;
                    }
                }
            }
            #endregion
            #region Check RequiredProcess
            if (require.ConditionRequiredProcess != null) {
                foreach (ConditionRequiredProcess requiredProcess in require.ConditionRequiredProcess) {
                    string fileName = requiredProcess.FileName;
                    // GetProcessesByName takes the name without its extension, so "agent.exe"
                    // becomes "agent"; any running instance satisfies the condition.
                    Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(fileName));
                    if (processes.Length == 0) {
                        _log.Info("Required Process {0} is not running.", fileName);
                        AddFailedCondition(requiredProcess, failedConditions);
                        ok = false;
                    }
                }
            }
            #endregion

            #region Check RequiredService
            if (require.ConditionRequiredService != null) {
                foreach (ConditionRequiredService requiredService in require.ConditionRequiredService) {
                    string serviceName = requiredService.ServiceName;
                    // The service state comes from the proxy's power-string parser; only the exact
                    // string "True" counts as running.
                    string power = "$$SERVICE:" + serviceName + "$$";
                    string result = EnforcerEPCmdProxy.Instance.ParsePowerString(power);
                    if (result != "True") {
                        _log.Info("Required Service {0} is not running.", serviceName);
                        AddFailedCondition(requiredService, failedConditions);
                        ok = false;
                    }
                }
            }
            #endregion

            #region Check Expresions
            if (require.ConditionExp != null) {
                foreach (ConditionExp conditionExp in require.ConditionExp) {
                    // Only the first text element of the expression is evaluated, and again only
                    // "True" passes.
                    string text = conditionExp.Text[0];
                    string result = EnforcerEPCmdProxy.Instance.EvalPowerString(text);
                    if (result != "True") {
                        _log.Info("Required Expression '{0}' is false.", text);
                        AddFailedCondition(conditionExp, failedConditions);
                        ok = false;
                    }
                }
            }
            #endregion

            return ok;
        }

        // acknowledged conditions will not trigger user interaction popup
        private List<Condition> FilterOutAcknowledgedConditions(List<Condition> failedConditions)
        {
            // Failures whose Key is in the set of cached answers are removed; the remaining ones
            // keep their order.
            HashSet<string> ackSet = _userInteraction.GetCachedAnswers();
            List<Condition> filteredConditions = failedConditions.FindAll(cond => !ackSet.Contains(cond.Key));
            return filteredConditions;
        }

        /// <summary>
        /// Produces "caption = [k1, k2]"; with an empty list the separator is never written and the
        /// text is just "caption]".
        /// </summary>
        private void LogConditions(string caption, List<Condition> conditions)
        {
            StringBuilder text = new StringBuilder(caption);
            String sep = " = [";
            foreach (Condition condition in conditions) {
                text.Append(sep);
                text.Append(condition.Key);
                sep = ", ";
            }
            text.Append("]");
            _log.Info(text.ToString());
        }
        #endregion
    }
}
