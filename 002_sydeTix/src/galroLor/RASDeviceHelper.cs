/*
 * Lists RAS devices through RasEnumDevices and turns the modem and PPPoE entries into device
 * records, reporting modems as mobile data and PPPoE as DSL. GetRasDevices does the native
 * two-call enumeration, GetModemList filters the result by device type, and GetDevices builds the
 * records keyed by device name. CreateDevice always returns false, so devices are obtained only
 * through GetDevices.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Class that deals with creation of ras devices
    /// </summary>
    public class RASDeviceHelper : GenericDeviceHelper
    {
        IAppLog _log = new AppLog();

        /// <summary>
        /// Returns the RAS ( modem & PPPoE ) device info
        /// </summary>
        /// <returns></returns>
        override public List<GenericDeviceInfo> GetDevices()
        {
            // GetModemList always returns a list, possibly empty, so Devices ends up non-null
            // here.
            List<RasDevice> rasDevices = this.GetModemList();
            List<GenericDeviceInfo> Devices = null;
            
            if (rasDevices != null)
            {
                Devices = new List<GenericDeviceInfo>();

                foreach (RasDevice device in rasDevices)
                {
                    //create device info and add to list
                    RASDeviceInfo rasDeviceInfo = new RASDeviceInfo();
                    if (string.Equals(device.DeviceType, /*RASDT_Modem*/"modem", StringComparison.OrdinalIgnoreCase))
                    {
                        rasDeviceInfo.Media = EnumMediaType.MobileData;                     
                    }
                    else if (string.Equals(device.DeviceType, /*RASDT_PPPoE*/"PPPoE", StringComparison.OrdinalIgnoreCase))
                    {
                        rasDeviceInfo.Media = EnumMediaType.DSL;
                    }
                    
                    // The device name is reused as Id, friendly name and description, so two
                    // devices sharing a name get equal Ids.
                    rasDeviceInfo.Id = new AdapterId(device.DeviceName);
                    rasDeviceInfo.DeviceType = device.DeviceType;
                    rasDeviceInfo.FriendlyName = device.DeviceName;
                    rasDeviceInfo.Description = device.DeviceName;
                    rasDeviceInfo.RASDevice = device;
                    Devices.Add(rasDeviceInfo as GenericDeviceInfo);
                }
            }
            return Devices;
        }

        /// <summary>
        /// This method is not supported - as Raslookup APIs does not return this information
        /// </summary>
        /// <param name="strGUID"></param>
        /// <param name="genDeviceInfo"></param>
        /// <returns></returns>
        public override bool CreateDevice(AdapterId strGUID, ref GenericDeviceInfo genDeviceInfo)
        {
            return false;
        }

        /// <summary>
        /// Returns a list of Ras devices using the RASAPI32 - RASAPI Reference on Lookup, Enumeration, Status
        /// http://msdn.microsoft.com/en-us/library/ms721484%28v=VS.85%29.aspx
        /// </summary>
        /// <returns></returns>
        public RasDevice[] GetRasDevices()
        {
            // Uses two calls: the first, with no buffer, only reports the needed byte size and
            // device count, and the second fills a buffer of that size. The first structure's size
            // field must be set before the second call, which WriteInt32 does at the start of the
            // buffer. On any nonzero result, the one-element array created here is returned
            // instead.
            RasDevice[] devices = new RasDevice[1];
            int retVal = 0;
            int bufferSize = 0;
            int DeviceCount = 0;
            IntPtr data = IntPtr.Zero;
            retVal = RasInterop.RasEnumDevices(IntPtr.Zero, ref bufferSize, ref DeviceCount);
            data = Marshal.AllocHGlobal(bufferSize);
            // buffer keeps the start address for FreeHGlobal, because data is advanced while the
            // structures are read.
            IntPtr buffer = data;
            devices[0] = new RasDevice();
            devices[0].Size = Marshal.SizeOf(typeof(RasDevice));
            Marshal.WriteInt32(data, Marshal.SizeOf(devices[0]));
            retVal = RasInterop.RasEnumDevices(data, ref bufferSize, ref DeviceCount);
            if (retVal == 0)   // if success - search, else return NULL
            {
                devices = new RasDevice[DeviceCount];
                // Structures sit back to back: with a structure size of S, three devices are read
                // at offsets 0, S and 2S.
                for (int index = 0; index < DeviceCount; index++)
                {
                    devices[index] = new RasDevice();
                    Marshal.PtrToStructure(data, devices[index]);
                    data = (IntPtr)(data.ToInt64() + Marshal.SizeOf(devices[index]));
                }
            }
            Marshal.FreeHGlobal(buffer);
            _log.Info("Ras devices count {0}", devices.Length);
            return devices;

        }

        /// <summary>
        /// Keeps only devices whose type is modem or PPPoE, ignoring letter case; all other RAS
        /// device types are dropped.
        /// </summary>
        public List<RasDevice> GetModemList()
        {
            List<RasDevice> rasDevices = new List<RasDevice>();
            RasDevice[] devices = this.GetRasDevices();
            foreach (RasDevice device in devices)
            {
                if (string.Equals(device.DeviceType, /*RASDT_Modem*/"modem", StringComparison.OrdinalIgnoreCase) || string.Equals(device.DeviceType, /*RASDT_PPPoE*/"PPPoE", StringComparison.OrdinalIgnoreCase))
                {
                    rasDevices.Add(device);
                }
            }
            _log.Info("Modem list count {0}", rasDevices.Count);
            return rasDevices;
        }
    }
}
