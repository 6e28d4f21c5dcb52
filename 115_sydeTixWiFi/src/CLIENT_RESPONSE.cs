/*
 * Holds a user action and a response buffer marshalled inline as exactly 508 one-byte elements,
 * with a separate size field.
 */
using System;
using System.Runtime.InteropServices;
using sydeTix.Constants;


namespace sydeTix.WiFi
{
    public struct CLIENT_RESPONSE
    {
        public UserAction eUserAction;

        public ushort szResponseSize;

        // Should be 508 for UNICODE compilation
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 508, ArraySubType = UnmanagedType.I1)]
        public Byte[] szClientResponse;
    }
}
