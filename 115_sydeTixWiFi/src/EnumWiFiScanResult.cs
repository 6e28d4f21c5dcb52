/*
 * Scan outcome codes; the default value 0 means the result is unknown.
 */
namespace sydeTix.WiFi
{
    public enum EnumWiFiScanResult
    {
        ScanResultUnknown = 0,
        ScanFailed,
        ScanSuccess,
        ScanCannotBeDone,
    };
}
