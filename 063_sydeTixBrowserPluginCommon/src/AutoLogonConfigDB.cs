/*
 * Maps an XML configuration document onto objects and looks entries up in it.
 * GetWebAutoLogonConfig picks the first auto-logon entry whose URL text falls in a page address's
 * scheme or host. GetAutoDetectConfig picks the first auto-detect entry whose control type occurs
 * in an input type. Both scan their lists in stored order, so earlier entries win. Static helpers
 * turn a single AutoLogonConfig or AutoDetectConfig into XML text and back with XmlSerializer,
 * yielding null instead of throwing when that fails, and HTMLControl derives its value lazily from
 * an account reference or a literal.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace sydeTix.BrowserPluginCommon
{
    /// <summary>
    /// This class Stores auto logon/detect configs
    /// </summary>
    public class AutoLogonConfigDB
    {
        [XmlElement("FilteredConfigurations")]
        public FilteredConfig BlockedURLS
        {
            get;
            set;
        }
        
        /// <summary>
        /// The list is untyped; the XmlArrayItem type tells XmlSerializer to build an
        /// AutoLogonConfig from each AutoLogonConfig child of AutoLogonConfigurations.
        /// </summary>
        [XmlArray("AutoLogonConfigurations")]
        [XmlArrayItem("AutoLogonConfig", typeof(AutoLogonConfig))]
        public ArrayList AutoLogonConfigList
        {
            get;
            set;
        }
        
        [XmlArray("AutoDetectConfigurations")]
        [XmlArrayItem("InputControl", typeof(AutoDetectConfig))]
        public ArrayList AutoDetectConfigList
        {
            get;
            set;
        }

        /// <summary>
        /// Returns null for a null or empty url, or when nothing matches. AutoLogonConfigList must
        /// be set, since a foreach over a null list throws.
        /// </summary>
        public AutoLogonConfig GetWebAutoLogonConfig(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            foreach (AutoLogonConfig config in AutoLogonConfigList)
            {
                // Entries with an empty URL are skipped: IndexOf of an empty string returns 0, so
                // without this check they would match every address.
                if (!string.IsNullOrEmpty(config.URL) && IsUrlMatch(url, config.URL))
                {
                    return config;
                }
            }
            return null;
        }

        /// <summary>
        /// The configured text must begin in the address's scheme or host, not in its path or query.
        /// </summary>
        private static bool IsUrlMatch(string url, string configUrl)
        {
            char[] hostDelims = new char[] { '/', '?', '#' };
            string u = url.ToLower();
            int scheme = u.IndexOf("://");
            int hostStart = (scheme >= 0 && u.IndexOfAny(hostDelims) == scheme + 1) ? scheme + 3 : 0;
            int hostEnd = u.IndexOfAny(hostDelims, hostStart);
            // Both sides are lowercased before the ordinal search, which makes the test
            // case-insensitive.
            int index = u.IndexOf(configUrl.ToLower(), StringComparison.Ordinal);
            // IndexOf gives the first occurrence, so a hit inside the scheme, such as "https",
            // also passes. When nothing follows the host, hostEnd is -1 and any occurrence counts.
            return index >= 0 && (hostEnd < 0 || index < hostEnd);
        }
        
        /// <summary>
        /// Case-insensitive substring test in list order: inputType "Password" matches an entry
        /// whose ControlType is "pass". A null or empty inputType, and entries with an empty
        /// ControlType, never match. AutoDetectConfigList must be set.
        /// </summary>
        public AutoDetectConfig GetAutoDetectConfig(string inputType)
        {
            if (string.IsNullOrEmpty(inputType))
            {
                return null;
            }
            foreach (AutoDetectConfig config in AutoDetectConfigList)
            {
                if (!string.IsNullOrEmpty(config.ControlType) && inputType.ToLower().Contains(config.ControlType.ToLower()))
                {
                    return config;
                }
            }
            return null;
        }

        ///<Summary>
        /// Serialize the specified configuration onto an XML string
        ///</Summary>
        public static string SerializeAutoDetectConfig(AutoDetectConfig autoDetectConfig)
        {
            string serializedXMLString = null;
            try
            {
                XmlSerializer xSer = new XmlSerializer(typeof(AutoDetectConfig));
                StringWriter sw = new StringWriter();
                xSer.Serialize(sw, autoDetectConfig);
                // Closing a StringWriter keeps its buffer, so ToString afterwards still returns
                // the written XML.
                sw.Close();
                serializedXMLString = sw.ToString();
            }
            catch (System.Exception ex)
            {
            }
            return serializedXMLString;
        }

        ///<Summary>
        /// Deserialize the specified configuration from an XML string
        ///</Summary>
        public static AutoDetectConfig DeserializeAutoDetectConfig(string autoDetectConfigFilePath)
        {
            AutoDetectConfig autoDetectConfig = null;
            try
            {
                // The argument is the XML text itself, read through a StringReader. A null string
                // or XML that does not fit AutoDetectConfig throws, and the method returns null.
                StringReader sr = new StringReader(autoDetectConfigFilePath);
                XmlSerializer xSer = new XmlSerializer(typeof(AutoDetectConfig));
                autoDetectConfig = (AutoDetectConfig)xSer.Deserialize(sr);
                sr.Close();
            }
            catch (System.Exception ex)
            {
            }
            return autoDetectConfig;
        }


        ///<Summary>
        /// Serialize the specified configuration onto an XML string
        ///</Summary>
        public static string Serialize(AutoLogonConfig logonConfiglog)
        {
            // Stays null if XmlSerializer throws, because the catch discards the exception.
            string serializedXMLString = null;
            try
            {
                XmlSerializer xSer = new XmlSerializer(typeof(AutoLogonConfig));
                StringWriter sw = new StringWriter();
                xSer.Serialize(sw, logonConfiglog);
                sw.Close();
                serializedXMLString = sw.ToString();
            }
            catch (System.Exception ex)
            {
            }
            return serializedXMLString;
        }

        ///<Summary>
        /// Deserialize the specified configuration from an XML string
        ///</Summary>
        public static AutoLogonConfig Deserialize(string lcFile)
        {
            AutoLogonConfig logonConfiglog = null;
            try
            {
                // Null or unreadable input ends in the catch, so callers must check for a null
                // result.
                StringReader sr = new StringReader(lcFile);
                XmlSerializer xSer = new XmlSerializer(typeof(AutoLogonConfig));
                logonConfiglog = (AutoLogonConfig)xSer.Deserialize(sr);
                sr.Close();
            }
            catch (System.Exception ex)
            {
            }
            return logonConfiglog;
        }
    }

    /// <summary>
    /// One site's auto-logon entry. URL is the text that GetWebAutoLogonConfig searches for in a
    /// page address, and HTMLControlList holds HTMLControl items read from the HTMLControls
    /// element.
    /// </summary>
    public class AutoLogonConfig
    {
        [XmlArray("HTMLControls")]
        [XmlArrayItem("HTMLControl", typeof(HTMLControl))]
        public ArrayList HTMLControlList
        {
            get;
            set;
        }

        [XmlAttribute("url")]
        public string URL
        {
            get;
            set;
        }

        [XmlAttribute("displayName")]
        public string DisplayName
        {
            get;
            set;
        }
    }

    public class HTMLControl
    {
        /// <summary>
        /// Cache for ControlValue; an empty value means nothing has been set or derived yet.
        /// </summary>
        private string controlValue = string.Empty;

        [XmlAttribute("type")]
        public string ControlType
        {
            get;
            set;
        }
        [XmlAttribute("id")]
        public string ControlID
        {
            get;
            set;
        }
        [XmlAttribute("formname")]
        public string FormName
        {
            get;
            set;
        }
        [XmlAttribute("action")]
        public string Action
        {
            get;
            set;
        }

        [XmlElement("Display")]
        public Display Display
        {
            get;
            set;
        }

        [XmlElement("Account")]
        public AccountConfig Account
        {
            get;
            set;
        }

        [XmlElement("Literal")]
        public string Literal
        {
            get;
            set;
        }

        /// <summary>
        /// Being public and read-write, this is also written by XmlSerializer as a ControlValue
        /// element, so serializing a control runs the derivation below.
        /// </summary>
        public string ControlValue
        {
            get
            {
                // Derives a value only while nothing is cached, and Account takes priority over
                // Literal. Example: AccountName "mail" and Field "password" give
                // "$$ACCT:mail.password$$". An Account missing its name or field leaves the value
                // empty even when Literal is set. Setting an empty value makes the next read
                // derive again.
                if (string.IsNullOrEmpty(controlValue))
                {
                    if(Account != null)
                    {
                        if (!string.IsNullOrEmpty(Account.AccountName) && !string.IsNullOrEmpty(Account.Field))
                        {
                            controlValue = string.Format("$$ACCT:{0}.{1}$$", Account.AccountName, Account.Field);
                        }
                    }
                    else if(!string.IsNullOrEmpty(Literal))
                    {
                        controlValue = Literal;
                    }
                }
                return controlValue;
            }
            set
            {
                controlValue = value;
            }
        }
    }

    /// <summary>
    /// Supplies the name and field that ControlValue places in its $$ACCT:name.field$$ placeholder.
    /// </summary>
    public class AccountConfig
    {
        [XmlAttribute("name")]
        public string AccountName
        {
            get;
            set;
        }

        [XmlElement("AccountField")]
        public string Field
        {
            get;
            set;
        }
    }

    /// <summary>
    /// ControlType is the text GetAutoDetectConfig looks for inside an input type. ValueList is
    /// filled with plain strings from the Value children of DetectStrings.
    /// </summary>
    public class AutoDetectConfig
    {
        [XmlAttribute("type")]
        public string ControlType
        {
            get;
            set;
        }

        [XmlArray("DetectStrings")]
        [XmlArrayItem("Value", typeof(string))]
        public ArrayList ValueList
        {
            get;
            set;
        }

        [XmlElement("Display")]
        public Display Display
        {
            get;
            set;
        }
    }

    public class Display
    {
        /// <summary>
        /// Read-only, so XmlSerializer does not write it. Returns the logo's HTML source, or an
        /// empty string when Logo, Source or HTML is missing.
        /// </summary>
        public string DisplayText
        {
            get
            {
                if (Logo != null && Logo.Source != null && !string.IsNullOrEmpty(Logo.Source.HTML))
                {
                    return Logo.Source.HTML;
                }

                return string.Empty;
            }
        }

        [XmlElement("Position")]
        public string DisplayPosition
        {
            get;
            set;
        }

        [XmlElement("Logo")]
        public LogoConfig Logo
        {
            get;
            set;
        }
    }

    public class LogoConfig
    {
        [XmlAttribute("url")]
        public string URL
        {
            get;
            set;
        }

        [XmlAttribute("height")]
        public string Height
        {
            get;
            set;
        }

        [XmlAttribute("width")]
        public string Width
        {
            get;
            set;
        }

        [XmlElement("Source")]
        public SourceConfig Source
        {
            get;
            set;
        }
    }

    public class SourceConfig
    {
        [XmlAttribute("type")]
        public string Type
        {
            get;
            set;
        }

        [XmlElement("HTML")]
        public string HTML
        {
            get;
            set;
        }
    }
}
