/*
 * Event-argument types for WLAN notifications. WLANEventArg pairs an event kind (eEventType) with
 * a payload. Every payload class derives from WLANBaseEventData, which carries the adapter id, so
 * a handler can read eEventType and cast EventPayload to the matching subclass: connect, radio
 * state, 802.1X failure or user-input request.
 */
using System;
using sydeTix.BasicStructs;
using sydeTix.Constants;

namespace sydeTix.WiFi
{
    public class WLANEventArg : EventArgs
    {
        ENUM_WLAN_EVENT _eEventType;
        WLANBaseEventData _eventPayload;

        public ENUM_WLAN_EVENT eEventType
        {
            get { return _eEventType; }
            set { _eEventType = value; }
        }

        public WLANBaseEventData EventPayload
        {
            get { return _eventPayload; }
            set { _eventPayload = value; }
        }
    }

    public class WLANBaseEventData
    {
        /// <summary>
        /// The id of the adapter that raised the event. It stays null when
        /// ComposeWlanNotificationData is given a null AdapterId.
        /// </summary>
        public AdapterId DeviceGuid { get; set; }
    }
    
    public class WLANConnectEventData : WLANBaseEventData
    {   
        /// <summary>
        /// Holds the raw value from the setter. The getter cleans it on every read, not once when
        /// it is stored.
        /// </summary>
        string _ssid = string.Empty;
        /// <summary>
        /// ComposeWlanNotificationData never sets this, so payloads built there carry 0.
        /// </summary>
        public int NotifyCode{get; set;}
        public string ProfileName { get; set;}
        /// <summary>
        /// A null or empty backing value reads as an empty string. Otherwise the value is encoded
        /// with the default code page, its zero bytes are removed, and the rest is decoded.
        /// Example: "A\0B" reads back as "AB".
        /// </summary>
        public string SSID
        {
            get
            {
                string ssidVal = string.Empty;
                if (false == string.IsNullOrEmpty(_ssid))
                {
                    int cnt = 0;
                    // 20140903 备注：.net 的 bug：Encoding.GetEncoding(0).GetBytes(_ssid);  之后，会包含起始的0
                    byte[] bSSID = System.Text.Encoding.GetEncoding(0).GetBytes(_ssid);
                    byte[] bTmp = new byte[bSSID.Length];
                    foreach (byte b in bSSID)
                    {
                        if (b != 0x00)
                        {
                            bTmp[cnt++] = b;
                        }
                    }// end foreach

                    // bTmp keeps the original length, so removed zeros become trailing zero bytes
                    // that are not decoded. For example, bytes 41 00 42 give 41 42 00.
                    ssidVal = System.Text.Encoding.GetEncoding(0).GetString(bTmp, 0, cnt);
                }// end if
                return ssidVal;
            }
            set
            {
                // Stored as given; no cleaning happens here.
                _ssid = value;
            }
        }
    }

    public class WLANRadioStateChangeData : WLANBaseEventData
    {
        /// <summary>
        /// Payload for radio on/off changes; only the state and the inherited adapter id are
        /// carried.
        /// </summary>
        public EnumRadioState RadioState { get; set; }
    }

    public class WLAN8021xEventData : WLANBaseEventData
    {
        /// <summary>
        /// Null means no failure reason was recorded for this 802.1X event.
        /// </summary>
        ConnectionFailure? _connectionFailureReason = null;
        public ConnectionFailure? ConnectionFailureReason
        {
            get { return _connectionFailureReason; }
            set { _connectionFailureReason = value; }
        }
    }

    public class WLANUserInputReqEventData : WLANBaseEventData
    {
        public EnumWlanInputRequestType WlanRequestType {get;set;}
        /// <summary>
        /// Typed as object, so readers must know from WlanRequestType what to cast it to.
        /// </summary>
        public object MoreData { get; set; }
    }
}
