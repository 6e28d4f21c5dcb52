/*
 * Lists the access points an adapter can see through NDIS. It opens the adapter's device by its
 * native id, queries the BSSID list into unmanaged memory, walks the returned entries and turns
 * each one into a WifiData item. The query returns the buffer's address as an int, which
 * GetBSSIDList reads and the finally block frees before it closes the driver handle.
 */
using sydeTix.Logger;
using sydeTix.BasicStructs;
using System.Collections.Generic;

namespace sydeTix.WiFi
{
    public class NdisManager
    {
        #region Fields
        private IAppLog log;
        private INdisInterop wifiNdis;
        #endregion
        public NdisManager()
        {
            log = new AppLog("`telleNix: ", true);
            wifiNdis = new NdisInterop();
        }
        /// <summary>
        /// Lets a caller supply its own interop and log.
        /// </summary>
        public NdisManager(INdisInterop interop, IAppLog appLog)
        {
            wifiNdis = interop;
            log = appLog;
        }
        #region Public Methods
        public bool GetSSIDMacList(AdapterId adapterGUID, ref List<WifiData> WiFiDataList, bool bEnableSecurityLog = false)
        {
            // The list is replaced before any work, so a caller gets an empty list when the open
            // or the query fails.
            WiFiDataList = new List<WifiData>();
            NDIS_WLAN_BSSID[] bssid = null;
            int driverhandle = 0;
            bool success = false;
            // Same size as the interop's query buffer, which caps the request at that size anyway.
            int bufferSize = 65535;
            int bufferCount = 0;
            try
            {
                //open device
                if (wifiNdis.OpenDeviceDriver(adapterGUID.NativeId, ref driverhandle))
                {
                    int bytesread = 0;
                    // bufferCount receives the address of the unmanaged result buffer, not a
                    // count.
                    bool qsuccess = wifiNdis.QueryDeviceDriver(driverhandle, WLanOid.OID_802_11_BSSID_LIST, ref bufferCount, bufferSize, ref bytesread);
                    if (qsuccess)
                    {
                        bssid = wifiNdis.GetBSSIDList(bufferCount);

                        // GetBSSIDList returns null when NumberOfItems is zero, so success stays
                        // false and the list stays empty.
                        if (bssid != null)
                        {
                            foreach (NDIS_WLAN_BSSID item in bssid)
                            {
                                NDIS_WLAN_BSSID WlanData = item;
                                WifiData wlanItem = new WifiData(WlanData.Ssid, WlanData.SsidLength, WlanData.MacAddress,
                                    WlanData.Rssi, WlanData.Configuration.DSConfig);
                                WiFiDataList.Add(wlanItem);

                                if (bEnableSecurityLog)
                                {
                                    // Only entries with Privacy equal to 1 have their information
                                    // elements logged, as Base64.
                                    if (WlanData.Privacy == 1)
                                    {
                                        string strIEs = System.Convert.ToBase64String(WlanData.IEs);
                                        log.Info("SSID={0},IEs={1},IELength={2}", wlanItem.SSID, strIEs, WlanData.IELength);
                                    }
                                }
                            }
                            success = true;
                        }
                    }
                    else
                        log.Info("QueryDeviceDriver FAILED");
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message);
            }
            finally
            {
                // QueryDeviceDriver hands over the buffer without freeing it. If no query
                // succeeded, bufferCount is still 0, and FreeHGlobal does nothing for a zero
                // pointer.
                System.Runtime.InteropServices.Marshal.FreeHGlobal((System.IntPtr)bufferCount);
                wifiNdis.CloseDeviceDriver(driverhandle);
            }
            return success;
        }
        #endregion
    }
}
