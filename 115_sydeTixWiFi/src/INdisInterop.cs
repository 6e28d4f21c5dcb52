/*
 * Declares NDIS driver access: open a handle by interface GUID, query an OID, close the handle,
 * and read BSSID entries.
 */
namespace sydeTix.WiFi
{
    public interface INdisInterop
    {
        bool OpenDeviceDriver(string wlanInterfaceGuid, ref int hDevHandle);
        bool CloseDeviceDriver(int hFileHandle);
        bool QueryDeviceDriver(int deviceHandle, WLanOid WlanCode, ref int queryBuffer, int bufferSize, ref int bytesRead);
        NDIS_WLAN_BSSID[] GetBSSIDList(int ListPtr);
    }
}
