/*
 * Declares P/Invoke signatures for Win32 SetupAPI, configuration manager and registry calls, plus
 * the flag and property constants they take. A caller gets a device information set from
 * SetupDiGetClassDevs and walks it with SetupDiEnumDeviceInfo by rising index. For each device it
 * reads properties, the instance id or a registry key, then releases the set with
 * SetupDiDestroyDeviceInfoList; the CM_ functions move through the device tree starting from a
 * DevInst value.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

/// <summary>
/// managed Wrapper for win32 Setup API and supporting functions.
/// only support a subset of SetupAPI for  Serial und Parallel Devices Info.
/// ref: Setupapi.h
/// </summary>
namespace sydeTix.ManagedSetupAPI
{
    public class SetupAPIInterop
    {
        public static readonly uint DIGCF_PRESENT = 0x00000002;
        public static readonly uint DIGCF_DEVICEINTERFACE = 0x00000010;
        public static readonly uint SPDRP_DEVICEDESC = 0x00000000;
        public static readonly uint SPDRP_BASE_CONTAINERID = 0x00000024;
        public static readonly uint DICS_FLAG_GLOBAL = 0x00000001;
        public static readonly uint DIREG_DEV = 0x00000001;
        public static readonly uint KEY_QUERY_VALUE = 0x0001;
        public static readonly uint DIGCF_ALLCLASSES = 0x00000004;
        public static readonly uint SPDRP_DRIVER = 0x00000009;
        public static readonly uint CR_SUCCESS = 0x00000000;
        public static readonly int BUFFER_SIZE = 256;

        public static class PortGuid
        {
            public const string GUID_DEVINTERFACE_COMPORT_TYPE = "86E0D1E0-8089-11D0-9CE4-08003E301F73";
            public const string GUID_DEVINTERFACE_COMPORT_TYPE1 = "4d36e978-e325-11ce-bfc1-08002be10318";
            public const string GUID_DEVINTERFACE_MODEMPORT = "2c7089aa-2e0e-11d1-b114-00c04fc2aae4";
            public const string GUID_DEVINTERFACE_NDISPORT =  "ad498944-762f-11d0-8dcb-00c04fc3358c";
        }


        /// <summary>
        /// Sequential layout keeps the field order matching the native structure. cbSize must be
        /// set to Marshal.SizeOf of this struct before the first SetupDiEnumDeviceInfo call, and
        /// that size differs between 32-bit and 64-bit processes because Reserved is pointer-sized.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA
        {
            public Int32 cbSize;
            public Guid ClassGuid;
            public UInt32 DevInst;
            public UIntPtr Reserved;
        }

        [DllImport("setupapi.dll")]
        public static extern int SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);


        /// <summary>
        /// Returns false once MemberIndex passes the last device, which ends an enumeration loop
        /// that starts at zero.
        /// </summary>
        [DllImport("setupapi.dll")]
        public static extern bool SetupDiEnumDeviceInfo(
            IntPtr DeviceInfoSet, Int32 MemberIndex, ref SP_DEVINFO_DATA DeviceInterfaceData);

        /// <summary>
        /// propertyBufferSize and requiredSize count bytes, not characters; if the buffer is too
        /// small the call returns false and requiredSize reports the size needed.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Boolean SetupDiGetDeviceRegistryProperty(
            IntPtr deviceInfoSet,
            ref SP_DEVINFO_DATA deviceInfoData,
            UInt32 property,
            out UInt32 propertyRegDataType,
            StringBuilder propertyBuffer,
            UInt32 propertyBufferSize,
            out UInt32 requiredSize);

        /// <summary>
        /// The returned handle owns the device information set and must be released with
        /// SetupDiDestroyDeviceInfoList.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern IntPtr SetupDiGetClassDevs(
            ref System.Guid gClass,
            UInt32 iEnumerator,
            IntPtr hParent,
            UInt32 nFlags
        );

        /// <summary>
        /// A successful call yields a registry key handle that the caller closes with RegCloseKey
        /// after reading values through RegQueryValueEx.
        /// </summary>
        [DllImport("Setupapi",
            CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetupDiOpenDevRegKey(
            IntPtr hDeviceInfoSet, 
            ref SP_DEVINFO_DATA deviceInfoData,
            UInt32 scope,
            UInt32 hwProfile,
            UInt32 parameterRegistryValueKind,
            UInt32 samDesired);


        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Boolean SetupDiGetDeviceInstanceId(
            IntPtr DeviceInfoSet,
            ref SP_DEVINFO_DATA DeviceInfoData,
            StringBuilder DeviceInstanceId,
            Int32 DeviceInstanceIdSize,
            out Int32 RequiredSize
        );

        /// <summary>
        /// Returns a Win32 error code directly, zero on success; lpcbData is in bytes, so for a
        /// StringBuilder of 256 characters it is 512 on input.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int RegQueryValueEx(
            IntPtr hKey, 
            string lpValueName,
            int lpReserved, 
            out UInt32 lpType, 
            StringBuilder lpData, 
            ref UInt32 lpcbData);


        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern int RegCloseKey(IntPtr hKey);

        [DllImport("kernel32.dll")]
        public static extern int GetLastError();    

        [DllImport("setupapi.dll")]
        public static extern int CM_Get_Parent(out UInt32 pdnDevInst, UInt32 dnDevInst, Int32 ulFlags);

        /// <summary>
        /// Buffer is unmanaged memory the caller allocates, BufferLen is in characters, and the
        /// result is compared against CR_SUCCESS.
        /// </summary>
        [DllImport("setupapi.dll", CharSet= CharSet.Auto)]
        public static extern int CM_Get_Device_ID( 
            UInt32 dnDevInst,
            IntPtr Buffer, 
            int BufferLen, 
            int ulFlags);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
        public static extern int CM_Get_Sibling(out UInt32 pdnDevInst, UInt32 DevInst, UInt32 ulFlags);
    }
}
