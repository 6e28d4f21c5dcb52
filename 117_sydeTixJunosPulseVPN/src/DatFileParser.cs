using System;
using System.Collections.Generic;

namespace sydeTix.JunosPulseVPN
{
    public class DatFileParser
    {
        /// <summary>
        /// Parses the ConnectionStore DAT file content passed and extracts the Gateway list..
        /// The output is passed as a List..
        /// </summary>
        /// <param name="profileInfo">Containes the ConnectionStore DAT file contents</param>
        /// <param name="profileList">Out parameter- returns the Gateway list</param>
        public static void ParseProfileInfo(string profileInfo, out List<JunosPulseConstants.GatewayListStruct> profileList)
        {
            profileList = new List<JunosPulseConstants.GatewayListStruct>();

            // Each {...} block is one gateway and only blocks containing friendly-name: are kept.
            // For 'x{friendly-name: "A" uri: "h"}' the result is A mapped to h.
            while (!profileInfo.Equals(""))
            {
                int index = profileInfo.IndexOf('{');
                int index2 = profileInfo.IndexOf('}');
                // With only one brace left, Substring gets a negative length or index and throws.
                if (index == -1 && index2 == -1)
                    break;
                string profChunk = profileInfo.Substring(index + 1, index2 - index - 1);

                int friendlyNameIndex = profChunk.IndexOf("friendly-name:");
                if (friendlyNameIndex != -1)
                {
                    JunosPulseConstants.GatewayListStruct profileData = new JunosPulseConstants.GatewayListStruct();
                    int friendlyNameSIndex = profChunk.IndexOf('"', friendlyNameIndex);
                    int friendlyNameEIndex = profChunk.IndexOf('"', friendlyNameSIndex + 1);
                    string friendlyName = profChunk.Substring(friendlyNameSIndex + 1, friendlyNameEIndex - friendlyNameSIndex - 1);
                    profileData.FriendlyName = friendlyName;

                    int urlIndex = profChunk.IndexOf("uri:");
                    if (urlIndex != -1)
                    {
                        int urlSIndex = profChunk.IndexOf('"', urlIndex);
                        int urlEIndex = profChunk.IndexOf('"', urlSIndex + 1);
                        string url = profChunk.Substring(urlSIndex + 1, urlEIndex - urlSIndex - 1);
                        profileData.URL = url;
                    }

                    profileList.Add(profileData);
                }
                // Continues after the closing brace; a block without uri: keeps a null URL.
                profileInfo = profileInfo.Substring(index2 + 1);
            }
        }

        /// <summary>
        /// Translates the profile name (or friendly name as defined in the connection DAT file) to the proper gateway URL.
        /// </summary>
        /// <param name="profileName">Profile name or friendly name as defined in the ConnectionStore DAT file</param>
        /// <returns>Returns the Gateway URL</returns>
        public static string TranslateProfileNameToURL(string profileName)
        {
            string gatewayURL = string.Empty;
            if (JunosPulseVPNWrapper.gatewaysList != null && JunosPulseVPNWrapper.gatewaysList.Count > 0)
            {
                foreach (JunosPulseConstants.GatewayListStruct gwLs in JunosPulseVPNWrapper.gatewaysList)
                {
                    if (profileName == gwLs.FriendlyName)
                    {
                        gatewayURL = gwLs.URL;
                        break;
                    }
                }
            }

            if (!string.IsNullOrEmpty(gatewayURL))
            {
                return gatewayURL;
            }


            // In case url is not found, return the profile name as is
            return profileName;
        }
    }
}
