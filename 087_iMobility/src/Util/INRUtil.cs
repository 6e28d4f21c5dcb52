using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using sydeTix.BasicStructs;
using sydeTix.galroLor;
using sydeTix.Localizer;
using sydeTix.Logger;

namespace iMobility.Util
{
    /// <summary>
    /// Implementation of INR spec
    /// INR = Intelligent Network Recognition
    /// </summary>
    public static class INRUtil
    {
        private static readonly AppLog _log = new AppLog("`INR: ", true);

        private const string INRConfigFileName = "INR.xml";
        private const string INRResourceFileName = "INRResources";

        private static bool _hasInitialized;

        private static Dictionary<String, String> _localizedResources;
        private static INRConfig _config;

        // list of macros we want to support to make text more dynamic
        private static readonly Dictionary<string, string> _macros = new Dictionary<string, string>
            {
                {"$SHORT_PRODUCT_NAME$", Utils.ProductTitle}
            };

        private static void Init()
        {
            if (!_hasInitialized)
            {
                _log.Info("INR initializing...");

                // make sure we don't process the async init on the uiThread
                if (App.UiDispatcher.CheckAccess())
                {
                    var frame = new System.Windows.Threading.DispatcherFrame();
                    // Send priority puts the init ahead of anything else already queued on the SDK
                    // dispatcher while the UI thread waits.
                    App.SdkDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action<System.Windows.Threading.DispatcherFrame>(o =>
                        {
                            try
                            {
                                AsyncInit();
                            }
                            finally
                            {
                                // Cleared in finally so the nested frame on the UI thread also
                                // ends when AsyncInit throws; otherwise PushFrame would never
                                // return.
                                o.Continue = false;
                            }
                        }), frame);
                    // Runs a nested message loop so the UI thread keeps pumping while AsyncInit
                    // runs on the SDK dispatcher. The call returns only after the frame's Continue
                    // flag is cleared.
                    System.Windows.Threading.Dispatcher.PushFrame(frame);
                }
                else
                {
                    AsyncInit();
                }

                _log.Info("INR initialized.");
            }
        }

        private static void AsyncInit()
        {
            // read messages serverResourceFile
            string activeProfilePath = Utils.GetActiveProfilePath();
            String appPath = Path.GetDirectoryName(typeof(INRConfig).Assembly.Location);
            String lang = UISettings.Instance.Language;
            Dictionary<String, String> resources;
            // The active profile's resource files come first. The application folder is used when
            // there is no profile or when the profile has no file for the language.
            if (String.IsNullOrEmpty(activeProfilePath) || !new Localize(activeProfilePath, INRResourceFileName).ReadLocaleMessages(lang, out resources))
            {
                if (!new Localize(appPath, INRResourceFileName).ReadLocaleMessages(lang, out resources))
                {
                    _log.Error("{0}-xx-XX.xml not found.", INRResourceFileName);
                }
            }

            // Macros are expanded once at init, so the stored texts already hold the product
            // title. A language change after init is not picked up.
            _localizedResources = resources.ToDictionary(o => o.Key, o => ResolveMacros(o.Value));

            // read INR file - first look in customProfiles folder, second look in app folder
            string configFilePath;
            // Same order for INR.xml: profile folder first, then the application folder.
            if (String.IsNullOrEmpty(activeProfilePath) || !File.Exists(configFilePath = Path.Combine(activeProfilePath, INRConfigFileName)))
            {
                configFilePath = Path.Combine(appPath, INRConfigFileName);
            }
            if (!File.Exists(configFilePath))
            {
                _log.Error("{0} not found.", INRConfigFileName);
            }
            else
            {
                try
                {
                    // Read through SecuredXML in secured mode. The reader is disposed in finally
                    // whether or not deserialization succeeds.
                    TextReader tr = SecuredXML.ReadXMLWithReader(configFilePath, SecuredXML.UnSecureOption.None);
                    try
                    {
                        _config = (INRConfig)new XmlSerializer(typeof(INRConfig)).Deserialize(tr);
                    }
                    finally
                    {
                        if (tr != null) tr.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // Deserialization errors are only logged; _config keeps its previous value.
                    _log.Error("Exception thrown deserializing {0}: {1}", INRConfigFileName, ex);
                }
            }

            // Set even when the config file is missing or fails to deserialize, so init is not
            // retried. Every lookup after that returns null because _config stays null.
            _hasInitialized = true;
        }

        private static string ResolveMacros(string text)
        {
            // Skips building a StringBuilder when no macro occurs, which is the common case.
            if (_macros.Any(o => text.Contains(o.Key)))
            {
                var sb = new StringBuilder(text);
                foreach (var kvp in _macros)
                {
                    sb.Replace(kvp.Key, kvp.Value);
                }
                text = sb.ToString();
            }
            return text;
        }

        /// <summary>
        /// Get the INR annotation for specified OCN.
        /// </summary>
        /// <param name="ocn">Org Code Number of the subscriber's account.</param>
        /// <returns>The INR annotation for specified OCN.</returns>
        public static string GetINRAnnotation(int ocn)
        {
            return GetINRResource(ocn, o => o.AnnotationResourceId);
        }

        /// <summary>
        /// Gets the INR error message to be displayed in the "details" line, soft-error line, or error dialog box.
        /// The INRMessage should be stored in a local variable. It is left up to the UI to decide how to display the INRMessage.
        /// </summary>
        /// <param name="ocn">Org Code Number of the subscriber's account.</param>
        /// <param name="errorCode">The failure status code of an event.</param>
        /// <returns>The INR message for the specified condition.</returns>
        public static string GetINRErrorMessage(int ocn, int errorCode)
        {
            string error = errorCode.ToString();
            // The error code is matched as its decimal string against each Error val.
            return GetINRResource(ocn, o => o.MessageResourceId, () => _config.Conditions.Errors.FirstOrDefault(o => o.Evaluate(error)));
        }

        /// <summary>
        /// Gets the INR state message to be displayed in the "soft info" that gets displayed while an event state changes to a value that corresponds to a connection state.
        /// This event state-change is usually considered to be an in-progress connection attempt.
        /// The INRMessage should be stored in a local variable. It is left up to the UI to decide how to display the INRMessage.
        /// </summary>
        /// <param name="ocn">Org Code Number of the subscriber's account.</param>
        /// <param name="connectionState">The state of an event. It can take many different forms, but the first sets consist of KCS states of => EP_STATE_CONNECTING, EP_STATE_JOINING1, EP_STATE_JOINING2, EP_STATE_JOINED, EP_STATE_DISCONNECTING, EP_STATE_DISCONNECTED.</param>
        /// <returns>The INR message for the specified condition.</returns>
        public static string GetINRStateMessage(int ocn, ConnectionState connectionState)
        {
            string state = null;

            // Only connecting and login states map to a condition name; every other state yields
            // null with no lookup.
            switch (connectionState)
            {
                case ConnectionState.LinkConnecting:
                    state = "connecting";
                    break;

                case ConnectionState.Authenticating:
                    state = "loggingin";
                    break;

                // everything else state case should return null
            }

            if (state != null)
            {
                return GetINRResource(ocn, o => o.MessageResourceId, () => _config.Conditions.States.FirstOrDefault(o => o.Evaluate(state)));
            }

            return null;
        }

        /// <summary>
        /// Check if message to be displayed in "detailed connection status" exists for the corresponding condition.
        /// </summary>
        private static string GetINRResource(int ocn, Func<INRExpression, string> getResourceId, Func<INRCondition> getAdditionalConditionMet = null)
        {
            string resourceText = null;

            // make sure we have processed the config
            Init();

            if (_config != null)
            {
                // Confidence condition is based on whether the incoming value is found in list of pre-defined values
                // the names we care about for a given expression might include this one and the one from getAdditionalConditionMet
                // we can test this union against the criteria from each <Expr>, matching the first to get the text
                // we then return the text from the _localizedResources that correlates to the matched <Expr>'s msgResId value
                var value = ocn.ToString("D", CultureInfo.InvariantCulture);
                var confidence = _config.Conditions.Confidences.FirstOrDefault(o => o.Evaluate(value));
                var additionalConditionMet = (getAdditionalConditionMet != null) ? getAdditionalConditionMet() : null;
                // When a caller passes an extra condition, such as a state or an error, it must
                // match as well as the confidence. Annotations pass none and need only the
                // confidence.
                if (confidence != null && 
                    (getAdditionalConditionMet == null || additionalConditionMet != null))
                {
                    // A HashSet, so a state or error whose name equals the confidence name adds
                    // nothing.
                    var namesOfConditionsMet = new HashSet<string> {confidence.Name};
                    if (additionalConditionMet != null)
                    {
                        namesOfConditionsMet.Add(additionalConditionMet.Name);
                    }

                    // Expressions without a resource id for the requested kind are dropped before
                    // matching. An Expr that has only annResId is never picked for a message, and
                    // the reverse. The first remaining Expr in file order wins.
                    var expression = _config.Expressions.Where(o => !string.IsNullOrEmpty(getResourceId(o))).FirstOrDefault(o => o.Evaluate(namesOfConditionsMet));
                    if (expression != null)
                    {
                        // Leaves resourceText null when the matched id has no entry in the loaded
                        // language file.
                        _localizedResources.TryGetValue(getResourceId(expression), out resourceText);
                    }
                }
            }

            return resourceText;
        }

        private static bool Evaluate(this INRCondition condition, string value)
        {
            bool isMet = false;

            switch (condition.Operation)
            {
                case "EQ":
                    // Only "EQ" is recognised, and it compares ordinal and case-insensitive. Any
                    // other op never matches. A null val and a null input both count as the empty
                    // string.
                    isMet = String.Equals(condition.Value ?? String.Empty, value ?? String.Empty, StringComparison.OrdinalIgnoreCase);
                    break;
                default:
                    break;
            }

            return isMet;
        }

        private static bool Evaluate(this INRExpression expression, HashSet<string> namesOfConditionsMet)
        {
            // Every criterion must be among the met names; extra met names are allowed. For
            // example, criteria "High .AND. connecting" match the set {High, connecting}, but not
            // {High}. An empty criteria list never matches.
            return expression.Criteria.Length > 0 && expression.Criteria.All(o => namesOfConditionsMet.Contains(o));
        }
    }

    /// <summary>
    /// Element and attribute names here must match INR.xml exactly for XmlSerializer to bind them.
    /// </summary>
    [XmlRoot("INR")]
    public class INRConfig
    {
        [XmlElement("Conditions")]
        public INRConditions Conditions { get; set; }

        [XmlArray("Expressions")]
        [XmlArrayItem("Expr")]
        public List<INRExpression> Expressions { get; set; }
    }

    /// <summary>
    /// A struct, so Conditions always exists even when the &lt;Conditions&gt; element is absent.
    /// Its lists are then null.
    /// </summary>
    public struct INRConditions
    {
        [XmlArray("Confidences")]
        [XmlArrayItem("Confidence")]
        public List<INRCondition> Confidences { get; set; }

        [XmlArray("States")]
        [XmlArrayItem("State")]
        public List<INRCondition> States { get; set; }

        [XmlArray("Errors")]
        [XmlArrayItem("Error")]
        public List<INRCondition> Errors { get; set; }

        [XmlArray("AuthMethods")]
        [XmlArrayItem("AuthMethod")]
        public List<INRCondition> AuthMethods { get; set; }

        [XmlArray("NetworkNames")]
        [XmlArrayItem("NetworkName")]
        public List<INRCondition> NetworkNames { get; set; }
    }

    public class INRCondition
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("op")]
        public string Operation { get; set; }
        [XmlAttribute("val")]
        public string Value { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class INRExpression
    {
        const string kAND = ".AND.";

        [XmlAttribute("criteria")]
        public string CriteriaExpression { get; set; }

        private string[] _criteria;
        [XmlIgnore]
        public string[] Criteria
        {
            get
            {
                if (_criteria == null)
                {
                    // Parsed once and cached, so changing CriteriaExpression after the first read
                    // has no effect. The ".AND." separator is case-sensitive, e.g. " A .AND. B "
                    // -> ["A", "B"]. Empty pieces between separators are dropped.
                    _criteria = (CriteriaExpression ?? string.Empty).Split(new[] { kAND }, StringSplitOptions.RemoveEmptyEntries)
                                                                    .Select(o => o.Trim())
                                                                    .ToArray();
                }
                return _criteria;
            }
        }

        [XmlAttribute("annResId")]
        public string AnnotationResourceId { get; set; }

        [XmlAttribute("msgResId")]
        public string MessageResourceId { get; set; }

        public override string ToString()
        {
            return CriteriaExpression;
        }
    }
}
