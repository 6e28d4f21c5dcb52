/*
 * Lists WiFi devices by asking the LAN device helper for every known device and keeping only those
 * whose Media equals the enumerator's _mediaType, which is passed to the base as WiFi. The
 * selector class passes a WiFi adapter collection to its base.
 */
using System.Collections.Generic;
using sydeTix.AdapterCommon;
using sydeTix.Constants;
using sydeTix.GenericMediaHandler;
using sydeTix.Logger;

namespace sydeTix.WiFiMediaHandler
{
    internal class WiFiDeviceEnumerator : AbstractDeviceEnumerator
    {
        public WiFiDeviceEnumerator()
            : base(EnumMediaType.WiFi)
        {
        }

        /// <summary>
        /// Gets the WiFi Devices
        /// </summary>
        public override List<GenericDeviceInfo> GetDevices()
        {
            try
            {
                List<GenericDeviceInfo> wifiDevices = new List<GenericDeviceInfo>();
                galroLor.LANDeviceHelper LANDeviceHelper = new galroLor.LANDeviceHelper();
                List<GenericDeviceInfo> deviceList = LANDeviceHelper.GetDevices();
      
                foreach (GenericDeviceInfo deviceInfo in deviceList)
                {
                    // Devices of any other media type reported by the helper are skipped, so the
                    // result may be empty.
                    if (_mediaType == deviceInfo.Media)
                        wifiDevices.Add(deviceInfo);
                }
                return wifiDevices;
            }
            catch (System.Exception ex)
            {
                _log.Error(ex);
            }

            // Any exception from the helper or the loop is logged and turns into null rather than
            // an empty list, so callers must handle null.
            return null;
        }
    }

    internal class WiFiDeviceSelector : AbstractDeviceSelector
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="wifiAdaptersList"></param>
        public WiFiDeviceSelector(AdapterCollection wifiAdaptersList)
            : base(EnumMediaType.WiFi, wifiAdaptersList)
        {

        }
    }
}
