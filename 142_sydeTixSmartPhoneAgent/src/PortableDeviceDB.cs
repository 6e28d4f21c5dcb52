/*
 * Identifies a connected smartphone's platform from strings seen on the host: a device property
 * string, a USB-tethered network interface's description and name, or a WiFi hotspot's SSID and
 * access point MAC address. The classes form an XML-serializable tree in which PortableDeviceDB
 * holds PlatformConfig entries, each with device-property literals and a Tethering node, and
 * Tethering holds USB literals plus a HotSpotTethering node with SSID and OUI literals. Each
 * Detect method walks the platforms in list order, stops at the first match and maps that entry's
 * type attribute to SMARTPHONEPLATFORM. All matching ends in SearchString's case-insensitive
 * substring tests, and PortableDeviceList must be filled, as by deserializing XML with these
 * mappings, before any Detect call.
 */
using System;
using System.Xml;
using System.Collections;
using System.Xml.Serialization;
using sydeTix.Logger;

namespace sydeTix.SmartPhoneAgent
{
    public class PortableDeviceDB
    {
        /// <summary>
        /// Shared by the three Detect methods, which log every search, its outcome and any caught
        /// exception message.
        /// </summary>
        private readonly IAppLog log = new AppLog("SmartphoneAgent: ", true);

        /// <summary>
        /// Maps to a Platforms element of Platform children, and XmlArrayItem makes each entry a
        /// PlatformConfig. The XML order is the search order, so when two platforms' literals both
        /// match, the earlier entry wins.
        /// </summary>
        [XmlArray("Platforms")]
        [XmlArrayItem("Platform", typeof(PlatformConfig))]
        public ArrayList PortableDeviceList { get; set; }

        /// <summary>
        /// A null or empty searchString skips the search and returns false. A null
        /// PortableDeviceList throws inside the try, which the catch turns into a false result with
        /// UNKNOWN.
        /// </summary>
        public bool DetectPlatformFromDevicePropertyString(string searchString, out SMARTPHONEPLATFORM platformType)
        {
            // The out parameter is set first so that it is assigned on every path, and it stays
            // UNKNOWN unless a platform matches.
            platformType = SMARTPHONEPLATFORM.UNKNOWN;
            bool detected = false;

            try
            {
                if (!string.IsNullOrEmpty(searchString))
                {
                    log.Info("Searching for Device Property {0} in Portable Device DB", searchString);
                    foreach (PlatformConfig platform in this.PortableDeviceList)
                    {
                        if (platform.IsThereADevicePropertyMatch(searchString))
                        {
                            // detected becomes true even when GetPlatform returns UNKNOWN because
                            // the entry's type attribute is not one it recognises.
                            platformType = platform.GetPlatform();
                            detected = true;
                            break;
                        }
                    }


                }
            }
            catch (Exception e)
            {
                log.Info("Exception {0} ", e.Message);
                detected = false;

            }

            if (detected)
                log.Info("Detected Plugged-in Device. Platform:{0}", platformType);
            else
                log.Info("Did not Detect Plugged-in Device");

            return detected;
        }

        /// <summary>
        /// The inputs get no emptiness check here. Null or empty strings reach
        /// SearchString.ContainedInString, which returns false for them, so a match on either the
        /// description or the name is enough.
        /// </summary>
        public bool DetectPlatformFromNetworkInterfaceString(string deviceDescription, string deviceName, out SMARTPHONEPLATFORM platformType)
        {
            platformType = SMARTPHONEPLATFORM.UNKNOWN;
            bool detected = false;

            try
             {
                 log.Info("USB Tethering. Searching for Device Descripton {0} and Device Name {1} in Portable Device DB", deviceDescription, deviceName);
                foreach (PlatformConfig platform in this.PortableDeviceList)
                {

                    if (platform.IsThereANetworkInterfaceMatch(deviceDescription,deviceName))
                    {

                        platformType = platform.GetPlatform();
                        detected = true;
                        break;
                    }
                }

            }
            catch (Exception e)
            {
                log.Info("USB Tethering. Exception {0}", e.Message);
                detected = false;

            }

            if (detected)
                log.Info("Detected USB Tethered Device. Platform:{0}", platformType);
            else
                log.Info("Did not Detect USB Tethered Device");

            return detected;
        }


        /// <summary>
        /// A platform matches if its SSID literals occur in ssid or its OUI literals occur in
        /// apMACAddress, and HotSpotTethering tests the SSID first.
        /// </summary>
        public bool DetectPlatformFromWiFiHotspot(string ssid,string apMACAddress, out SMARTPHONEPLATFORM platformType)
        {
            platformType = SMARTPHONEPLATFORM.UNKNOWN;
            bool detected = false;

            try
            {
                log.Info("WiFi Hotspot Tethering. Searching for SSID {0} and AccessPointMAC Address {1} in Portable Device DB", ssid, apMACAddress);
                foreach (PlatformConfig platform in this.PortableDeviceList)
                {

                    if (platform.IsWifiHotspotMatch(ssid,apMACAddress))
                    {

                        platformType = platform.GetPlatform();
                        detected = true;
                        break;
                    }
                }

            }
            catch (Exception e)
            {
                log.Info("WiFi Hotspot Tethering. Exception {0}", e.Message);
                detected = false;

            }

            if (detected)
                log.Info("Detected WiFi Hotspot Tethered Device. Platform:{0}", platformType);
            else
                log.Info("Did not Detect WiFi Hotspot Tethered Device");

            return detected;
        }

    }

   

    public class PlatformConfig
    {
        [XmlAttribute("type")]
        public string PlatFormType { get; set; }

        [XmlElement("Tethering")]
        public Tethering TetheringList { get; set; }

        [XmlArray("DeviceProperties")]
        [XmlArrayItem("SearchString", typeof(SearchString))]
        public ArrayList DevicePropertiesLiteralsList { get; set; }

        /// <summary>
        /// Compares the type attribute without regard to case, so "Android" gives ANDROID, while
        /// "Windows", null or empty give UNKNOWN.
        /// </summary>
        public SMARTPHONEPLATFORM GetPlatform()
        {
            if(!string.IsNullOrEmpty(this.PlatFormType))
            {
                switch(this.PlatFormType.ToLower())
                {
                    case "ios":
                        return SMARTPHONEPLATFORM.IOS;

                    case "android":
                        return SMARTPHONEPLATFORM.ANDROID;

                    case "blackberry":
                        return SMARTPHONEPLATFORM.BLACKBERRY;

                      default:
                        return SMARTPHONEPLATFORM.UNKNOWN;
                }

            }
            return SMARTPHONEPLATFORM.UNKNOWN;
        }

        /// <summary>
        /// If the DeviceProperties element is absent, the list stays null and the platform never
        /// matches. Otherwise any single literal found inside searchString is enough.
        /// </summary>
        public  bool IsThereADevicePropertyMatch(string searchString)
        {
            if (this.DevicePropertiesLiteralsList == null)
                return false;

            foreach (SearchString ss in this.DevicePropertiesLiteralsList)
            {
              if( ss.ContainedInString(searchString))
              {
                  return true;
              }
            }

            return false;
        }

        public  bool IsThereANetworkInterfaceMatch(string deviceDescription, string deviceName)
        {
            // A Platform entry without a Tethering element cannot match by network interface.
            if(this.TetheringList== null)
                return false;

            return this.TetheringList.IsThereANetworkInterfaceMatch(deviceDescription, deviceName);
        }

        public bool IsWifiHotspotMatch(string ssid, string apMACAddress)
        {

            // A Platform entry without a Tethering element cannot match by WiFi hotspot.
            if (this.TetheringList == null)
                return false;

            return this.TetheringList.IsWifiHotspotMatch(ssid, apMACAddress);
        }
    }

    public class Tethering
    {
        [XmlElement("HotSpotTethering")]
        public HotSpotTethering HotSpotTetheringList { get; set; }

        [XmlArray("USBTethering")]
        [XmlArrayItem("SearchString", typeof(SearchString))]
        public ArrayList USBTetheringLiteralsList { get; set; }


        /// <summary>
        /// Each literal is tested against the description and then the name before the next literal
        /// is tried. A missing USBTethering list returns false.
        /// </summary>
        public bool IsThereANetworkInterfaceMatch(string deviceDescription, string deviceName)
        {
            if (USBTetheringLiteralsList != null)
            {
                foreach (SearchString ss in this.USBTetheringLiteralsList)
                {
                    if (ss.ContainedInString(deviceDescription))
                    {
                        return true;
                    }

                    if (ss.ContainedInString(deviceName))
                    {
                        return true;
                    }

                }
            }

            return false;
        }

        public bool IsWifiHotspotMatch(string ssid, string apMACAddress)
        {
            // A Tethering element without HotSpotTethering never matches by hotspot.
            if (this.HotSpotTetheringList== null)
                return false;

            return this.HotSpotTetheringList.IsWifiHotspotMatch(ssid, apMACAddress);

           
        }

    }

    public class HotSpotTethering
    {
        [XmlArray("ConnectedNetworks")]
        [XmlArrayItem("SearchString", typeof(SearchString))]
        public ArrayList ConnectedNetworksLiteralsList { get; set; }

        [XmlArray("OUIS")]
        [XmlArrayItem("SearchString", typeof(SearchString))]
        public ArrayList OUISLiteralsList { get; set; }


        /// <summary>
        /// The SSID pass runs before the OUI pass. An empty ssid or an absent list skips only its
        /// own pass, so a MAC match can still succeed.
        /// </summary>
        public bool IsWifiHotspotMatch(string ssid, string apMACAddress)
        {

            if (this.ConnectedNetworksLiteralsList != null)
            {
                if (!string.IsNullOrEmpty(ssid))
                {
                    foreach (SearchString ss in this.ConnectedNetworksLiteralsList)
                    {
                        if (ss.ContainedInString(ssid))
                        {
                            return true;
                        }
                    }
                }
            }

            if (this.OUISLiteralsList != null)
            {
                if(!string.IsNullOrEmpty(apMACAddress))
                {

                    foreach (SearchString ss in this.OUISLiteralsList)
                    {
                        if (ss.IsOUIContainedInString(apMACAddress))
                        {
                            return true;
                        }
                    }
                }
                
            }

            return false;
           
        }
    }


    public class SearchString
    {
        [XmlAttribute("value")]
        public string Value { get; set; }


        /// <summary>
        /// Lowercases both sides and tests for a substring, so Value "iphone" matches "Apple iPhone
        /// (USB)". An empty Value is rejected rather than matching every string.
        /// </summary>
        public bool ContainedInString(string searchString)
        {
            if (!string.IsNullOrEmpty(this.Value) && !string.IsNullOrEmpty(searchString))
            {

                if (searchString.ToLower().Contains(Value.ToLower()))
                    return true;

            }

            return false;
        }

        /*Format A1:B2:C3:D4:E5:F6 to A1B2C3D4E5F6 or
         *Format A1-B2-C3-D4-E5-F6 to A1B2C3D4E5F6
         */
        public bool IsOUIContainedInString(string searchString)
        {
            // Strips separators from both the input MAC and the literal before the substring test.
            // For example, Value "A1:B2:C3" becomes "A1B2C3" and input "a1-b2-c3-d4-e5-f6" becomes
            // "a1b2c3d4e5f6", which contains it after lowercasing, so this returns true.
            if (!string.IsNullOrEmpty(this.Value) && !string.IsNullOrEmpty(searchString))

            {
                string inputMacAdd = FormatMACAddress(searchString);

                string reformattedValue = FormatMACAddress(Value);

                if(inputMacAdd.ToLower().Contains(reformattedValue.ToLower()))

                    return true;
            }

            return false;

        }

        /// <summary>
        /// Removes every colon if the string has any colon. Only otherwise does it remove hyphens,
        /// so a string with both keeps its hyphens. Null or empty input gives an empty string.
        /// </summary>
        private string FormatMACAddress(string macAddressStr)
        {
            string fmtAddress = string.Empty;
            if (!string.IsNullOrEmpty(macAddressStr))
            {
                if (macAddressStr.Contains(":"))
                {
                    string[] elements = macAddressStr.Split(new char[] { ':' });

                    foreach (string element in elements)
                    {
                        fmtAddress += element;
                    }
                }
                else if (macAddressStr.Contains("-"))
                {
                    string[] elements = macAddressStr.Split(new char[] { '-' });

                    foreach (string element in elements)
                    {
                        fmtAddress += element;
                    }
                }
                else
                {
                    // A string with no colon or hyphen, such as "A1B2C3", is already in compact
                    // form and is returned unchanged.
                    fmtAddress = macAddressStr;
                }
            }

            return fmtAddress;
        }

    }
}
