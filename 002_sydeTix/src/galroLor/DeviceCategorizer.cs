using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using sydeTix.BasicStructs;
using sydeTix.Logger;
using sydeTix.ManagedSetupAPI;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Tells external (plugged in) devices from built-in ones and when a device arrived; the device
    /// selectors favour external devices and later arrivals.
    /// </summary>
    public static class DeviceCategorizer
    {
        private static readonly IAppLog _log = new AppLog("DevCategorizer: ", true);
        private static readonly Dictionary<AdapterId, DateTime> _arrivals = new Dictionary<AdapterId, DateTime>();

        /// Buses a device is plugged into from outside
        private static readonly string[] EXTERNAL_BUSES = { "USB\\", "PCMCIA\\", "SD\\", "BTH\\" };

        /// <summary>
        /// A device is external when a present device with this description hangs, directly or
        /// further up, from a USB, PC card, SD or Bluetooth bus. Throws when the system's device
        /// list cannot be read.
        /// </summary>
        public static bool isExternal(string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return false;
            }

            Guid anyClass = Guid.Empty;
            IntPtr deviceSet = SetupAPIInterop.SetupDiGetClassDevs(ref anyClass, 0, IntPtr.Zero,
                SetupAPIInterop.DIGCF_PRESENT | SetupAPIInterop.DIGCF_ALLCLASSES);
            if (new IntPtr(-1) == deviceSet)
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                SetupAPIInterop.SP_DEVINFO_DATA data = new SetupAPIInterop.SP_DEVINFO_DATA();
                data.cbSize = Marshal.SizeOf(data);
                for (int index = 0; SetupAPIInterop.SetupDiEnumDeviceInfo(deviceSet, index, ref data); index++)
                {
                    uint regType, required;
                    StringBuilder desc = new StringBuilder(SetupAPIInterop.BUFFER_SIZE);
                    if (SetupAPIInterop.SetupDiGetDeviceRegistryProperty(deviceSet, ref data, SetupAPIInterop.SPDRP_DEVICEDESC,
                            out regType, desc, (uint)SetupAPIInterop.BUFFER_SIZE, out required)
                        && string.Equals(desc.ToString(), description, StringComparison.OrdinalIgnoreCase))
                    {
                        bool external = IsOnExternalBus(data.DevInst);
                        _log.Info("Device {0} is {1}", description, external ? "external" : "internal");
                        return external;
                    }
                }
            }
            finally
            {
                SetupAPIInterop.SetupDiDestroyDeviceInfoList(deviceSet);
            }

            _log.Info("Device {0} not found, taken as internal", description);
            return false;
        }

        /// <summary>
        /// When the device was first seen by this process.
        /// </summary>
        public static DateTime ArrivalDateTime(AdapterId id)
        {
            lock (_arrivals)
            {
                DateTime arrival;
                if (!_arrivals.TryGetValue(id, out arrival))
                {
                    arrival = DateTime.Now;
                    _arrivals[id] = arrival;
                }
                return arrival;
            }
        }

        private static bool IsOnExternalBus(uint devInst)
        {
            uint current = devInst;
            while (true)
            {
                string deviceId = GetDeviceId(current);
                if (null == deviceId)
                {
                    return false;
                }
                foreach (string bus in EXTERNAL_BUSES)
                {
                    if (deviceId.StartsWith(bus, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                uint parent;
                if (SetupAPIInterop.CR_SUCCESS != (uint)SetupAPIInterop.CM_Get_Parent(out parent, current, 0))
                {
                    return false;
                }
                current = parent;
            }
        }

        private static string GetDeviceId(uint devInst)
        {
            int length = SetupAPIInterop.BUFFER_SIZE;
            IntPtr buffer = Marshal.AllocHGlobal(length * 2);
            try
            {
                if (SetupAPIInterop.CR_SUCCESS != (uint)SetupAPIInterop.CM_Get_Device_ID(devInst, buffer, length, 0))
                {
                    return null;
                }
                return Marshal.PtrToStringAuto(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
