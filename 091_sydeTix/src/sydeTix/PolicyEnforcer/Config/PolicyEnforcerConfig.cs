namespace sydeTix.PolicyEnforcer.Config
{
    using System.Xml.Serialization;

    // The rest of PolicyEnforcerConfig.xml's schema (Config.cs holds the product tables), as the
    // enforcer reads it.

    public enum SecurityType { Antivirus, Antispyware, Firewall }

    /// <remarks>Each name is a check command of this plug-in: Check + the name.</remarks>
    public enum KnownAppType { SecurityCenterAntivirus, SecurityCenterFirewall, WindowsFirewall }

    public enum OperatorType { eq, geq }

    public enum UserInteractionType { Ask, Inform, Inform_ToolTip }

    public enum RunCLIContext { System, User }

    public enum EnforcementType { Internet, VPN }

    public enum ComplianceStatus { Pending, Pass, Fail }

    [XmlRoot(Namespace = "", IsNullable = false)]
    public class PolicyEnforcerConfig
    {
        public PolicyEnforcerConfigDebug Debug;

        /// <remarks>Seconds between the auto-teardown and app restriction checks; 0 or absent: none.</remarks>
        public int SecurityCheckFrequency;

        public PolicyEnforcerConfigDefault Default;

        public PolicyEnforcerConfigInternetPolicy InternetPolicy;

        public PolicyEnforcerConfigVPNPolicy VPNPolicy;

        public AppRestriction AppRestriction;

        public SecurityProducts SecurityProductsTable;
    }

    public class PolicyEnforcerConfigDebug
    {
        [XmlAttribute] public bool WatchConfigFile;
        [XmlIgnore] public bool WatchConfigFileSpecified;
    }

    public class PolicyEnforcerConfigDefault
    {
        public PolicyEnforcerConfigDefaultConditions Conditions;
    }

    public class ConditionList
    {
        [XmlElement("ConditionSecurityCategory")] public ConditionSecurityCategory[] ConditionSecurityCategory;
        [XmlElement("ConditionKnownApp")] public ConditionKnownApp[] ConditionKnownApp;
        [XmlElement("ConditionRequiredProcess")] public ConditionRequiredProcess[] ConditionRequiredProcess;
        [XmlElement("ConditionRequiredService")] public ConditionRequiredService[] ConditionRequiredService;
        [XmlElement("ConditionExp")] public ConditionExp[] ConditionExp;
    }

    public class PolicyEnforcerConfigDefaultConditions : ConditionList { }

    public class EnforcementRequire : ConditionList { }

    public class PolicyEnforcerConfigInternetPolicy
    {
        public SecureConnect SecureConnect;
    }

    public class PolicyEnforcerConfigVPNPolicy
    {
        public SecureConnect SecureConnect;
    }

    public class SecureConnect
    {
        public TriggerPointType PreConnect;
        public TriggerPointType AutoTearDown;
    }

    public class Enforcement
    {
        public EnforcementRequire Require;
        public ActionOnFailure ActionOnFailure;
    }

    public class ConditionType
    {
        public ActionOnFailure ActionOnFailure;
    }

    public class ConditionSecurityCategory : ConditionType
    {
        [XmlAttribute] public SecurityType SecurityType;
    }

    public class ConditionKnownApp : ConditionType
    {
        [XmlAttribute] public KnownAppType Type;
    }

    public class ConditionRequiredProcess : ConditionType
    {
        [XmlAttribute] public string FileName;
    }

    public class ConditionRequiredService : ConditionType
    {
        [XmlAttribute] public string ServiceName;
    }

    public class ConditionExp : ConditionType
    {
        [XmlText] public string[] Text;
    }

    public class ActionOnFailure
    {
        public UserInteraction UserInteraction;
        public ActionOnFailureRemediation Remediation;
    }

    public class ActionOnFailureRemediation
    {
        [XmlAttribute] public bool AutoRemediation;
        [XmlIgnore] public bool AutoRemediationSpecified;
        [XmlElement("RunCLI")] public RunCLI[] RunCLI;
        public UserInteraction UserInteraction;
    }

    public class RunCLI
    {
        [XmlAttribute] public RunCLIContext Context;
        [XmlText] public string Value;
    }

    public class AppRestriction
    {
        [XmlAttribute] public bool Enable;
        [XmlIgnore] public bool EnableSpecified;
        [XmlElement("DisallowedApp")] public AppRestrictionDisallowedApp[] DisallowedApp;
    }

    public class AppRestrictionDisallowedApp
    {
        [XmlAttribute] public bool Autokill;
        [XmlIgnore] public bool AutokillSpecified;
        /// <remarks>Comma-separated process names, without extension.</remarks>
        public string ProcessFileList;
        /// <remarks>Comma-separated service names.</remarks>
        public string ServiceNameList;
        [XmlElement("DisallowedProcess")] public AppRestrictionDisallowedAppDisallowedProcess[] DisallowedProcess;
        [XmlElement("DisallowedService")] public AppRestrictionDisallowedAppDisallowedService[] DisallowedService;
        public UserInteraction UserInteraction;
    }

    public class AppRestrictionDisallowedAppDisallowedProcess
    {
        [XmlAttribute] public string FileName;
        [XmlAttribute] public string DisplayName;
    }

    public class AppRestrictionDisallowedAppDisallowedService
    {
        [XmlAttribute] public string ServiceName;
        [XmlAttribute] public string DisplayName;
    }
}
