/*
 * Lists the devices that LANDeviceHelper reports for this enumerator's media type, which the
 * constructor sets to Ethernet.
 */
using System;
using System.Collections.Generic;

using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.AdapterCommon;
using Microsoft.Win32;

using sydeTix.galroLor;
using sydeTix.GenericMediaHandler;

namespace sydeTix.EthernetMediaHandler
{
    class EthernetDeviceEnumerator : AbstractDeviceEnumerator
    {
        public EthernetDeviceEnumerator()
            : base(EnumMediaType.Ethernet)
        {
        }

        /// <summary>
        /// Keeps only the devices whose Media equals the enumerator's media type. An empty list
        /// means no Ethernet devices, while null means the listing threw; the exception is logged
        /// and callers must handle null.
        /// </summary>
        public override List<GenericDeviceInfo> GetDevices()
        {
            try
            {
                List<GenericDeviceInfo> list = new List<GenericDeviceInfo>();
                LANDeviceHelper lanDeviceHelper = new LANDeviceHelper();
                List<GenericDeviceInfo> tempList = lanDeviceHelper.GetDevices();

                foreach (GenericDeviceInfo device in tempList)
                {
                    if (this._mediaType == device.Media)
                    {
                        list.Add(device);
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return null;
        }
    }
}
