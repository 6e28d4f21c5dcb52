/*
 * Holds one gateway's control configurations, keyed by INI tag, as filled by Utils.ParseAllINIFile
 * for each non-General section. SetCtrlConfig keeps the first config for each non-empty tag.
 * GetCtrlConfig looks for an exact key, then for a key containing the tag, and otherwise falls
 * back to a new blank config.
 */
using System;
using System.Collections.Generic;

namespace sydeTix.WebAuthConfigDefs
{
    public class Gateway
    {
        public string GatewayName
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made through it skip SetCtrlConfig's checks.
        /// </summary>
        public Dictionary<string, HtmlCtrlConfig> Controls
        {
            get{
                return controls;
            }
        }

        /// <summary>
        /// Gets the Control HtmlCtrlConfig for the IniTag.
        /// </summary>
        public HtmlCtrlConfig GetCtrlConfig(string iniTag)
        {
            HtmlCtrlConfig foundConfig = null;

            if (iniTag != null && controls.TryGetValue(iniTag, out foundConfig))
            {
                return foundConfig;
            }

            foreach (KeyValuePair <string, HtmlCtrlConfig> pair in controls)
            {
                // Without an exact key, a substring match: "WebPageLoginControl" also finds
                // "WebPageLoginControl2", and with several matches the first in enumeration order wins.
                if(pair.Key.Contains(iniTag))
                {
                    foundConfig = pair.Value;
                    break;
                }
            }

            if(foundConfig != null)
            {
                return foundConfig;
            }
            else
            {
                // Lookups never return null: a missing tag gives an empty name and value with
                // ctrlType 0, which is unknown.
                return new HtmlCtrlConfig();
            }
        }

        public void SetCtrlConfig(string iniTag, HtmlCtrlConfig config)
        {
            if (String.IsNullOrEmpty(iniTag))
                return;

            // The first value for a tag wins, and later duplicates are dropped without overwriting
            // it.
            if (controls.ContainsKey(iniTag))
                return;

            controls.Add(iniTag, config);
        }

        private Dictionary <string, HtmlCtrlConfig> controls = new Dictionary<string,HtmlCtrlConfig>();
    }
}
