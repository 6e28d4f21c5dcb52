using System;
using System.Runtime.InteropServices;

namespace sydeTix.ManagedNortelVPN
{
    /// <summary>
    /// Both classes bind to the dll by name. Loading depends on the copy next to the client and on
    /// the PATH update done in Initialize.
    /// </summary>
    public class NvcApi32Interop
    {
        const string Nortel32APIDll = "NvcApi32.dll";
        
        [DllImport(Nortel32APIDll, EntryPoint = "NVCTunnelStatus")]

        public static extern int NVCTunnelStatus();



        [DllImport(Nortel32APIDll, EntryPoint = "NVCStart")]

        public static extern int NVCStart([In, MarshalAs(UnmanagedType.LPWStr)] string commandline);



        [DllImport(Nortel32APIDll, EntryPoint = "NVCStop")]

        public static extern int NVCStop();



        /// <summary>
        /// The string buffer is marshalled as an output wide string, so the text the native code
        /// writes into it comes back to the caller.
        /// </summary>
        [DllImport(Nortel32APIDll, EntryPoint = "NVCGetErrorString")]

        public static extern int NVCGetErrorString(int errorCode, [Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder errorString, System.UInt32 len);
    }
}
