/*
 * Builds an EAP user data blob as bytes. The constructor sets the EAP type id, SetIdentity and
 * SetSecret fill the nested credential structs, and GetBytes marshals the whole struct into
 * unmanaged memory and copies it back out. Only "FAST-MSCHAPV2" sets a type id; any other protocol
 * string leaves eapTypeId at 0.
 */
using System;
using System.Runtime.InteropServices;

namespace sydeTix.CampusConnHelper
{
    /// <summary>
    /// Builds an EAP user data blob holding an identity and a secret
    /// and serializes it to a byte array.
    /// </summary>
    public class UserDataBlobCreator
    {
        private GENERIC_USER_DATA_BLOB _userBlob;
        public UserDataBlobCreator(string protocol)
        {
            switch (protocol)
            {
                case "FAST-MSCHAPV2":
                    _userBlob = new GENERIC_USER_DATA_BLOB();
                    _userBlob.eapTypeId = 43;
                    break;
            }
        }

        public void SetIdentity(string identity)
        {
            // _userBlob is a struct field, so this nested assignment changes the stored blob
            // itself rather than a copy.
            _userBlob.credentials.awszIdentity = identity;
        }

        public void SetSecret(string secret)
        {
            _userBlob.credentials.secret.awszPassword = secret;
        }


        /// <summary>
        /// Convert a blob to a byte array.
        /// </summary> 
        public byte[] GetBytes()
        {
            // The size comes from the marshaled layout: the uint plus the fixed Unicode identity
            // and secret buffers, not the managed string lengths.
            int size = Marshal.SizeOf(_userBlob);
            byte[] byteArray = new byte[size];

            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.AllocHGlobal(size);

                if (IntPtr.Zero == ptr)
                {
                    return null;
                }

                // false is passed because the buffer was just allocated and holds no earlier
                // structure to clean up.
                Marshal.StructureToPtr(_userBlob, ptr, false);

                Marshal.Copy(ptr, byteArray, 0, size);
            }
            finally
            {
                //release the bytes allocated by the "copy to unmanaged memory" above
                if (IntPtr.Zero != ptr)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return byteArray;
        }

        // structure definitions.
        [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
        public struct Secret
        {
            /// <summary>
            /// Both secret fields sit at offset 0 and share one 257-character buffer, so setting
            /// one overwrites the other.
            /// </summary>
            [FieldOffset(0), MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            public string awszPassword;
            [FieldOffset(0), MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            public string awszCertificateIdentifier;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct _USER_CREDENTIALS
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            public string awszIdentity;
            public Secret secret;
        }

        public struct GENERIC_USER_DATA_BLOB
        {
            public uint eapTypeId;
            public _USER_CREDENTIALS credentials;
        }

    }
}
