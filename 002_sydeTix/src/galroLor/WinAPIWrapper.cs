using System;
using System.Linq;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using MbnApi;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
  /// <summary>
  /// Matches a device against the Mobile Broadband interfaces reported through MbnApi, using the
  /// owner to search adapter registry entries.
  /// </summary>
  class Win7MBApiWrapper
  {
    private const string PCI_STR = "PCI";

    //Store a reference to the class object that invokes this wrapper class
    //Just required for doing a search in Registry so that adapter reg keys can be read
    private readonly Win7DeviceValidator _instanceOwner;

    //Logging object
    private IAppLog _log = new AppLog("", true);

    public Win7MBApiWrapper(Win7DeviceValidator owner)
    {
      _instanceOwner = owner;
    }

    /// <summary>
    /// Returns false when no broadband interfaces exist. deviceInfo is treated as an adapter name
    /// when adapterNamePassed is true, otherwise as a PnP device ID.
    /// </summary>
    public bool IsValidMBDevice(string deviceInfo, bool adapterNamePassed = false)
    {
      IMbnInterface[] interfaces = GetAvailableInterfaces();
      if (interfaces == null || interfaces.Length == 0)
      {
        return false;
      }

      bool result = false;
      if(adapterNamePassed)
      {
        result = IsValidMBDeviceAdapter(deviceInfo, interfaces);
      }
      else
      {
        result = IsValidMBDevice(deviceInfo, interfaces);
      }
      return result;
    }

    /// <summary>
    /// True as soon as the owner finds the adapter name under any non-PCI interface's enumerator;
    /// null or empty names never match.
    /// </summary>
    private bool IsValidMBDeviceAdapter(string adaptername, IMbnInterface[] interfaces)
    {
      if (string.IsNullOrEmpty(adaptername))
      {
        return false;
      }

      if (interfaces == null)
      {
        return false;
      }

      bool isMatch = false;

      //Iterate through all Mobile Broadband interfaces
      string deviceInstID = string.Empty;
      foreach (IMbnInterface curInterface in interfaces)
      {
        deviceInstID = GetDeviceInstanceID(curInterface.InterfaceID);

        //From deviceInstanceID get the pnpEnumString
        string pnpEnumString = GetPnpEnumFromDeviceInstanceID(deviceInstID);

        // PCI-enumerated interfaces are skipped, so an adapter name only matches through a non-PCI
        // enumerator such as the one found at its registry entry.
        if (!(pnpEnumString.ToLower().Equals(PCI_STR.ToLower())))
        {
          //Is this a known device based on its adapterName
          isMatch = _instanceOwner.SearchWin7MBAdapterNameInRegistry(adaptername, pnpEnumString);
          if (isMatch)
          {
            break;
          }
        }
      }

      return isMatch;
    }

    /// <summary>
    /// True when the PnP ID contains the enumerator of any broadband interface followed by '#'.
    /// </summary>
    private bool IsValidMBDevice(string pnpInfo, IMbnInterface[] interfaces)
    {
      if(string.IsNullOrEmpty(pnpInfo))
      {
        return false;
      }

      if(interfaces == null)
      {
        return false;
      }

      bool isMatch = false;

      //Iterate through all Mobile Broadband interfaces
      string deviceInstID = string.Empty;
      foreach(IMbnInterface curInterface in interfaces)
      {
        deviceInstID = GetDeviceInstanceID(curInterface.InterfaceID);

        //From deviceInstanceID get the pnpEnumString
        string pnpEnumString = GetPnpEnumFromDeviceInstanceID(deviceInstID);
        if (string.IsNullOrEmpty(pnpEnumString))
        {
          continue;
        }

        //Check if the input pnpInfo contains this pnpEnumString followed by '#'
        //Need to add '#' to the pnpEnum string because there are many PNPDeviceIDs
        //that have as part of their string this pnpEnumString but those would be
        //for that MB device and not for this one. So adding '#' so that when we compare
        //we filter out those other PNPDeviceStrings
        string lookForPnpEnum = pnpEnumString + "#";
        // The trailing '#' keeps a prefix match from counting, e.g. enumerator "USB" would
        // otherwise match any ID merely containing "USB"; both sides are lowered so case never
        // matters.
        if (pnpInfo.ToLower().Contains(lookForPnpEnum.ToLower()))
        {
          isMatch = true;
          break;
        }
      }

      return isMatch;
    }

    private string GetPnpEnumFromDeviceInstanceID(string deviceInstanceID)
    {
      if (string.IsNullOrEmpty(deviceInstanceID))
      {
        return string.Empty;
      }

      string pnpEnum = string.Empty;
      // The enumerator is the text before the first backslash, e.g. "USB\VID_1234&PID_5678\6&1A"
      // gives "USB"; an ID with no backslash is returned whole.
      string[] splitStrings = deviceInstanceID.Split(new char[] { '\\' });
      if (splitStrings.Length >= 1)
      {
        pnpEnum = splitStrings[0];
      }

      return pnpEnum;
    }


    /// <summary>
    /// Returns null when the ID is empty or the class key cannot be opened, and an empty string
    /// when no adapter matches.
    /// </summary>
    private string GetDeviceInstanceID(string interfaceId)
    {
      if (string.IsNullOrEmpty(interfaceId))
      {
        return null;
      }
      string deviceInstanceID = string.Empty;

      //Registry entries for Network Adapters
      string netAdapterRegKey = "SYSTEM\\CurrentControlSet\\Control\\Class";

      string adapterSubKey;
      RegistryKey regKey = Registry.LocalMachine.OpenSubKey(netAdapterRegKey);
      if (regKey == null)
      {
        return null;
      }

      bool found = false;
      string[] subKeyNames = regKey.GetSubKeyNames();
      int index = 0;
      int count = subKeyNames.Count();
      // Every class under Control\Class is scanned, not just the network class, and the scan stops
      // at the first adapter whose GUID matches.
      while (!found && index < count)
      {
        adapterSubKey = subKeyNames[index++];
        if (!string.IsNullOrEmpty(adapterSubKey))
        {
          //Open this subkey and look for NetCfgInstanceId
          RegistryKey subkey = null;
          // Each class key is opened in its own try so one unreadable key is logged and skipped
          // instead of ending the whole search.
          try
          {
            subkey = regKey.OpenSubKey(adapterSubKey);
            string[] adapters = subkey.GetSubKeyNames();

            RegistryKey adapterKey;
            string netCfgInstID;
            foreach (string adapterName in adapters)
            {
              adapterKey = null;
              try
              {
                adapterKey = subkey.OpenSubKey(adapterName);
                netCfgInstID = GetRegKeyStringValue(adapterKey, "NetCfgInstanceId");
                if (!string.IsNullOrEmpty(netCfgInstID))
                {
                  // The interface ID only has to contain the NetCfgInstanceId GUID, compared
                  // without case, so surrounding braces or prefixes in the interface ID do not
                  // stop a match.
                  if (interfaceId.ToLower().Contains(netCfgInstID.ToLower()))
                  {
                    // If the matching adapter has no DeviceInstanceID value this returns null, and
                    // the caller then gets an empty enumerator for that interface.
                    deviceInstanceID = GetRegKeyStringValue(adapterKey, "DeviceInstanceID");
                    found = true;
                    break;
                  }
                }
              }
              catch (Exception ex)
              {
                _log.Error("Error opening reg path 'DeviceDesc' for instance");
                _log.Error(ex);
              }
              finally
              {
                // Adapter keys are closed in finally so the break on a match still releases the
                // handle.
                if (adapterKey != null)
                {
                  adapterKey.Close();
                  adapterKey = null;
                }
              }
            }
          }
          catch (Exception ex)
          {
            _log.Error("Error opening reg path for instance");
            _log.Error(ex);
          }
          finally
          {
            if (subkey != null)
            {
              subkey.Close();
              subkey = null;
            }
          }
        }
      }

      // The root key is closed only after the loop, since every class subkey is opened from it.
      if (regKey != null)
      {
        regKey.Close();
        regKey = null;
      }

      return deviceInstanceID;
    }

    private string GetRegKeyStringValue(RegistryKey key, string name)
    {
      if (key == null)
      {
        return null;
      }

      if (string.IsNullOrEmpty(name))
      {
        return null;
      }

      string regValue = null;
      try
      {
        // A value of any type other than string yields null, the same as a missing value.
        object val = key.GetValue(name);
        regValue = val as string;
      }
      catch (Exception)
      {
        //Silently ignore if the registry key is not found
      }

      return regValue;
    }

    private IMbnInterface[] GetAvailableInterfaces()
    {
      IMbnInterface[] interfaces = null;
      try
      {

        MbnInterfaceManager mInterfaceManager = new MbnInterfaceManager();
        IMbnInterfaceManager interfMgr = (IMbnInterfaceManager)mInterfaceManager;

        // Any COM failure, including no broadband service on the machine, is logged and leaves the
        // result null.
        interfaces = (IMbnInterface[])interfMgr.GetInterfaces();
      }
      catch (Exception ex)
      {
        _log.Info("INFO: No valid Win7 compatible MB interfaces");
        _log.Error(ex);
      }

      return interfaces;
    }
  }

  //Class that defines the Wrapper methods to access the Win32 API, IOCTL calls to get data for 802.11 objects.
  class WinDeviceWrapper
  {
    //Get the OS Major version
    public const int XPMajorVer = 5;
    public const int VistaMajorVer = 6;

    //Some constants from DDK headers. These should be part of a DDK API file, right now adding here.
    //Network Type is same in XP and Win7 so a common constant works.
    public const uint OID_802_11_NETWORK_TYPE_IN_USE = 0x0D010204;
    public const int INVALID_HANDLE_VALUE = -1;
    public const int NULL = 0;
    public const int ERROR_SUCCESS = 0;
    public const int FILE_READ_DATA = 0x0001;    // file & pipe
    public const int FILE_SHARE_READ = 0x00000001;
    public const int OPEN_EXISTING = 3;
    /// <summary>
    /// The unchecked cast keeps the top-bit flag as a negative int so it fits the int parameter of
    /// CreateFile.
    /// </summary>
    public const int GENERIC_READ = unchecked((int)0x80000000);
    public const int GENERIC_WRITE = unchecked((int)0x40000000);
    public const int METHOD_BUFFERED = 0;
    public const int METHOD_OUT_DIRECT = 2;
    public const int METHOD_NEITHER = 3;
    public const int FILE_ANY_ACCESS = 0;
    public const long FILE_DEVICE_PHYSICAL_NETCARD = 23;
    public const int ERROR_BUFFER_OVERFLOW = 111;

    #region Win32 API's So we can use them

    [DllImport("kernel32.dll", SetLastError = false)]
    public static extern void ZeroMemory(IntPtr dest, int size);

    /// <summary>
    /// The handle is returned as Int32, so callers compare it with INVALID_HANDLE_VALUE (-1) and
    /// pass the same int to DeviceIoControl and CloseHandle.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CharSet=CharSet.Auto)]
    public static extern Int32 CreateFile(
      string lpFileName,
      int dwDesiredAccess,
      int dwSharedMode,
      IntPtr lpSecurityAttributes,
      int dwCreationDisposition,
      int dwFlagsandAttributes,
      int hTemplatFile);

    [DllImport("kernel32.dll", SetLastError = true, CharSet=CharSet.Auto)]
      public static extern bool CloseHandle(int hHandle);

    [DllImport("kernel32.dll", SetLastError = true, CharSet=CharSet.Auto)]
      public static extern bool DeviceIoControl(
    [MarshalAs(UnmanagedType.U4)] int hDevice,
    [MarshalAs(UnmanagedType.U4)] int dwIoControlCode,
    IntPtr lpInBuffer,
    [MarshalAs(UnmanagedType.U4)] uint nInBufferSize,
    IntPtr lpOutBuffer,
    [MarshalAs(UnmanagedType.U4)] uint nOutputBufferSize,
    [MarshalAs(UnmanagedType.U4)] out int pBytesReturned,
    [MarshalAs(UnmanagedType.U4)] int pOverlapped);
    #endregion

    //Couple of utility functions for finding IOCTL specific things
    public static int CTL_CODE(int DeviceType, int Function, int Method, int Access)
    {
      // Packs an IOCTL code: device type in bits 16 and up, access in bits 14-15, function in bits
      // 2-13, method in bits 0-1.
      return ((DeviceType) << 16) | ((Access) << 14) | ((Function) << 2) | (Method);
    }

    public static int NDIS_CONTROL_CODE(int request, int method)
    {
      return CTL_CODE((int)FILE_DEVICE_PHYSICAL_NETCARD, request, method, FILE_ANY_ACCESS);
    }

    public static int IOCTL_NDIS_QUERY_GLOBAL_STATS()
    {
      // With netcard type 23, function 0, out-direct method 2 and any access, this gives (23 <<
      // 16) | 2 = 0x170002.
      return NDIS_CONTROL_CODE(0,METHOD_OUT_DIRECT);
    }

  }
}
