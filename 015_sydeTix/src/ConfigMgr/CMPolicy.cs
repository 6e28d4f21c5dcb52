using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace sydeTix.ConfigMgr
{
    /// <summary>
    /// Root of a CM policy file (the profile's CMPolicy.xml, the user's UserCMPolicy.xml): the
    /// connection policies and the timeout policies.
    /// </summary>
    [XmlRoot("CMPolicy")]
    public class CMPolicy
    {
        [XmlAttribute("ProfileID")]
        public string ProfileID { get; set; }

        [XmlElement("Policy")]
        public Policy[] Policy { get; set; }

        [XmlElement("TimeoutPolicy")]
        public Timeout[] TimeoutPolicy { get; set; }
    }

    /// <summary>
    /// One rule: on Event, when Criteria hold, run the methods of ActionList.
    /// </summary>
    public class Policy
    {
        [XmlAttribute("Event")]
        public EventType Event { get; set; }

        [XmlAttribute("Type")]
        public EnumPolicyType Type { get; set; }

        [XmlElement("Criteria")]
        public CriteriaType Criteria { get; set; }

        [XmlArray("ActionList")]
        [XmlArrayItem("Method")]
        public Method[] ActionList { get; set; }
    }

    /// <summary>
    /// The moment a policy is evaluated at.
    /// </summary>
    public enum EventType
    {
        PreConnect,
        PostConnect,
        InSession,
        PreAmIOn,
        NetworkScan,
        /// <summary>
        /// A network profile policy without criteria: the profile applied when no other matches.
        /// </summary>
        DefaultProfile,
    }

    /// <summary>
    /// Kind of a policy. Policy is the generic kind, typed by its event; the others name the
    /// service network, cost control and network profile policies.
    /// </summary>
    public enum EnumPolicyType
    {
        Policy,
        SN,
        CostControl,
        NP,
    }

    /// <summary>
    /// Either a single Condition or a LogicalNode joining two criteria.
    /// </summary>
    public class CriteriaType
    {
        [XmlElement("Condition", typeof(Condition))]
        [XmlElement("LogicalNode", typeof(LogicalNodeType))]
        public object Item { get; set; }
    }

    public class LogicalNodeType
    {
        [XmlAttribute("Type")]
        public LogicalOperatorType Type { get; set; }

        [XmlElement("Left")]
        public CriteriaType Left { get; set; }

        [XmlElement("Right")]
        public CriteriaType Right { get; set; }
    }

    public enum LogicalOperatorType
    {
        AND,
        OR,
        NOT,
    }

    /// <summary>
    /// Compares variables with values: each child element is named after a variable
    /// (e.g. &lt;Network.Name&gt;) and holds the value it is compared with.
    /// </summary>
    public class Condition
    {
        [XmlAttribute("Operator")]
        public OperatorType Operator { get; set; }

        [XmlAnyElement]
        public XmlNode[] Items { get; set; }

        /// <summary>
        /// The child elements as variable name and value.
        /// </summary>
        [XmlIgnore]
        public Variable[] Variables
        {
            get
            {
                if (Items == null)
                {
                    return null;
                }
                List<Variable> variables = new List<Variable>();
                foreach (XmlNode item in Items)
                {
                    if (item != null)
                    {
                        variables.Add(new Variable { Name = item.Name, Value = item.InnerText });
                    }
                }
                return variables.ToArray();
            }
        }
    }

    public class Variable
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public enum OperatorType
    {
        EQUALS,
        NOTEQUALS,
        BEGINSWITH,
        ENDSWITH,
        GREATERTHAN,
        GREATERTHANEQUALS,
        LESSTHAN,
        LESSTHANEQUALS,
        INLIST,
        NOTINLIST,
        BINARYAND,
    }

    public class Method
    {
        public Method()
        {
        }

        public Method(EnumMethodNameType name, MethodType type, params MethodParameter[] parameters)
        {
            Name = name;
            Type = type;
            Parameter = parameters;
        }

        [XmlAttribute("Name")]
        public EnumMethodNameType Name { get; set; }

        [XmlAttribute("Type")]
        public MethodType Type { get; set; }

        [XmlElement("Parameter")]
        public MethodParameter[] Parameter { get; set; }
    }

    public class MethodParameter
    {
        public MethodParameter()
        {
        }

        public MethodParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }
    }

    public enum EnumMethodNameType
    {
        ASK_USER,
        ENFORCE_USAGE_LIMIT,
        POST_BLOCK,
        WIFI_USAGE_LIMIT,
        SORT_TO_TOP,
        DISABLE_OTHER_CONNECTIONS,
        RENAME,
        DO_NOT_SHOW,
        SHOW_AS_DISABLED,
        DISABLE_AUTO_CONNECT,
        ANNOTATE,
        WARN_SESSION_TIMEOUT,
        WARN_DISCONNECT_SESSION_TIMEOUT,
        IGNORE_AM_I_ON,
        APPLY_NETWORK_PROFILE,
    }

    /// <summary>
    /// How the result of a method is used.
    /// </summary>
    public enum MethodType
    {
        IgnoreResult,
        RespectMethod,
        Popup,
        ConsentPopup,
        Log,
    }

    /// <summary>
    /// A connection step timeout: its default, retries, and overrides per network.
    /// </summary>
    public class Timeout
    {
        [XmlAttribute("Type")]
        public TimeoutType Type { get; set; }

        [XmlAttribute("DefaultTimeout")]
        public int DefaultTimeout { get; set; }

        [XmlArray("RetryAttempts")]
        [XmlArrayItem("Retry")]
        public TimeoutRetry[] RetryAttempts { get; set; }

        [XmlElement("Network")]
        public TimeoutNetwork[] Network { get; set; }
    }

    public enum TimeoutType
    {
        AmIOnHttp,
        AuthPostCred,
    }

    public class TimeoutRetry
    {
        [XmlAttribute("Timeout")]
        public int Timeout { get; set; }
    }

    public class TimeoutNetwork
    {
        [XmlAttribute("SSID")]
        public string SSID { get; set; }

        [XmlAttribute("OverrideTimeout")]
        public int OverrideTimeout { get; set; }

        [XmlArray("RetryAttempts")]
        [XmlArrayItem("Retry")]
        public TimeoutNetworkRetry[] RetryAttempts { get; set; }
    }

    public class TimeoutNetworkRetry
    {
        [XmlAttribute("Timeout")]
        public int Timeout { get; set; }
    }
}
