/*
 * Creates the built-in configuration: only the debug watch-config flag is set, and every policy
 * section is null.
 */
using sydeTix.PolicyEnforcer.Config;

namespace sydeTix.PolicyEnforcer
{
    public class DefaultConfig
    {
        public static PolicyEnforcerConfig Create()
        {
            PolicyEnforcerConfig cfg = new PolicyEnforcerConfig();
            cfg.Debug = new PolicyEnforcerConfigDebug();
            // Sets both the value and its Specified companion, so the flag counts as present and
            // true.
            cfg.Debug.WatchConfigFileSpecified
                = cfg.Debug.WatchConfigFile = true;
            cfg.Default = null;
            cfg.InternetPolicy = null;
            cfg.VPNPolicy = null;
            cfg.AppRestriction = null;
            cfg.SecurityProductsTable = null;

            //
            // For the Built-In default no need to provide anything.
            //
            return cfg;
        }
    }
}
