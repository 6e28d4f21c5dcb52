/*
 * Declares the COM and shell entry points, and the class and interface identifiers, that
 * NetworkBridgeHelper uses to create the connection manager and to free the properties each
 * connection returns.
 */
namespace sydeTix.galroLor
{
    using System.Runtime.InteropServices;

    internal class InterOpMethods
    {
        public const int S_OK = 0;
        public const uint CLSCTX_INPROC_SERVER = 1;
        public const uint LOCAL_SERVER = 0x4;
        public const uint CLSCTX_NO_CODE_DOWNLOAD = 0x00000400;

        /// <summary>
        /// Returns the HRESULT as a uint, 0 on success; context takes the CLSCTX flags above OR-ed
        /// together.
        /// </summary>
        [DllImport("ole32.Dll")]
        public static extern uint CoCreateInstance(
                                                    ref System.Guid clsid,
                                                    [MarshalAs(UnmanagedType.IUnknown)] object inner,
                                                    uint context,
                                                    ref System.Guid uuid,
                                                    [MarshalAs(UnmanagedType.IUnknown)] out object rReturnedComObject);



        [DllImport("ole32.Dll")]
        public static extern void CoTaskMemFree(System.IntPtr pv); 

        /// <summary>
        /// Frees a NETCON_PROPERTIES block obtained from INetConnection.GetProperties.
        /// </summary>
        [DllImport("Netshell.Dll")]
        public static extern void NcFreeNetconProperties(System.IntPtr pProps);
    }

    internal class NetConGuid
    {
        /// <summary>
        /// Static but not readonly, because CoCreateInstance takes both GUIDs by ref and a readonly
        /// field could not be passed that way.
        /// </summary>
        public static System.Guid CLSID_ConnectionManager = new System.Guid("ba126ad1-2166-11d1-b1d0-00805fc1270e");
        public static System.Guid IID_INetConnectionManager = new System.Guid("C08956A2-1CD3-11D1-B1C5-00805FC1270E");
    }
        
}
