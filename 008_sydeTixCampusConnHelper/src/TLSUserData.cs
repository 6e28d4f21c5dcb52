/*
 * Turns an SSID and a hex certificate thumbprint into a fixed-layout byte blob. getTLSUserData
 * fills an EAPTLS_USER_PROPERTIES struct through its constructor, then marshals it to unmanaged
 * memory and copies the bytes back out as the result.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Runtime.InteropServices;

namespace sydeTix.CampusConnHelper
{   
    internal class TLSUserData
    {
        /// <summary>
        /// Marshal.SizeOf gives the packed struct size, StructureToPtr writes the fields into the
        /// unmanaged buffer, and the bytes are copied into a managed array before the buffer is
        /// freed.
        /// </summary>
        private byte[] AllocUnmnagedMemoryForMarshaling(object Data)
        {
            Type DataType = Data.GetType();
            int iSize = Marshal.SizeOf(Data.GetType());
            IntPtr PTR = IntPtr.Zero;
            
            PTR = Marshal.AllocHGlobal(iSize);
            Marshal.StructureToPtr(Data, PTR, false);
            
            byte[] stringData = new byte[iSize];
            Marshal.Copy(PTR, stringData, 0, iSize);
            Marshal.FreeHGlobal(PTR);
            return stringData;
        }

        public byte[] getTLSUserData(string strSSID, string strThumbPrint)
        {
            EAPTLS_USER_PROPERTIES EAPTLS_UserData = new EAPTLS_USER_PROPERTIES(strSSID, strThumbPrint);
            return AllocUnmnagedMemoryForMarshaling(EAPTLS_UserData);
        }

        /// <summary>
        /// Sequential layout with Pack = 1 places fields back to back with no padding, so the byte
        /// order follows the declaration order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EAPTLS_USER_PROPERTIES
        {
            public uint Version;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public uint[] dummy1;
            public uint SSIDSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] SSID;
            public uint TLSEapNo;
            public uint TLSUserDataFlag1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public uint[] dummy2;
            public uint TLSUserDataFlag2;
            public uint dummy3;
            public uint HashSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] CertHash;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public uint[] dummy4;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public char[] dummy5;

            public EAPTLS_USER_PROPERTIES(string strSSID, string strcerthash)
            {
                Version = 0x00000005;
                dummy1 = new uint[3];
                dummy2 = new uint[2];
                dummy3 = 0x00000000;
                dummy4 = new uint[6];
                dummy5 = new char[2];
                TLSEapNo = 13;
                TLSUserDataFlag1 = 0x3E;
                TLSUserDataFlag2 = 0x3E;
                // An SSID longer than 32 characters makes the copy loop below throw
                // IndexOutOfRangeException, because SSID holds only 32 entries.
                SSIDSize = (uint)(strSSID.Length);
                SSID = new char[32];

                byte[] arrSSID = Encoding.ASCII.GetBytes(strSSID);
                int iter;
                for (iter = 0; iter < arrSSID.Length; iter++)
                {
                    SSID[iter] = (char)arrSSID[iter];
                }

                HashSize = 20;

                CertHash = new byte[HashSize];

                string objCertHash = strcerthash;
                int i = 0;
                // Each pair of hex digits becomes one byte. For example, "0A1B…" gives CertHash[0]
                // = 0x0A and CertHash[1] = 0x1B. A 40-character thumbprint fills all 20 bytes; a
                // longer one throws at index 20, and an odd length makes Substring throw.
                for (int j = 0; j < objCertHash.Length; j = j + 2)
                {
                    byte b = (byte)(Int32.Parse(objCertHash.Substring(j, 2), System.Globalization.NumberStyles.HexNumber));
                    CertHash[i] = b;
                    i++;
                }
            }
        }
    }
}
