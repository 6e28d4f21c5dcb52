/*
 * Builds WLAN connect-event payloads from an SSID, profile name and adapter id, and turns a native
 * 802.11 SSID structure into a string. Both payload overloads end in the AdapterId version, so the
 * empty-string defaults and the fallback from profile name to SSID are the same for each caller.
 */
using System;
using NativeWifi;
using sydeTix.BasicStructs;
using sydeTix.Logger;

namespace sydeTix.WiFi
{
    static class TranslationUtility
    {
        private static readonly IAppLog _log = new AppLog("`telleNix: ", true);

        /// <summary>
        /// Wraps the raw Guid in an AdapterId and delegates, so this overload never sets DeviceGuid
        /// to null.
        /// </summary>
        internal static WLANConnectEventData ComposeWlanNotificationData(string ssid, string profileName, Guid guid)
        {
            AdapterId deviceGUID = new AdapterId(guid);
            return ComposeWlanNotificationData(ssid, profileName, deviceGUID);
        }

        /// <summary>
        /// Fields start as empty strings and a null id, so null or empty arguments leave those
        /// defaults in place. Example: ssid null, profileName "Home" gives SSID "Home" and
        /// ProfileName "Home".
        /// </summary>
        internal static WLANConnectEventData ComposeWlanNotificationData(string ssid, string profileName, AdapterId deviceGUID)
	    {
            WLANConnectEventData wlanData = new WLANConnectEventData();
            wlanData.SSID = string.Empty;
            wlanData.ProfileName = string.Empty;
            wlanData.DeviceGuid = null;
       
            if (false == string.IsNullOrEmpty(ssid))
            {
                wlanData.SSID = ssid;
            }
            if (false == string.IsNullOrEmpty(profileName))
            {
                wlanData.ProfileName = profileName;
                // The profile name becomes the SSID only when no usable ssid was given; a real
                // ssid is never overwritten.
                if(string.IsNullOrEmpty(wlanData.SSID))                 
                    wlanData.SSID = profileName;
            }
            if (deviceGUID != null)
            {
                wlanData.DeviceGuid = deviceGUID;
            }
            return wlanData;
	    }

        /// <summary>
        /// Any exception while copying or decoding is swallowed, and the method returns an empty
        /// string.
        /// </summary>
        internal static string GetSSIDString(Wlan.Dot11Ssid dot11Ssid)
        {
            string networkName = "";
            try
            {
                // The buffer is sized to SSIDLength, so skipped zeros leave trailing zero bytes
                // that are not decoded, and bytes of the fixed-size SSID array beyond that length
                // are ignored.
                byte[] b = new byte[(int)dot11Ssid.SSIDLength];
                int j = 0;
                foreach (byte b1 in dot11Ssid.SSID)
                {
                    // Zero bytes are dropped wherever they occur, and j counts only the bytes
                    // kept.
                    if (b1 != 0x00 && j < (int)dot11Ssid.SSIDLength)
                    {
                        b[j++] = b1;
                    }
                }

                // GetEncoding(0) is the system default code page, and only the j kept bytes are
                // decoded.
                networkName = System.Text.Encoding.GetEncoding(0).GetString(b, 0, j);
             }
             catch (System.Exception)
             {
             }
             return networkName;
         }
    }
}
