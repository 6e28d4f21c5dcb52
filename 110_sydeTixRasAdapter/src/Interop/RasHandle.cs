using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace sydeTix.RasAdapter.Interop
{
    /// <summary>
    /// An HRASCONN. RAS has no close call for it: a connection ends by RasHangUp, so releasing the
    /// handle does nothing.
    /// </summary>
    internal sealed class RasHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public RasHandle()
            : base(false)
        {
        }

        public RasHandle(IntPtr handle)
            : base(false)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            return true;
        }
    }

    /// <summary>
    /// A locally unique identifier (LUID), as the logon session of a connection.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Luid
    {
        public UInt32 LowPart;
        public Int32 HighPart;
    }
}
