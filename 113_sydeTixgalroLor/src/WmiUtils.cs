/*
 * Parses WMI datetime strings and supplies the machine's manufacturer, model and BIOS serial
 * number. The three hardware values are cached in static fields and filled by ReadValues, which
 * reads them from registry values first and falls back to WMI queries when any are empty. Values
 * found through WMI are written back to the registry, so later reads come from there. Both getters
 * trigger ReadValues only while their cached values are empty, and every exception during reading
 * is swallowed.
 */
using System;
using System.Management;
using System.Diagnostics;
using sydeTix.Constants;

namespace sydeTix.galroLor
{
    public static class WmiUtils
    {
        /// <summary>
        /// Only the first 14 characters are read, as fixed fields: year at 0–3, then month, day,
        /// hour, minute and second in two-character pairs. Fractional seconds and the UTC offset
        /// are ignored. Null or empty input returns default(DateTime). Shorter or non-numeric
        /// strings throw from Substring or int.Parse.
        /// </summary>
        public static DateTime ConvertWMIDateTime(String wmiDateTime)
        {
            DateTime dt = new DateTime();
            
            // UTC time instance is ignored
            if (!String.IsNullOrEmpty(wmiDateTime))
            {
                int year    = int.Parse(wmiDateTime.Substring(0,   4));
                int month   = int.Parse(wmiDateTime.Substring(4,   2));
                int day     = int.Parse(wmiDateTime.Substring(6,   2));
                int hour    = int.Parse(wmiDateTime.Substring(8,   2));
                int min     = int.Parse(wmiDateTime.Substring(10,   2));
                int sec     = int.Parse(wmiDateTime.Substring(12,   2));
                dt          = new DateTime(year, month, day, hour, min, sec);
            }

            return dt;
        }

        /// <summary>
        /// Both outputs are assigned before the try block, so they are always set. They can still
        /// be null or empty when no source yields a value.
        /// </summary>
        public static void GetManufacturerDetails(out string manufacturer, out string model)
        {
            model = _model;
            manufacturer = _manufacturer;

            try
            {
                // One empty value is enough to refresh all three cached fields.
                if (string.IsNullOrEmpty(model) || string.IsNullOrEmpty(manufacturer))
                {
                    ReadValues();
                    model = _model;
                    manufacturer = _manufacturer;
                }
            }
            catch (Exception)
            {
            }
            return;
        }

        /// <summary>
        /// May return null or empty when neither the registry nor WMI provides a serial number.
        /// This is rechecked on every call.
        /// </summary>
        public static string GetSerialNumber()
        {
            if (string.IsNullOrEmpty(_serialNumber))
            {
                ReadValues();
            }

            return _serialNumber;
        }

        private static void ReadValues()
        {
            try
            {
                bool restartManagementService = false;

                // All three fields are overwritten from the registry first, replacing any values
                // already cached.
                _serialNumber = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "SerialNumber");
                _model = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "System Model");
                _manufacturer = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "System Manufacturer");

                if (string.IsNullOrEmpty(_model) || string.IsNullOrEmpty(_manufacturer))
                {
                    restartManagementService = true;

                    ManagementObjectSearcher win32ComputerSystem = new ManagementObjectSearcher("SELECT Model, Manufacturer FROM Win32_ComputerSystem");
                    ManagementObjectCollection retObjectCollection = win32ComputerSystem.Get();
                    // When WMI returns several computer-system objects, the last one processed
                    // wins, and each is written back to the registry.
                    foreach (ManagementObject manObj in retObjectCollection)
                    {
                        _manufacturer = manObj["manufacturer"].ToString();
                        _model = manObj["model"].ToString();

                        ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "System Model", _model);
                        ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "System Manufacturer", _manufacturer);
                    }
                }

                if (string.IsNullOrEmpty(_serialNumber))
                {
                    restartManagementService = true;

                    ManagementObjectSearcher win32BiosSearcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS");
                    ManagementObjectCollection retObjectCollection = win32BiosSearcher.Get();
                    // The first BIOS object exposing a SerialNumber property supplies the value,
                    // and the loop stops there.
                    foreach (ManagementObject manObj in retObjectCollection)
                    {
                        System.Management.PropertyData sn = manObj.Properties["SerialNumber"];

                        if (sn != null)
                        {
                            _serialNumber = sn.Value.ToString();
                            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "SerialNumber", _serialNumber);
                            break;
                        }
                    }
                }

                // After any WMI query, every process named wmiprvse is terminated. An exception
                // thrown earlier skips this step, because the catch ends the method.
                if (restartManagementService)
                {
                    Process[] processes = Process.GetProcessesByName("wmiprvse");
                    foreach (Process p in processes)
                        p.Kill();
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Caches shared by both getters and filled only by ReadValues. None of these accesses are
        /// synchronized.
        /// </summary>
        private static string _model;
        private static string _manufacturer;
        private static string _serialNumber;
    }
}
