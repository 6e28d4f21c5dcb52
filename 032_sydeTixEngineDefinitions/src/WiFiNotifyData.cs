/*
 * A serializable Wi-Fi notification record: code, SSID, profile name and adapter id.
 * ConnectionFailure is nullable so it can be absent, and CustomData is untyped.
 */
using System;
using sydeTix.BasicStructs;

namespace sydeTix.EngineDefinitions
{
    [Serializable]
    public class WiFiNotifyData
    {
        public int NotifyCode { get; set; }
        public string SSID { get; set; }
        public string ProfileName { get; set; }
        public AdapterId DeviceID { get; set; }
        public ConnectionFailure? ConnectionFailure { get; set; }
        public Object CustomData { get; set; }
    }
}
