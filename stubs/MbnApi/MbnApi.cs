// Stand-in for the MbnApi COM interop assembly (Windows Mobile Broadband API, mbnapi.tlb), which
// no package registry serves. Only the members the code calls, declared as the type library
// declares them; without Windows (COM) creating the manager throws.
using System;
using System.Runtime.InteropServices;

namespace MbnApi
{
    [ComImport, Guid("DCBBBAB6-201B-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnInterfaceManager
    {
        IMbnInterface GetInterface([MarshalAs(UnmanagedType.LPWStr)] string interfaceID);

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN)]
        object GetInterfaces();
    }

    [ComImport, Guid("DCBBBAB6-2001-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnInterface
    {
        string InterfaceID { [return: MarshalAs(UnmanagedType.LPWStr)] get; }
    }

    [ComImport, Guid("DCBBBAB6-201B-4BBB-AAEE-338E368AF6FA"), CoClass(typeof(MbnInterfaceManagerClass))]
    public interface MbnInterfaceManager : IMbnInterfaceManager
    {
    }

    [ComImport, Guid("BDFEE05B-4418-11DD-90ED-001C257CCFF1"), ClassInterface(ClassInterfaceType.None)]
    public class MbnInterfaceManagerClass
    {
    }
}
