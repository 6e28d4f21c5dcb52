/*
 * Reads gateway INI text into per-gateway HTML control settings and writes gateway parameters back
 * into a single string. ParseAllINIFile walks the lines, starts a GatewayItem at each non-General
 * section and hands each key=value line below it to RetrieveParameters. RetrieveParameters splits
 * the value into an HtmlCtrlConfig, which GatewayItem.SetCtrlConfig stores under the key.
 * GetGatewayAndAdapterNamesFromINI reads only the lines before the first non-General section. It
 * collects gateway values and the quoted adapter name from there. ConvertDictionaryToString joins
 * a key/value dictionary into comma-separated key*Base64 pairs.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;
using System.Text.RegularExpressions;
using System.Text;
using System.Linq;
using sydeTix.EngineDefinitions;

namespace sydeTix.VPNConfigUtil
{
    class IniParserUtil
    {
        //this patter will catch all type of parameters key=value strings.
        //it will ignore comments
        //quote(") will be included in captured string , so caller has to take care.
        private const string INI_SETTING_PATTERN = @"
                    ^\s*                        #accounts for leading spaces
                    (?<Key>                     #start of key group
                        [A-Za-z0-9_-]+          #key is made up of letters, digits and _ or -
                    )
                    \s*                         #accounts for spaces before delimiter
                    [=:]                        #delimiter may be a : or =
                    \s*                         #spaces after delimiter
                    (?<Value>                   #value group
                        [^\s#;]+?              #at least one non-whitespace or comment character, lazy
                        ((?<=\\)[=:]|[^=:])*?   #doesnt match unescaped = or :, is lazy to exclude whitespace and comments
                    )
                    \s*                         #account for spaces before comment or after value
                    ((?<!\\)[#;].*)?            #a comment starting with # or ;
                    $                           #end of string";
        
        /// <summary>
        /// Method to parse the gateway sections of the INI content into the gateway collection
        /// </summary>
        /// <param name="iniContent"></param>
        /// <param name="gtwCollection"></param>
        /// <returns></returns>
        public static bool ParseAllINIFile(string iniContent, Dictionary<string, GatewayItem> gtwCollection)
        {
            // Stays null until the first gateway section, so settings above any section are not
            // stored.
            GatewayItem item = null;

            // Entities are decoded before any matching, so "&lt;" and "&gt;" in values reach the
            // controls as "<" and ">".
            iniContent = iniContent.Replace("&lt;", "<") ;
            iniContent = iniContent.Replace("&gt;", ">"); 

            // Splitting on Environment.NewLine first and then on "\n" lets both CRLF and bare LF
            // text split into lines.
            string[] lines = iniContent.Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.None);
            Regex regex = new Regex(INI_SETTING_PATTERN, RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled);

            // A section line is "[Name]" with an optional trailing # or ; comment. The name may
            // not contain brackets.
            Regex sectionPattern = new Regex(@"^\s*\[(?<Name>[^\[\]]+)\]\s*([#;].*)?$");
            Regex settingPattern = regex;
            Regex commentPattern = new Regex(@"^\s*([#;].*)?$");

            // Set while inside [General], so its settings are skipped until the next gateway
            // section clears it.
            bool foundGgeneralSection = false;

            try
            {

                foreach (string line in lines)
                {
                    // Both patterns are tried on each line. A "[Name]" line cannot match the
                    // setting pattern, because "[" is not a key character.
                    Match sectionMatch = sectionPattern.Match(line);
                    Match settingPairMatch = settingPattern.Match(line);

                    //conditions for extacting login control params
                    //1.when settings pair is matched
                    //2.not inside the General section
                    if (settingPairMatch.Success && !foundGgeneralSection && item != null)
                    {

                        // Example: "WebPageLoginControl1 = 11,username,john ; note" gives Key
                        // "WebPageLoginControl1" and Value "11,username,john". The spaces and the
                        // comment are excluded.
                        string key = settingPairMatch.Groups["Key"].Value;
                        string value = settingPairMatch.Groups["Value"].Value;
                        HtmlCtrlConfig config = new HtmlCtrlConfig();

                        RetrieveParameters(config, key, value);

                        if (item != null)
                            item.SetCtrlConfig(key, config);

                    }
                    //capture gateway section
                    else if (sectionMatch.Success)
                    {
                        string sectionName = sectionMatch.Groups["Name"].Value;

                        if (sectionName != "General")
                        {
                            foundGgeneralSection = false;
                            string gatewayName = sectionMatch.Groups["Name"].Value;
                            GatewayItem _gtwItem = new GatewayItem();
                            _gtwItem.GatewayName = sectionMatch.Groups["Name"].Value;
                            // Dictionary.Add throws on a repeated section name. The catch below
                            // then returns false, and the gateways added before that point stay in
                            // gtwCollection.
                            gtwCollection.Add(gatewayName, _gtwItem);

                            item = _gtwItem;
                        }

                        else
                        {
                            foundGgeneralSection = true;
                        }

                    }
           
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from a malformed line or a duplicate gateway ends parsing, and the
                // method reports it only as false.
                string szBuff = ex.Message;
                return false;
            }

        }


        public static void GetGatewayAndAdapterNamesFromINI(string iniContent, out List<string> gatewayNamesList, out string adapterName)
        {
            // The out values are set before the try, so callers get an empty list and an empty
            // adapter name even if parsing fails at once.
            gatewayNamesList = new List<string>();
            adapterName = string.Empty;

            iniContent = iniContent.Replace("&lt;", "<");
            iniContent = iniContent.Replace("&gt;", ">");

            string[] lines = iniContent.Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.None);

            Regex regex = new Regex(INI_SETTING_PATTERN, RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled);
            
            try
            {
                foreach (string line in lines)
                {
                    // Lines before any section header and lines inside [General] are read. The
                    // loop stops at the first section with any other name.
                    Match sectionMatch = Regex.Match(line, @"^\s*\[(?<Name>[^\[\]]+)\]\s*([#;].*)?$");
                    Match settingPairMatch = regex.Match(line);

                    //Only go through the [General] section
                    if (sectionMatch.Success)
                    {
                        string sectionName = sectionMatch.Groups["Name"].Value;
                        if (sectionName.Equals("General"))
                            continue;

                        //Once we go out of the [General] section, stop parsing - no need to parse the remaining
                        else
                            break;
                    }

                    //Get KEY and VALUE
                    if (settingPairMatch.Success)
                    {
                        string key = settingPairMatch.Groups["Key"].Value;
                        if (key.Equals("SSLVPNDeviceName", StringComparison.CurrentCultureIgnoreCase))
                        {
                            string value = settingPairMatch.Groups["Value"].Value.Trim();
                            // Drops the first and last characters of the trimmed value, which are
                            // the enclosing quotes: "\"My Adapter\"" gives "My Adapter". A value
                            // shorter than two characters throws, and the empty catch below ends
                            // the scan with the results so far.
                            adapterName = value.Substring(1, value.Length - 2);
                            continue;
                        }
                        else if ( key.ToLower().Contains("gateway"))
                        {
                            string value = settingPairMatch.Groups["Value"].Value.Trim();
                            gatewayNamesList.Add(value);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills ctrlCfg from one setting. Keys containing WebVPNUrl or SSLVPNDeviceName are
        /// handled specially. Every other key expects "type,name[,default]". Example:
        /// "11,username,john" gives ctrlType 11, ctrlName "username" and defaultValue "john". A
        /// value with fewer than two tokens or a non-numeric type throws, and ParseAllINIFile
        /// catches this.
        /// </summary>
        private static void RetrieveParameters(HtmlCtrlConfig ctrlCfg, string ctrlKey, string controlData)
        {
           

            //webvpn url
            if (ctrlKey.Contains(IniTags.WebVPNUrl))
            {
                // The URL is kept whole as the default value, so any commas in it are not treated
                // as separators.
                ctrlCfg.ctrlType = HtmlCtrlSydetixType.url;
                ctrlCfg.ctrlName = IniTags.WebVPNUrl;
                ctrlCfg.defaultValue = controlData;
                return;
            }

            if (ctrlKey.Contains(IniTags.SSLVPNDeviceName))
            {
                ctrlCfg.ctrlName = IniTags.SSLVPNDeviceName;
                string s = controlData.Trim();
                ctrlCfg.defaultValue = s.Substring(1, s.Length - 2);
                return;
            }

            // The value is split on every comma, so a default value containing a comma becomes a
            // fourth token and is dropped by the count check below.
            string[] tokens = controlData.Split(new char[] { ',' });


            int totalTokens = tokens.Length;

            //since logout control is not always of TYPE and NAME,VALUE
            //adding this logic to extract url control later in case of logout
            if (ctrlKey.Contains(IniTags.WebPageLogoutControl))
            {

                //if Logout control is of type 3 with logouturl
                if (tokens[0].Trim().Equals(HtmlCtrlSydetixType.url.ToString()) &&
                    tokens[1].StartsWith("http"))
                {
                    ctrlCfg.ctrlType = Convert.ToInt32(HtmlCtrlSydetixType.url);
                    ctrlCfg.ctrlName = IniTags.WebPageLogoutControl;
                    ctrlCfg.defaultValue = tokens[1];

                    return;
                }
            }

            ctrlCfg.ctrlType = Convert.ToInt32(tokens[0]);
            ctrlCfg.ctrlName = tokens[1];
            // Exactly three tokens are needed for a default value to be set. With two or four
            // tokens the default stays "".
            if (totalTokens == 3)   //Get default value if totalTokens exist
                ctrlCfg.defaultValue = tokens[2];


        }

        /// <summary>
        /// Method to convert dictionary items into gateway grabber string
        /// </summary>
        /// <param name="Params"></param>
        /// <returns></returns>
        public static string ConvertDictionaryToString(Dictionary<string, string> Params)
        { 
            // Example: {"gw1": "abc"} gives "gw1*YWJj", the UTF-8 bytes of the value in Base64. An
            // empty dictionary gives "". A null value makes UTF8.GetBytes throw.
            StringBuilder gatewayList = new StringBuilder();
            
            foreach (KeyValuePair<string, string> element in Params)
            {
                string result = "";

                result = Convert.ToBase64String((System.Text.UTF8Encoding.UTF8.GetBytes(element.Value)));
                gatewayList.Append(element.Key)
                           .Append("*")
                           .Append(result)
                           .Append(',');
            }
            
            string paramString = gatewayList.ToString();


            // Removes the separator appended after the last pair. Base64 text contains no commas,
            // so only separators can be trimmed.
            paramString = paramString.TrimEnd(new char[] { ','});
            
            return paramString;
        }

    }

    /// <summary>
    /// Numeric control types, matched against the first comma token of a control setting. Note that
    /// 8 to 10 are not defined.
    /// </summary>
    internal abstract class HtmlCtrlSydetixType
    {
        public const int unknown = 0;
        public const int submitButton = 1;
        public const int href = 2;
        public const int url = 3;
        public const int scriptButton = 4;
        public const int submitButtonNoName = 5;
        public const int checkbox = 6;
        public const int radio = 7;
        public const int editbox = 11;
        public const int combobox = 12;
    }

    /// <summary>
    /// Setting-key names. RetrieveParameters matches them with Contains, so a numbered key such as
    /// "WebPageLogoutControl2" still matches.
    /// </summary>
    internal abstract class IniTags
    {
        public const string WebVPNUrl = "WebVPNUrl";
        public const string WebPageLoginControl = "WebPageLoginControl";
        public const string WebPageLogoutControl = "WebPageLogoutControl";
        public const string WebPageErrorControl = "WebPageErrorControl";
        public const string SSLVPNDeviceName = "SSLVPNDeviceName";
    }

    /// <summary>
    /// Defaults are type 0 (unknown) and empty strings, which is also what GetCtrlConfig returns
    /// when no control matches.
    /// </summary>
    internal class HtmlCtrlConfig
    {
        public int ctrlType;
        public bool executed;
        public string ctrlName = "";
        public string defaultValue = "";
    }

    internal class GatewayItem
    {
        public string GatewayName { get; set; }

        public Dictionary<string, HtmlCtrlConfig> Controls
        {
            get
            {
                return controls;
            }
        }

        /// <summary>
        /// The exact key wins; else the first stored key containing iniTag, in dictionary order. Never returns null:
        /// with no match, a fresh empty config is returned and not stored.
        /// </summary>
        public HtmlCtrlConfig GetCtrlConfig(string iniTag)
        {
            HtmlCtrlConfig config = null;
            // A null tag skips the exact lookup. It then reaches the substring search, which gets
            // no match only when the dictionary is empty.
            if (iniTag != null && controls.TryGetValue(iniTag, out config))
                return config;

            foreach (KeyValuePair<string, HtmlCtrlConfig> element in controls)
            {
                if (element.Key.Contains(iniTag))
                {
                    config = element.Value;
                    break;
                }
            }

            if (config != null)
                return config;

            return new HtmlCtrlConfig();
        }

        public void SetCtrlConfig(string iniTag, HtmlCtrlConfig config)
        {
            // The first config stored for a key is kept. Later ones with the same key, or with an
            // empty or null key, are ignored without error.
            if (string.IsNullOrEmpty(iniTag))
                return;

            if (controls.ContainsKey(iniTag))
                return;

            controls.Add(iniTag, config);
        }

        private Dictionary<string, HtmlCtrlConfig> controls = new Dictionary<string, HtmlCtrlConfig>();
    }
}
