/*
 * Declares the same native entry points as the 32-bit interop, for NvcApi64.dll. The API handler
 * calls NVCStart and NVCStop through this class when _use32BitInterop is false, and Windows finds
 * the DLL by name on the search path.
 */
using System;
using System.Runtime.InteropServices;

namespace sydeTix.ManagedNortelVPN
{
    public class NvcApi64Interop
    {
        const string Nortel64APIDll = "NvcApi64.dll";

        [DllImport(Nortel64APIDll, EntryPoint = "NVCTunnelStatus")]

        public static extern int NVCTunnelStatus();




        /// <summary>
        /// The command line is marshalled as a UTF-16 wide string.
        /// </summary>
        [DllImport(Nortel64APIDll, EntryPoint = "NVCStart")]

        public static extern int NVCStart([In, MarshalAs(UnmanagedType.LPWStr)] string commandline);




        [DllImport(Nortel64APIDll, EntryPoint = "NVCStop")]

        public static extern int NVCStop();



        /// <summary>
        /// Has the same output buffer marshalling as the 32-bit declaration.
        /// </summary>
        [DllImport(Nortel64APIDll, EntryPoint = "NVCGetErrorString")]

        public static extern int NVCGetErrorString(int errorCode, [Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder errorString, System.UInt32 len);
    }
}
