/*
 * Groups three IntPtr values: a buffer size, an address and a count. Each property reads and
 * writes its own backing field with no checks, so values are exactly as the caller last set them.
 */
using System;
using sydeTix.RasAdapter.Interop;

namespace sydeTix.RasAdapter.Interop
{
    /// <summary>
    /// Encapsulate Interop Parameter
    /// </summary>
    class PInvokeParams
    {
        IntPtr _bufferSize;
        public IntPtr BufferSize
        {
            get { return _bufferSize; }
            set { _bufferSize = value; }
        }

        IntPtr _address;
        public IntPtr Address
        {
            get { return _address; }
            set { _address = value; }
        }

        IntPtr _count;
        public IntPtr Count
        {
            get { return _count; }
            set { _count = value; }
        }
    }
}
