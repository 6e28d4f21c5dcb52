/*
 * Provides one process-wide validator for mobile broadband devices, chosen once by the static
 * constructor: Win7DeviceValidator on Windows 7 or later, XPVistaValidator otherwise, both reached
 * through Instance. The base IsValidMBDevice always rejects and leaves real checks to subclasses.
 * Those subclasses can call SearchMBAdapterNameInRegistry to look an adapter name up among device
 * descriptions under a Plug and Play enumerator key.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using sydeTix.Logger;
using sydeTix.Constants;



namespace sydeTix.galroLor
{
    
    /// <summary>
    /// Base Class for device specific validation
    /// </summary>
    public class MBDeviceValidator
    {
        protected IAppLog _log;

        #region SINGLETON PATTERN
        private static readonly MBDeviceValidator _instance;

        protected bool _instanceInitialized = false;

        /// <summary>
        /// Records when the instance was constructed; it is set once in the constructor.
        /// </summary>
        public DateTime _time;


        /// <summary>
        /// Runs once before the type is first used, so the OS check happens a single time and
        /// Instance refers to the same object for the whole process.
        /// </summary>
        static MBDeviceValidator()
        {
            if (WinVersion.Win7OrAbove)
            {
                _instance = new Win7DeviceValidator();
                return;
            }

            _instance = new XPVistaValidator();
        }

        /// <summary>
        /// Protected so that only subclasses, such as the two created by the static constructor,
        /// can build instances.
        /// </summary>
        protected MBDeviceValidator()
        {
            _log = new AppLog();
            _time = DateTime.Now;
        }

        public static MBDeviceValidator Instance
        {
            get { return _instance; }
        }

        #endregion SINGLETON PATTERN


        /// <summary>
        /// Checks to see if the current LAN device is a cellular device
        /// </summary>
        /// <returns></returns>
        public virtual bool IsValidMBDevice(string deviceInfo, bool adapterNamePassed = false)
        {
            return false;
        }

        
        /// <summary>
        /// Walks HKLM\SYSTEM\CurrentControlSet\Enum\&lt;pnpEnum&gt;, then each instance subkey and
        /// each of its child keys, reading DeviceDesc. The value is split on ';', and the adapter
        /// name matches when it contains any piece, ignoring case. For example, "x.inf,%id%;Foo
        /// Modem" splits into two pieces and the name "Foo Modem #2" matches the second. Empty
        /// arguments or a missing enumerator key return false.
        /// </summary>
        protected virtual bool SearchMBAdapterNameInRegistry(string adapterName, string pnpEnum)
        {
            if (string.IsNullOrEmpty(adapterName))
                return false;

            if (string.IsNullOrEmpty(pnpEnum))
                return false;

            string path = String.Format("SYSTEM\\CurrentControlSet\\Enum\\{0}", pnpEnum);
            RegistryKey key = Registry.LocalMachine.OpenSubKey(path);
            if (key == null)
                return false;
            bool found = false;
            string[] instances = key.GetSubKeyNames();
            int count = 0, total = instances.Count();
            // The outer loop stops once a match is found, but the break below only leaves the
            // piece loop, so the remaining child keys of the current instance are still read.
            while (!found && count < total)
            {
                string instance = instances[count++];
                if (string.IsNullOrEmpty(instance))
                    continue;
                RegistryKey instanceKey = null;
                // A failure on one instance or child key is logged, and the walk moves on to the
                // next key.
                try
                {
                    instanceKey = key.OpenSubKey(instance);
                    string[] subKeyNames = instanceKey.GetSubKeyNames();
                    foreach (string subKeyName in subKeyNames)
                    {
                        RegistryKey subKey = null;
                        try
                        {
                            subKey = instanceKey.OpenSubKey(subKeyName);
                            object value = subKey.GetValue("DeviceDesc");
                            string deviceDesc = value as string;
                            if (!string.IsNullOrEmpty(deviceDesc))
                            {
                                string[] deviceList = deviceDesc.Split(new char[] {';'});
                                foreach (string deviceName in deviceList)
                                {
                                    if (adapterName.ToLower().Contains(deviceName.ToLower()))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            _log.Error("Error opening reg path 'DeviceDesc' for instance");
                            _log.Error(e);
                        }
                        finally
                        {
                            if (subKey != null)
                            {
                                subKey.Close();
                                subKey = null;
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    _log.Error("Error opening reg path for instance");
                    _log.Error(e);
                }
                finally
                {
                    if (instanceKey != null)
                    {
                        instanceKey.Close();
                        instanceKey = null;
                    }
                }
            }
            if (key != null)
            {
                key.Close();
                key = null;
            }
            return found;
        }
               
    }
}
