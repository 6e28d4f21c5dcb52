/*
 * Holds one scanned WiFi network: its SSID, MAC address, a 0 to 100 signal score and frequency.
 * The constructor turns raw bytes into display strings, and ConvertByteArrayToMacString formats
 * the MAC.
 */
using System;
using System.Text;

namespace sydeTix.WiFi
{
    public class WifiData 
    {        
        public WifiData()
        {
            SSID = string.Empty;
            Mac = string.Empty;
        }

        /// <summary>
        /// A null SSID array gives an empty SSID. A zero length, a lone NUL byte or a first byte of
        /// 0xA4 gives "Unknown Network". Otherwise the first ssidLength bytes are decoded as ASCII,
        /// where bytes above 0x7F become '?'.
        /// </summary>
        public WifiData(byte[] ssid, uint ssidLength, byte[] mac, int signalStrength, uint frequency)
        {
            if (ssid != null)
            {
                if (ssidLength == 0 || (ssidLength == 1 && ssid[0] == '\0') || ssid[0] == 0xA4)
                {
                    SSID = "Unknown Network";
                }
                else
                {
                    SSID = Encoding.ASCII.GetString(ssid, 0, (int)ssidLength);
                }
            }
            else
            {
                SSID = string.Empty;
            }

            Mac = WifiData.ConvertByteArrayToMacString(mac);
            // Maps a dBm-style value onto 0 to 100 with an upper cap only. For example, -70 gives
            // 60, -40 gives 120 capped to 100, and -110 gives -20.
            SignalStrength = Math.Min((signalStrength + 100) * 2, 100);
            Frequency = frequency;
        }

        public string SSID { get; set; }
        public string Mac { get; set; }
        public int SignalStrength { get; set; }
        public uint Frequency { get; set; }

        /// <summary>
        /// Gets the SSID
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return SSID;
        }

        /// <summary>
        /// Converts MACAddress from Byte[] to string representation
        /// </summary>
        /// <param name="mac">MacAddress</param>
        /// <returns>String representation of Mac Address</returns>
        public static string ConvertByteArrayToMacString(Byte[] mac)
        {
            StringBuilder macString = new StringBuilder();

            if (null != mac)
            {
                for (int i = 0; i < mac.Length; ++i)
                {
                    // A separator is added only once the builder already holds text, so there is
                    // none before the first byte.
                    if (macString.Length > 0)
                    {
                        macString.Append(':');
                    }

                    macString.AppendFormat("{0:x2}", mac[i]);
                }
            }

            return macString.ToString();
        }
    }
}
