using System;
using System.Text.RegularExpressions;
using System.Text;
using System.Collections.Generic;

namespace sydeTix.WebAuthConfigDefs
{
    public class Utils
    {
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

        public static bool ParseAllINIFile(string iniContent, 
                                Dictionary<string, Gateway> gtwCollection)
        {
            Gateway currentGateway = null;
            // Only these two entities are decoded, and before matching, so escaped macros such as
            // &lt;UserName&gt; reach the controls as <UserName>.
            iniContent = iniContent.Replace("&lt;", "<");
            iniContent = iniContent.Replace("&gt;", ">");
            string iniData = iniContent;
            
            // "\r\n" is tried before "\n", so both line-end styles split without a leftover "\r".
            string[] configLines = iniData.Split(new String[] { Environment.NewLine, "\n" }, StringSplitOptions.None);
            // Thats the way to split an INI file into the individual lines to process.

            // Create a typical INI Parsing regex
            Regex iniPattern = new Regex(INI_SETTING_PATTERN,  RegexOptions.Compiled |
                                     RegexOptions.IgnorePatternWhitespace);

            try
            {
                // True only while inside [General], whose keys this method ignores. Keys before
                // any section are ignored too.
                bool bConfigSectionEncountered = false;
                foreach (String sLine in configLines)
                {
                    Match sectionMatch = Regex.Match(sLine, @"^\s*\[(?<Name>[^\[\]]+)\]\s*([#;].*)?$");
                    Match keyMatch = iniPattern.Match(sLine);

                    if (keyMatch.Success && !bConfigSectionEncountered && currentGateway != null)
                    {
                        // Either by default - global variable section OR 
                        // by design - server specific data section).
                        String ctrlKey = keyMatch.Groups["Key"].Value;
                        String ctrlData = keyMatch.Groups["Value"].Value;

                        HtmlCtrlConfig newControl = new HtmlCtrlConfig();
                        RetrieveParameters(newControl, ctrlKey, ctrlData);

                        if (currentGateway != null)
                        {
                            // Add the control config to the map
                            currentGateway.SetCtrlConfig(ctrlKey, newControl);
                        }

                    }
                    else if (sectionMatch.Success)
                    {
                        // This level is our parametrized version
                        // Subsequent config lines must be added to this map.
                        if (!sectionMatch.Groups["Name"].Value.Equals("General"))
                        {
                            // This is because "General" is guaranteed to be the first section.
                            bConfigSectionEncountered = false;
                            string gtwKey = sectionMatch.Groups["Name"].Value;

                            Gateway newGtw = new Gateway();
                            newGtw.GatewayName = sectionMatch.Groups["Name"].Value;

                            // A repeated section name throws here; the catch then returns false
                            // with earlier gateways already in gtwCollection.
                            gtwCollection.Add(gtwKey, newGtw);
                            currentGateway = newGtw;
                        }
                        else
                        {
                            bConfigSectionEncountered = true;
                        }
                    }
                } // End of for each loop

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads only up to the first section other than General. Keys containing "gateway" in any
        /// case give gateway names. The SSLVPNDeviceName value loses its first and last character,
        /// so a quoted "Adapter 1" gives Adapter 1, and a one-character value throws. Any exception
        /// ends the scan silently, keeping what was collected.
        /// </summary>
        public static void GetGatewayAndAdapterNamesFromINI(string iniContent, out List<string> gatewayNamesList, out string adapterName)
        {
            gatewayNamesList = new List<string>();
            adapterName = string.Empty;

            iniContent = iniContent.Replace("&lt;", "<");
            iniContent = iniContent.Replace("&gt;", ">");
            string iniData = iniContent;

            string[] configLines = iniData.Split(
                new string[] { Environment.NewLine, "\n" },
                StringSplitOptions.None);
            // Thats the way to split an INI file into the individual lines to process.

            // Create a typical INI Parsing regex
            Regex iniPattern = new Regex(INI_SETTING_PATTERN, RegexOptions.Compiled |
                                     RegexOptions.IgnorePatternWhitespace);

            try
            {
                foreach (String sLine in configLines)
                {
                    Match sectionMatch = Regex.Match(sLine, @"^\s*\[(?<Name>[^\[\]]+)\]\s*([#;].*)?$");
                    Match keyMatch = iniPattern.Match(sLine);

                    if (sectionMatch.Success)
                    {
                        if (!sectionMatch.Groups["Name"].Value.Equals("General"))
                            break;
                    }
                    else if (keyMatch.Success)
                    {
                        string ctrlKey = keyMatch.Groups["Key"].Value;

                        // Case-insensitive here, unlike the case-sensitive Contains checks in
                        // RetrieveParameters.
                        if (ctrlKey.Equals(IniTags.SSLVPNDeviceName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            string value = keyMatch.Groups["Value"].Value.Trim();

                            // Remove the first and last "
                            adapterName = value.Substring(1, value.Length - 2);
                        }
                        else if(ctrlKey.ToLower().Contains("gateway"))
                        {
                            string gtwName = keyMatch.Groups["Value"].Value.Trim();
                            gatewayNamesList.Add(gtwName);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// WebVPNUrl and SSLVPNDeviceName are tested first because their values are not comma
        /// lists. Other values are "type,name[,default]"; a non-integer type or fewer than two
        /// fields throws and fails the whole parse.
        /// </summary>
        private static void RetrieveParameters(HtmlCtrlConfig ctrlCfg, String ctrlKey, String controlData)
        {
            if (ctrlKey.Contains(IniTags.WebVPNUrl))
            {
                ctrlCfg.ctrlType = HtmlCtrlSydetixType.url;
                ctrlCfg.ctrlName = IniTags.WebVPNUrl;
                ctrlCfg.defaultValue = controlData;
                return;
            }

            if (ctrlKey.Contains(IniTags.SSLVPNDeviceName))
            {
                ctrlCfg.ctrlName = IniTags.SSLVPNDeviceName;

                string value = controlData.Trim();

                // Remove the first and last "
                ctrlCfg.defaultValue = value.Substring(1, value.Length - 2);
                return;
            }

            string configData = controlData;
            string[] vars = configData.Split(',');
            int numParams = vars.Length;

            if (ctrlKey.Contains(IniTags.WebPageLogoutControl))
            {
                // In this case we are parsing the control that signifies the logout on page 1
                // or that is used as a check to convey page 1 has loaded.
                // So we ignore the check, if its what is expected.
                if (vars[0].Trim().Equals(HtmlCtrlSydetixType.url.ToString()) && vars[1].StartsWith("http"))
                {
                    // Given for key:- WebPageLogoutControl 
                    // 11,"https://vpn.example/postlogout.asp",\
                    // 3,https://vpn.example/postlogout.asp
                    ctrlCfg.ctrlType = HtmlCtrlSydetixType.url;
                    ctrlCfg.ctrlName = IniTags.WebPageLogoutControl;
                    ctrlCfg.defaultValue = vars[1];
                    return;
                }
            }

            // Eg:- WebPageLogoutControl 2,imgNavSignout,	
            ctrlCfg.ctrlType = Convert.ToInt32(vars[0]);
            ctrlCfg.ctrlName = vars[1];
            // A default is stored only with exactly three fields: "11,username,<UserName>" gives
            // type 11 (editbox), name "username", default "<UserName>". A fourth field drops the
            // default.
            if (numParams == 3)
            {
                ctrlCfg.defaultValue = vars[2];
            }
        }

        /// <summary>
        /// Converts the dictionary to a string.  
        /// </summary>
        public static string ConvertDictionaryToString(Dictionary<string, string> Params)
        {
            StringBuilder parameters = new StringBuilder();
            string value;
            foreach (KeyValuePair<string, string> dict in Params)
            {
                value = Convert.ToBase64String(Encoding.UTF8.GetBytes(dict.Value));
                parameters.Append(dict.Key).Append("*").Append(value).Append(',');
            }
            return parameters.ToString().TrimEnd(new char[] { ',' });
        }
    }
}
