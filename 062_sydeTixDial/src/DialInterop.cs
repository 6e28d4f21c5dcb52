/*
 * Declares the P/Invoke bindings to the native dial connection library in DialConnMgr.dll,
 * together with the two delegate types that library calls back through. Structs passed with ref
 * can be filled in by the native side, as GetDialProperties and GetSelectedDevice do; the others
 * are passed in by value. StringBuilder outputs are marshalled as ANSI strings that the native
 * code writes into. Callbacks are registered through SetCallback, and the caller must keep the
 * delegate objects referenced for as long as native code may invoke them.
 */
using System.Runtime.InteropServices;
using System.Text;
using static sydeTix.EngineDefinitions.DialInfo;

namespace sydeTix.Dial
{
    public class DialInterop
    {
        public const string DIAL_CONN_MANAGER = "DialConnMgr.dll";

        public delegate void ConnectionCallback(ConnectionCallbackData status);
        public delegate void SQMCallback(SQMCallbackData status);

        /// <summary>
        /// ExactSpelling = true makes the runtime look up exactly the entry point name given,
        /// without trying A or W suffixed variants.
        /// </summary>
        [DllImport(DIAL_CONN_MANAGER, ExactSpelling = true)]
        public static extern int Connect(ConnectionParameters pDetails, EncryptedUserInfo encryptUserInfo);

        [DllImport(DIAL_CONN_MANAGER, ExactSpelling = true)]
        public static extern int Disconnect();

        [DllImport(DIAL_CONN_MANAGER, ExactSpelling = true)]
        public static extern void InitializeLib();

        [DllImport(DIAL_CONN_MANAGER, ExactSpelling = true)]
        public static extern void UninitializeLib();

        /// <summary>
        /// strDialNumber is filled by native code, so the caller must create the StringBuilder with
        /// enough capacity for the longest dial string.
        /// </summary>
        [DllImport(DIAL_CONN_MANAGER, ExactSpelling = true)]
        public static extern void GetDialString(ref DialProperties dialProperties, ref ConnectionParameters selectedPop, [Out,MarshalAs(UnmanagedType.LPStr)] StringBuilder strDialNumber);

        [DllImport(DIAL_CONN_MANAGER, ExactSpelling = true)]
        public static extern void GetDialProperties(ref DialProperties dialProperties);

        [DllImport(DIAL_CONN_MANAGER, ExactSpelling = true)]
        public static extern void SetDialProperties(DialProperties dialProperties);

        [DllImport(DIAL_CONN_MANAGER, ExactSpelling = true)]
        public static extern bool IsAreaCodeRuleSupported(int nTapiCode);

        [DllImport(DIAL_CONN_MANAGER, ExactSpelling = true)]
        public static extern int GetDeviceCount();

        /// <summary>
        /// nIndex is expected to range from zero up to the value returned by GetDeviceCount; both
        /// StringBuilders need enough capacity for the native text.
        /// </summary>
        [DllImport(DIAL_CONN_MANAGER, ExactSpelling = true)]
        public static extern bool GetRasDevice(int nIndex, [Out,MarshalAs(UnmanagedType.LPStr)] StringBuilder szDevice, [Out,MarshalAs(UnmanagedType.LPStr)] StringBuilder szDeviceType);

        /// <summary>
        /// The native side holds only function pointers, so the managed delegates must not be
        /// garbage collected while callbacks can still arrive.
        /// </summary>
        [DllImport(DIAL_CONN_MANAGER, ExactSpelling = true)]
        public static extern void SetCallback(ConnectionCallback connDelegate, SQMCallback sqmDelegate);

        [DllImport(DIAL_CONN_MANAGER, ExactSpelling = true)]
        public static extern void CancelConnection();

        [DllImport(DIAL_CONN_MANAGER, ExactSpelling = true)]
        public static extern bool SetSelectedDevice(DeviceStruct deviceStruct);

        [DllImport(DIAL_CONN_MANAGER, ExactSpelling = true)]
        public static extern bool GetSelectedDevice(ref DeviceStruct deviceStruct);
    }
}
