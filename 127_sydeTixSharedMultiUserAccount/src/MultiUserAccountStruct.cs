/*
 * Models an account definition deserialized by XmlSerializer (Account, then Attributes, then
 * per-attribute config classes such as Domain, Password and Token) and turns each configured
 * element into a runtime IAccountAttribute. When a property setter on Attributes runs, SetValue
 * stores the raw config, builds the matching Attribute class through
 * IInitializeable<T>.Initialize, and registers it in a dictionary keyed by ENUMACCOUNTATTRIBUTE;
 * the Token setter also registers a passcode entry according to the token type. GetAllAttributes
 * returns that dictionary and refreshes display texts from the config Display objects when the UI
 * locale has changed. Display resolves its text through AccountUtil, and AttributeToken wraps
 * TokenAssistant calls for passcodes, challenge responses and token lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using sydeTix.galroLor;
using sydeTix.Constants;
using sydeTix.TokenAuthProvider;
using sydeTix.Logger;

namespace sydeTix.Shared.MultiUserAccount
{
    /// <summary>
    /// Maps an element with a Name attribute and Description, DisplayText and Attributes child
    /// elements.
    /// </summary>
    [Serializable]
    public class Account
    {
        [XmlAttribute("Name")]
        public string AccountName { get; set; }

        [XmlElement("Description")]
        public string AccountDescription { get; set; }

        [XmlElement("DisplayText")]
        public string AccountDisplayText{ get; set; }

        [XmlElement("Attributes")]
        public Attributes AccountAttributes { get; set; }
    }

    /// <summary>
    /// XmlSerializer fills this through the property setters below, so the runtime attribute
    /// dictionary is built while the XML is read, in element order.
    /// </summary>
    [Serializable]
    public class Attributes
    {
        private string _authFormat;
        private Domain _domain;
        private Prefix _prefix;
        private Username _username;
        private Password _password;
        private Pin _pin;
        private Token _token;

        /// <summary>
        /// Starts null; GetSelectedLocale never returns null, so the first GetAllAttributes call
        /// always refreshes display texts.
        /// </summary>
        private string _currentLocale;

        /// <summary>
        /// One runtime attribute per type, filled by SetValue and the Token setter;
        /// GetAllAttributes hands out this same instance.
        /// </summary>
        private Dictionary<ENUMACCOUNTATTRIBUTE, IAccountAttribute> _accountAttributes = new Dictionary<ENUMACCOUNTATTRIBUTE, IAccountAttribute>();

        /// <summary>
        /// Set to true by the matching setter. Because these are public fields, XmlSerializer also
        /// writes and reads them as elements.
        /// </summary>
        public bool IsAuthFormatAvailable;
        public bool IsDomainAvailable;
        public bool IsPrefixAvailable;
        public bool IsUsernameAvailable;
        public bool IsPasswordAvailable;
        public bool IsPinAvailable;
        public bool IsTokenAvailable;

        /// <summary>
        /// Re-reads display texts only when the locale differs from the one seen last time;
        /// otherwise the stored texts are returned as they are.
        /// </summary>
        public Dictionary<ENUMACCOUNTATTRIBUTE, IAccountAttribute> GetAllAttributes()
        {
            var locale = AccountUtil.GetSelectedLocale();
            if (locale != _currentLocale)
            {
                _currentLocale = locale;
                foreach (var pair in _accountAttributes)
                {
                    switch (pair.Key)
                    {
                        case ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN:
                            pair.Value.DisplayText = GetLocalizedAttributeText(_domain, pair.Value.DisplayText);
                            break;
                        
                        case ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD:
                            pair.Value.DisplayText = GetLocalizedAttributeText(_password, pair.Value.DisplayText);
                            break;

                        case ENUMACCOUNTATTRIBUTE.ATTR_PIN:
                            pair.Value.DisplayText = GetLocalizedAttributeText(_pin, pair.Value.DisplayText);
                            break;

                        case ENUMACCOUNTATTRIBUTE.ATTR_PREFIX:
                            pair.Value.DisplayText = GetLocalizedAttributeText(_prefix, pair.Value.DisplayText);
                            break;

                        case ENUMACCOUNTATTRIBUTE.ATTR_TOKEN:
                            pair.Value.DisplayText = GetLocalizedAttributeText(_token, pair.Value.DisplayText);
                            break;

                        case ENUMACCOUNTATTRIBUTE.ATTR_USERNAME:
                            pair.Value.DisplayText = GetLocalizedAttributeText(_username, pair.Value.DisplayText);
                            break;

                        // Passcode and token-PIN entries have no config element of their own, so
                        // they take their text from the Token config's Display.
                        case ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE:
                            pair.Value.DisplayText = GetLocalizedAttributeText(_token, pair.Value.DisplayText);
                            break;

                        case ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN:
                            pair.Value.DisplayText = GetLocalizedAttributeText(_token, pair.Value.DisplayText);
                            break;

                        // ATTR_AUTH_FORMAT and other types keep whatever DisplayText they already
                        // have.
                        default:
                            break;
                    }
                }
            }

            // Returns the live dictionary, so changes a caller makes to it or to its attributes
            // change this instance.
            return _accountAttributes;
        }

        /// <summary>
        /// Reading Display.DisplayText triggers the cached resource lookup. A missing config or
        /// Display keeps the current text.
        /// </summary>
        private string GetLocalizedAttributeText(BaseAttribute attribute, string defaultValue)
        {
            if (attribute != null && attribute.Display != null)
            {
                return attribute.Display.DisplayText;
            }
            return defaultValue;
        }

        [XmlElement("AuthFormat")]
        public string AuthFormat
        {
            get
            {
                return _authFormat;
            }
            set
            {
                // The runtime attribute stores the string itself, and a null value becomes an
                // empty Value.
                this.SetValue<string, AttributeAuthFormat>(value, out _authFormat, out IsAuthFormatAvailable,
                    ENUMACCOUNTATTRIBUTE.ATTR_AUTH_FORMAT);
            }
        }
        
        [XmlElement("Domain")]
        public Domain Domain
        {
            get
            {
                return _domain;
            }
            set
            {
                this.SetValue<Domain, AttributeDomain>(value, out _domain, out IsDomainAvailable,
                    ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN);
            }
        }

        [XmlElement("Prefix")]
        public Prefix Prefix
        {
            get
            {
                return _prefix;
            }
            set
            {
                this.SetValue<Prefix, AttributePrefix>(value, out _prefix, out IsPrefixAvailable,
                    ENUMACCOUNTATTRIBUTE.ATTR_PREFIX);
            }
        }

        [XmlElement("Username")]
        public Username Username
        {
            get
            {
                return _username;
            }
            set
            {
                this.SetValue<Username, AttributeUsername>(value, out _username, out IsUsernameAvailable,
                    ENUMACCOUNTATTRIBUTE.ATTR_USERNAME);
            }
        }

        [XmlElement("Password")]
        public Password Password
        {
            get
            {
                return _password;
            }
            set
            {
                this.SetValue<Password, AttributePassword>(value, out _password, out IsPasswordAvailable, 
                    ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD);
            }
        }

        [XmlElement("Pin")]
        public Pin Pin
        {
            get
            {
                return _pin;
            }
            set
            {
                this.SetValue<Pin, AttributePIN>(value, out _pin, out IsPinAvailable,
                    ENUMACCOUNTATTRIBUTE.ATTR_PIN);
            }
        }

        [XmlElement("Token")]
        public Token Token
        {
            get
            {
                return _token;
            }
            set
            {
                this.SetValue<Token, AttributeToken>(value, out _token, out IsTokenAvailable, 
                    ENUMACCOUNTATTRIBUTE.ATTR_TOKEN);
                // value must be non-null here because value.Type is read. A soft token also
                // registers an AttributePasscode under ATTR_PASSCODE, and a hard token registers
                // one under ATTR_TOKENPIN, although that object's own Type is still ATTR_PASSCODE.
                // Other types, or text that does not parse, add nothing extra.
                EnumTokenType tokenType;
                if (EnumUtil.TryParse<EnumTokenType>(value.Type, true, out tokenType))
                {
                    switch (tokenType)
                    {
                        case EnumTokenType.SoftToken:
                            AttributePasscode attrPassCode = new AttributePasscode();
                            attrPassCode.Initialize(value);
                            // Unlike SetValue, these Add calls do not check for an existing key,
                            // and Add throws ArgumentException when the key is already present.
                            _accountAttributes.Add(ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE, attrPassCode);
                            break;

                        case EnumTokenType.HardToken:
                            AttributePasscode attrPasscode = new AttributePasscode();
                            attrPasscode.Initialize(value);
                            _accountAttributes.Add(ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN, attrPasscode);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The out parameters let one helper write to whichever backing field and flag the caller
        /// names. TAttribute must be constructible and accept T, which ties each config class to
        /// its runtime class.
        /// </summary>
        private void SetValue<T, TAttribute>(T value, out T field, out bool isAvailableField, ENUMACCOUNTATTRIBUTE attributeType) 
            where TAttribute : AccountAttributeBase, IInitializeable<T>, new()
        {
            field = value;
            // Only the first assignment for a type builds an attribute. Later assignments replace
            // the field and flag, but the registered attribute keeps its first configuration.
            if (!_accountAttributes.ContainsKey(attributeType))
            {
                TAttribute attribute = new TAttribute();
                attribute.Initialize(value);
                _accountAttributes.Add(attributeType, attribute);
            }
            // The flag is set even when value is null, in which case the attribute keeps its
            // constructor defaults.
            isAvailableField = true;
        }
    }

    /// <summary>
    /// Shared config for every attribute: an optional Display block and a DefaultValue that
    /// AccountAttributeBase.Initialize copies into Value.
    /// </summary>
    [Serializable]
    public abstract class BaseAttribute
    {
        [XmlElement("Display")]
        public Display Display { get; set; }

        [XmlElement("DefaultValue")]
        public string DefaultValue { get; set; }
    }
    
    /// <summary>
    /// Adds an optional Cache element, read by AccountAttributeBase.Initialize(Cache).
    /// </summary>
    [Serializable]
    public abstract class BaseCacheableAttribute : BaseAttribute
    {
        [XmlElement("Cache")]
        public Cache CacheData { get; set; }
    }

    /// <summary>
    /// Choices from List/Value elements are appended to AttributeDomain.AttributeValues.
    /// </summary>
    [Serializable]
    public class Domain : BaseAttribute
    {
        [XmlArray("List")]
        [XmlArrayItem("Value")]
        public List<string> DomainList { get; set; }
    }

    [Serializable]
    public class Prefix : BaseAttribute
    {
    }

    [Serializable]
    public class Username : BaseAttribute
    {
        /// <summary>
        /// AttributeUsername acts on "static" and "winlogon", compared lower-cased; other values
        /// only use Display and DefaultValue.
        /// </summary>
        [XmlAttribute("Type")]
        public string UsernameType { get; set; }
    }

    [Serializable]
    public class Password : BaseCacheableAttribute
    {
        /// <summary>
        /// AttributePassword applies Display and DefaultValue only when this is "static", ignoring
        /// case.
        /// </summary>
        [XmlAttribute("Type")]
        public string PasswordType { get; set; }
    }

    /// <summary>
    /// Type is matched against forever, servicerestart, sleephibernate and byinterval, ignoring
    /// case. Interval is parsed as a double only for byinterval. AllowEditCache counts as true only
    /// for "yes".
    /// </summary>
    [Serializable]
    public class Cache
    {
        [XmlAttribute("Type")]
        public string Type { get; set; }
        
        [XmlAttribute("Interval")]
        public string Interval { get; set; }

        [XmlElement("AllowEditCache")]
        public string AllowEditCache { get; set; }
    }

    [Serializable]
    public class Pin : BaseCacheableAttribute
    {
    }

    [Serializable]
    public class Token : BaseCacheableAttribute
    {
        /// <summary>
        /// Parsed into EnumTokenType by the Attributes.Token setter and compared with "softtoken"
        /// by AttributeToken.
        /// </summary>
        [XmlAttribute("Type")]
        public string Type { get; set; }
        
        [XmlElement("TokenProvider")]
        public string TokenProvider { get; set; }
        
        [XmlElement("MinLength")]
        public int MinLength { get; set; }

        [XmlElement("MaxLength")]
        public int MaxLength { get; set; }

        [XmlElement("DataType")]
        public string DataType { get; set; }
    }

    /// <summary>
    /// The Save, Show and AllowModify texts count as true only when they equal "yes", ignoring case
    /// (Save is not read in this code).
    /// </summary>
    [Serializable]
    public class Display
    {
        /// <summary>
        /// XmlSerializer uses this parameterless constructor, so deserialized instances also get
        /// the cached lookup. The private readonly field itself is not serialized.
        /// </summary>
        public Display()
        {
            _localizedDisplayText = new CachedVariable<string>(GetLocalizedDisplayText, TimeSpan.FromSeconds(5));
        }

        [XmlElement("EnableSave")]
        public string Save { get; set; }

        [XmlElement("Show")]
        public string Show { get; set; }
        
        [XmlElement("AllowModify")]
        public string AllowModify { get; set; }

        private readonly CachedVariable<string> _localizedDisplayText; 
        /// <summary>
        /// Returns an empty string only if the cache field is null; otherwise the value comes from
        /// GetLocalizedDisplayText through a CachedVariable built with a five-second span.
        /// </summary>
        [XmlIgnore]
        public string DisplayText
        {
            get
            {
                return _localizedDisplayText != null ? _localizedDisplayText.Value : string.Empty;
            }
        }

        [XmlElement("DisplayText")]
        public DisplayText DefaultDisplayText { get; set; }

        /// <summary>
        /// Needs a DisplayText element, because DefaultDisplayText is dereferenced. An empty
        /// ResourceID returns its text Value unchanged.
        /// </summary>
        private string GetLocalizedDisplayText()
        {
            var displayText = this.DefaultDisplayText;
            return AccountUtil.GetLocalizedResource(displayText.ResourceFile, displayText.ResourceID, displayText.Value);
        }
    }

    /// <summary>
    /// The element text is the fallback; ResourceID and ResourceFile select the localized entry.
    /// </summary>
    [Serializable]
    public class DisplayText
    {
        [XmlAttribute("ResourceID")]
        public string ResourceID { get; set; }
        
        [XmlAttribute("ResourceFile")]
        public string ResourceFile { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    public interface IEnableSave
    {
        bool EnableSave { get; set; }
    }

    /// <summary>
    /// Runtime form of one account attribute, built from the config classes above and returned by
    /// Attributes.GetAllAttributes.
    /// </summary>
    public interface IAccountAttribute
    {
        List<string> AttributeValues { get; set; }
        double CacheInterval { get; set; }
        ENUMACCOUNTATTRIBUTE Type { get; set; }
        ENUMCACHETYPE CacheType { get; set; }
        bool AllowEditCache { get; set; }
        bool Display { get; set; }
        bool AllowEdit{ get; set; }
        string DisplayText { get; set; }
        string Value { get; set; }
    }

    /// <summary>
    /// AttributeValues starts as an empty list, so subclasses can append to it without a null
    /// check.
    /// </summary>
    public abstract class AccountAttributeBase : IAccountAttribute
    {
        public AccountAttributeBase()
        {
            AttributeValues = new List<string>();
        }

        public List<string> AttributeValues
        {
            get;
            set;
        }

        public double CacheInterval
        {
            get;
            set;
        }

        public ENUMACCOUNTATTRIBUTE Type
        {
            get;
            set;
        }

        public ENUMCACHETYPE CacheType
        {
            get;
            set;
        }

        public bool AllowEditCache
        {
            get;
            set;
        }

        public bool Display
        {
            get;
            set;
        }

        public bool AllowEdit
        {
            get;
            set;
        }

        public string DisplayText
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }
        
        /// <summary>
        /// Display flags and text change only when a Display block exists; otherwise the
        /// constructor defaults stay.
        /// </summary>
        protected void Initialize(Display display, string defaultValue)
        {
            if (display != null)
            {
                AllowEdit = string.Equals(display.AllowModify, "yes", StringComparison.OrdinalIgnoreCase);
                Display = string.Equals(display.Show, "yes", StringComparison.OrdinalIgnoreCase);
                DisplayText = display.DisplayText ?? string.Empty;
            }
            // Value is always overwritten, so a null default yields an empty string.
            Value = defaultValue ?? string.Empty;
        }

        protected void Initialize(Cache cacheData)
        {
            if (cacheData != null && !String.IsNullOrEmpty(cacheData.Type))
            {
                double cacheInterval;

                // An unrecognized type leaves CacheType as the constructor set it, for example
                // NONE for a password.
                switch (cacheData.Type.ToLower())
                {
                    case "forever":
                        CacheType = ENUMCACHETYPE.FOREVER;
                        break;
                    case "servicerestart":
                        CacheType = ENUMCACHETYPE.SERVICERESTART;
                        break;
                    case "sleephibernate":
                        CacheType = ENUMCACHETYPE.SLEEPHIBERNATE;
                        break;
                    case "byinterval":
                        CacheType = ENUMCACHETYPE.INTERVAL;
                        // Parsing uses the current culture; "30" gives 30. Text that does not
                        // parse keeps the previous CacheInterval.
                        if (double.TryParse(cacheData.Interval, out cacheInterval))
                        {
                            CacheInterval = cacheInterval;
                        }
                        break;
                }
                // Set only when a cache type is present; otherwise AllowEditCache stays false.
                AllowEditCache = string.Equals(cacheData.AllowEditCache, "yes", StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>
    /// Lets SetValue create and configure any runtime attribute from its config object through one
    /// generic call.
    /// </summary>
    interface IInitializeable<T>
    {
        void Initialize(T obj);
    }

    class AttributeActivationEmail : AccountAttributeBase, IInitializeable<string>
    {
        public AttributeActivationEmail()
        {
            Type = ENUMACCOUNTATTRIBUTE.ATTR_ACTIVATIONEMAIL;
            DisplayText = string.Empty;
            Value = string.Empty;
        }

        public void Initialize(string attributeValue)
        {
            Value = attributeValue ?? string.Empty;
        }
    }

    /// <summary>
    /// Value holds the enum member's name as text.
    /// </summary>
    public class AttributeCredType : AccountAttributeBase, IInitializeable<ENUMACACREDTYPE>
    {
        public AttributeCredType()
        {
            Type = ENUMACCOUNTATTRIBUTE.ATTR_CREDTYPE;
            DisplayText = string.Empty;
            Value = string.Empty;
        }

        public void Initialize(ENUMACACREDTYPE attributeValue)
        {
            Value = attributeValue.ToString();
        }
    }

    /// <summary>
    /// Defaults to an editable, displayed attribute with a FOREVER cache type.
    /// </summary>
    public class AttributeDomain : AccountAttributeBase, IInitializeable<Domain>
    {
        public AttributeDomain()
        {
            Type = ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN;
            CacheType = ENUMCACHETYPE.FOREVER;
            Display = true;
            AllowEdit = true;
            DisplayText = string.Empty;
            Value = string.Empty;
        }

        public void Initialize(Domain obj)
        {
            if (obj != null)
            {
                Initialize(obj.Display, obj.DefaultValue);
                // Domain choices are appended, so calling Initialize again adds duplicates.
                if (obj.DomainList != null && obj.DomainList.Count > 0)
                {
                    AttributeValues.AddRange(obj.DomainList);
                }
            }
        }
    }

    public class AttributeAuthFormat : AccountAttributeBase, IInitializeable<string>
    {
        public AttributeAuthFormat()
        {
            Type = ENUMACCOUNTATTRIBUTE.ATTR_AUTH_FORMAT;
            DisplayText = string.Empty;
            Value = string.Empty;
        }

        public void Initialize(string attributeValue)
        {
            Value = attributeValue ?? string.Empty;
        }
    }

    public class AttributePassword : AccountAttributeBase, IEnableSave, IInitializeable<Password>
    {
        public AttributePassword()
        {
            Type = ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD;
            CacheType = ENUMCACHETYPE.NONE;
            Display = true;
            AllowEdit = true;
            DisplayText = string.Empty;
            Value = string.Empty;
        }

        public bool EnableSave { get; set; }

        public bool ShowSavePassword { get; set; }

        public void Initialize(Password obj)
        {
            if (obj != null)
            {
                // For other password types, Display, AllowEdit, DisplayText and Value keep their
                // constructor defaults, but the cache settings below still apply.
                if (string.Equals(obj.PasswordType, "static", StringComparison.OrdinalIgnoreCase))
                {
                    Initialize(obj.Display, obj.DefaultValue);
                }
                Initialize(obj.CacheData);
                // The save option is offered only for a FOREVER cache.
                ShowSavePassword = (this.CacheType == ENUMCACHETYPE.FOREVER);
            }
        }
    }

    public class AttributePIN : AccountAttributeBase, IEnableSave, IInitializeable<Pin>
    {
        public AttributePIN()
        {
            Type = ENUMACCOUNTATTRIBUTE.ATTR_PIN;
            Display = true;
            AllowEdit = true;
            DisplayText = string.Empty;
            Value = string.Empty;
        }

        public bool EnableSave { get; set; }

        public bool ShowSavePin { get; set; }

        public void Initialize(Pin obj)
        {
            if (obj != null)
            {
                Initialize(obj.Display, obj.DefaultValue);
                Initialize(obj.CacheData);
                // Like the password, the save option shows only when the cache type is FOREVER.
                ShowSavePin = (this.CacheType == ENUMCACHETYPE.FOREVER);
            }
        }
    }

    public class AttributePrefix : AccountAttributeBase, IInitializeable<Prefix>
    {
        public AttributePrefix()
        {
            Type = ENUMACCOUNTATTRIBUTE.ATTR_PREFIX;
            Display = true;
            AllowEdit = true;
            DisplayText = string.Empty;
            Value = string.Empty;
        }

        public void Initialize(Prefix obj)
        {
            if (obj != null)
            {
                Initialize(obj.Display, obj.DefaultValue);
            }
        }
    }

    /// <summary>
    /// Besides holding token config, this class wraps TokenAssistant. The operations below run only
    /// for soft tokens and report results as EnumTokenError.
    /// </summary>
    public class AttributeToken : AccountAttributeBase, IEnableSave, IInitializeable<Token>
    {
        IAppLog _log = new AppLog(string.Empty, true);
        public AttributeToken()
        {
            Type = ENUMACCOUNTATTRIBUTE.ATTR_TOKEN;
            Display = true;
            AllowEdit = true;
            DisplayText = string.Empty;
            Value = string.Empty;
            // Holds the enum name "None" until Initialize copies the config Type text.
            TokenType = EnumTokenType.None.ToString();
        }

        public bool EnableSave { get; set; }

        public bool ShowSaveToken { get; set; }

        public string TokenType { get; private set; }
        public string TokenProvider { get; set; }
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        public string DataType { get; set; }

        /// <summary>
        /// Display and default are applied last, so Value ends as DefaultValue (or empty) whatever
        /// the other steps set.
        /// </summary>
        public void Initialize(Token obj)
        {
            if (obj != null)
            {
                Initialize(obj.CacheData);
                ShowSaveToken = (this.CacheType == ENUMCACHETYPE.FOREVER);
                if (obj.Type != null)
                {
                    TokenType = obj.Type;
                    TokenProvider = obj.TokenProvider;
                    // Length limits and data type are copied only for soft tokens; for other types
                    // they stay 0 and null.
                    if (string.Equals(obj.Type, "softtoken", StringComparison.OrdinalIgnoreCase))
                    {
                        MinLength = obj.MinLength;
                        MaxLength = obj.MaxLength;
                        DataType = obj.DataType;
                    }
                }
                Initialize(obj.Display, obj.DefaultValue);
            }
        }

        /// <summary>
        /// Value is passed as the first TokenAssistant argument, with tokenId and TokenProvider.
        /// Non-soft tokens return TokenProviderUnavailable, a null Value returns PinUnspecified,
        /// and exceptions are logged and return UnknownError.
        /// </summary>
        public EnumTokenError GetPasscode(string tokenId, out string passCode)
        {
            passCode = "";


            if (!String.Equals(TokenType, "softtoken", StringComparison.OrdinalIgnoreCase))
            {
                return EnumTokenError.TokenProviderUnavailable;
            }
            ITokenAssistant tokenAssistant = null;

            if (this.Value == null)
            {
                return EnumTokenError.PinUnspecified;
            }



            try
            {

                tokenAssistant = new TokenAssistant(this.Value, tokenId, this.TokenProvider);

                if (tokenAssistant == null)
                {
                    return EnumTokenError.TokenProviderUnavailable;
                }

                return tokenAssistant.GetPasscode(out passCode);
            }
            catch (Exception exp)
            {
                _log.Error(exp);
                return sydeTix.Constants.EnumTokenError.UnknownError;
            }
            return sydeTix.Constants.EnumTokenError.Success;
        }

        /// <summary>
        /// Follows the same checks as GetPasscode, then passes Value and tokenId again together
        /// with the server message. The response comes back through responseMsg, which is empty on
        /// early returns.
        /// </summary>
        public EnumTokenError GetResponseForServerChallenge(string tokenId, string serverMsg, out string responseMsg)
        {
            responseMsg = "";

            if (!String.Equals(TokenType, "softtoken", StringComparison.OrdinalIgnoreCase))
            {
                return EnumTokenError.TokenProviderUnavailable;
            }
            ITokenAssistant tokenAssistant = null;

            if (this.Value == null)
            {
                return EnumTokenError.PinUnspecified;
            }
            try
            {

                tokenAssistant = new TokenAssistant(this.Value, tokenId, this.TokenProvider);

                if (tokenAssistant == null)
                {
                    return EnumTokenError.TokenProviderUnavailable;
                }

                return tokenAssistant.GetResponseForServerChallenge(this.Value, tokenId, serverMsg, out responseMsg);
            }
            catch (Exception exp)
            {
                _log.Error(exp);
                return sydeTix.Constants.EnumTokenError.UnknownError;
            }
         return sydeTix.Constants.EnumTokenError.Success;
        }

        /// <summary>
        /// Needs only TokenProvider, not Value or a token id, so there is no PIN check here.
        /// </summary>
        public EnumTokenError GetActionForUserResponse(string serverMsg, string responseMsg)
        {
            
            if (!String.Equals(TokenType, "softtoken", StringComparison.OrdinalIgnoreCase))
            {
                return EnumTokenError.TokenProviderUnavailable;
            }
            ITokenAssistant tokenAssistant = null;

            try
            {
                tokenAssistant = new TokenAssistant(this.TokenProvider);

                if (tokenAssistant == null)
                {
                    return EnumTokenError.TokenProviderUnavailable;
                }

                return tokenAssistant.GetActionForUserResponse(serverMsg, responseMsg);
            }
            catch (Exception exp)
            {
                 _log.Error(exp);
                 return sydeTix.Constants.EnumTokenError.UnknownError;
            }
            return sydeTix.Constants.EnumTokenError.Success;
        }

        /// <summary>
        /// Returns an empty string when there is no provider, when no installed token matches, or
        /// on any exception (all of these except a missing provider are logged).
        /// </summary>
        public string GetTokenIdFromUserName(string tokenUserId)
        {
             try
             {
                 if (String.IsNullOrEmpty(TokenProvider))
                     return String.Empty;

                 ITokenAssistant tokenAssistant = new TokenAssistant(TokenProvider);
                 List<TokenInfo> installedTokens = null;
                 tokenAssistant.EnumToken(out installedTokens);

                 if ((installedTokens != null) && (installedTokens.Count > 0))
                 {
                     String user = tokenUserId;
                     TokenInfo theToken = installedTokens.Where(o =>
                     {
                         return (o.TokenUserId != null && tokenUserId.IndexOf(o.TokenUserId, StringComparison.OrdinalIgnoreCase) >= 0);
                     }).OrderByDescending(o => o.TokenUserId.Length).FirstOrDefault();
                     if (theToken != null)
                     {
                         return theToken.TokenId;
                     }
                     else
                     {
                         _log.Error("Failed to get tokenid for user : {0}", user);
                         _log.Info("Installed tokens:");
                         foreach (TokenInfo token in installedTokens)
                         {
                             _log.Info("Username : {0} and TokenId : {1}", token.TokenUserId, token.TokenId);
                         }
                     }
                 }
                 else
                 {
                     _log.Error("token list is null/empty");
                 }
             }
             catch (Exception exp)
             {
                 _log.Error(exp);
             }

             return String.Empty;
        }
    }

    /// <summary>
    /// The username comes from config, or from the signed-in Windows user when the type is
    /// winlogon.
    /// </summary>
    public class AttributeUsername : AccountAttributeBase, IInitializeable<Username>
    {
        public AttributeUsername()
        {
            Type = ENUMACCOUNTATTRIBUTE.ATTR_USERNAME;
            Display = true;
            AllowEdit = true;
            DisplayText = string.Empty;
            Value = string.Empty;
        }

        public void Initialize(Username obj)
        {
            // Becomes true only when winlogon finds no user token, which forces the field to be
            // editable.
            var editable = false;
            if (obj != null)
            {
                Initialize(obj.Display, obj.DefaultValue);
                if (obj.UsernameType != null)
                {
                    switch (obj.UsernameType.ToLower())
                    {
                        case "static":
                            Value = obj.DefaultValue ?? string.Empty;
                            break;
                        case "winlogon":
                            {
                                // When no user token is available, break leaves the switch and
                                // Value stays DefaultValue.
                                var SafeHandle = CurrentUserUtils.GetCurrentUserToken();
                                editable = (SafeHandle == null);
                                if (editable) break;

                                using (var windowsIdentity = new System.Security.Principal.WindowsIdentity(SafeHandle.DangerousGetHandle()))
                                {
                                    // Impersonation is undone in finally, so the thread returns to
                                    // its own identity even if reading the name throws.
                                    var impersonationContext = windowsIdentity.Impersonate();
                                    try
                                    {
                                        Value = windowsIdentity.Name.Substring(windowsIdentity.Name.LastIndexOf('\\') + 1);
                                    }
                                    finally
                                    {
                                        impersonationContext.Undo();
                                    }
                                }
                            }
                            break;
                    }
                }
                // Editing stays allowed if Display allowed it; otherwise it depends on whether the
                // Windows name was unavailable.
                this.AllowEdit = this.AllowEdit ? true : editable;
            }
        }
    }

    /// <summary>
    /// Created by the Attributes.Token setter for soft and hard tokens. It has an INTERVAL cache
    /// type with CacheInterval 1 and takes its Display from the Token config.
    /// </summary>
    public class AttributePasscode : AccountAttributeBase, IEnableSave, IInitializeable<Token>
    {
        public AttributePasscode()
        {
            Type = ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE;
            CacheType = ENUMCACHETYPE.INTERVAL;
            CacheInterval = 1;
            Display = true;
            AllowEdit = true;
            DisplayText = string.Empty;
            Value = string.Empty;

        }

        public bool EnableSave { get; set; }

        public bool Generated { get; set; }

        public string NextPasscodeValue { get; set; }

        public void Initialize(Token obj)
        {
            if (obj != null)
            {
                // A null default means Value is always reset to an empty string; the token's
                // DefaultValue is not used.
                Initialize(obj.Display, null);
            }
        }
    }
}
