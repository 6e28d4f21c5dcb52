/*
 * Serializes EAP-FAST settings held in a WLAN schema context into a hex-encoded binary
 * configuration blob. GetConfigBlobString builds the inner MSCHAPv2 blob first, then the FAST
 * blob. The FAST blob is laid out as the marshalled FAST header, then one CertHashInfo record per
 * trusted CA, then the inner blob, and the offsets and sizes in the header point into that
 * concatenation. Each part is produced by marshalling a sequential-layout struct into unmanaged
 * memory and reading its bytes back as lowercase hex. Every value is read from the schema context,
 * so the context must be populated before a blob is requested.
 */
using System.Runtime.InteropServices;
using System.Text;
using System;

namespace sydeTix.CampusConnHelper
{
    public class EapConfigBlobCreator
    {
        /// <summary>
        /// Supplies every setting, and through GetCategoryValuesCount and GetCategoryNextValue it
        /// also supplies the trusted CA thumbprints in order.
        /// </summary>
        private readonly sydeTix.SchemaContexts.WlanSchemaContext _schemaContext;
        private readonly string _protocol;

        public EapConfigBlobCreator(sydeTix.SchemaContexts.WlanSchemaContext schemaContext, string protocol)
        {
            this._schemaContext = schemaContext;
            this._protocol = protocol;
        }

        /// <summary>
        /// Only "FAST-MSCHAPV2" yields a blob; any other protocol string returns the empty string.
        /// The inner blob is created first because the FAST header records its byte length and
        /// offset, and the inner hex is appended after the header.
        /// </summary>
        public string GetConfigBlobString()
        {
            string retStr = string.Empty;

            switch (_protocol)
            {
                case "FAST-MSCHAPV2":
                    {
                        string innerBlob = CreateMschapv2Blob();
                        retStr = CreateFastBlob(CampusConnectionHelper._EAP_METHOD_TYPE.MSCHAPV2, innerBlob);
                        break;
                    }

                default: break;
            }

            return retStr;
        }

        /// <summary>
        /// The resulting struct is four 4-byte fields, so the hex string is 32 characters and the
        /// blob states a size of 16 bytes.
        /// </summary>
        private string CreateMschapv2Blob()
        {
            MSCHAPV2_CONFIG_BLOB config;
            config = new MSCHAPV2_CONFIG_BLOB();
            CampusConnectionHelper._EAP_METHOD_TYPE innerEapMethod = CampusConnectionHelper._EAP_METHOD_TYPE.MSCHAPV2;
            // The size is taken from the struct itself so that the blob states its own marshalled
            // length.
            config.dwConnDataBlobSize = Marshal.SizeOf(config);
            config.eapTypeId = (int)innerEapMethod;
            config.eAuthMode = ConvertAuthMode();
            config.eCredentialsSource = ConvertCredentialsSource(innerEapMethod, config.eAuthMode);

            return ConvertBlobToHexString(config, config.dwConnDataBlobSize);
        }

        private string CreateFastBlob(CampusConnectionHelper._EAP_METHOD_TYPE innerEapType, string innerMethodBlob)
        {
            FAST_CONFIG_BLOB config;

            config = new FAST_CONFIG_BLOB();
            // configSize covers only the fixed header; the certificate records and the inner blob
            // are appended after it and are not part of this struct.
            int configSize = Marshal.SizeOf(typeof(FAST_CONFIG_BLOB));

            // 43 is the EAP type number assigned to EAP-FAST.
            config.eapTypeId = 43;
            config.szOuterIdentity = _schemaContext.GetOuterTunnelIdentity();
            // An empty outer identity switches off use of the outer identity.
            config.bUseOuterIdentity = _schemaContext.GetOuterTunnelIdentity().Length == 0 ? false : true;
            config.eAuthMode = ConvertAuthMode();
            config.eCredentialsSource = ConvertCredentialsSource(innerEapType, config.eAuthMode);
            // bool.Parse and int.Parse throw on text that is not a valid boolean or integer, so
            // these context values must be set before this runs.
            config.bUsePac = bool.Parse(_schemaContext.GetUsePac());
            config.bAutomaticPacProv = true;
            config.bAllowServerUnauthenticatedProv = _schemaContext.GetProvisioningServerAuthType().Equals("ServerUnauthenticated", StringComparison.OrdinalIgnoreCase);
            config.bFastReconnect = bool.Parse(_schemaContext.GetFastReconnect());
            config.awszServerNames = _schemaContext.GetServerNames();
            config.IsServerValidationEnabled = bool.Parse(_schemaContext.GetVerifyServerCertificate());
            // The CA count also decides how many values GetServerCertsHexString pulls from the
            // category, so it has to be read before that call.
            config.dwNumberOfCAs = int.Parse(_schemaContext.GetCategoryValuesCount("TrustedCACertificates"));

            string certsHexString = GetServerCertsHexString(config.dwNumberOfCAs);
            // Hex uses two characters per byte, so halving gives a byte count. For example, two
            // CAs at 24 bytes each give 96 hex characters, so cas is 48.
            int cas = certsHexString.Length / 2;

            // The header sits at offset 0, the certificate records start right after it, and the
            // inner blob follows them. With a header of H bytes and the 48 bytes above, the inner
            // method offset is H + 48 and the total size is H + 48 + 16 for the MSCHAPv2 blob.
            config.dwCertHashInfoOffset = configSize;
            config.dwInnerEapMethodType = (int)innerEapType;
            config.dwInnerMethodConfigDataSize = innerMethodBlob.Length / 2;
            config.dwInnerMethodConfigOffset = config.dwCertHashInfoOffset + cas;
            config.dwConnDataBlobSize = configSize + config.dwInnerMethodConfigDataSize + cas;

            return ConvertBlobToHexString(config, configSize) + certsHexString + innerMethodBlob;
        }

        /* Instead of using an SDDL, a Blob which contains the CertHashInfo is used. */

        private string GetServerCertsHexString(int numberOfCAs)
        {
            // Each record marshals as a 4-byte hash length followed by 20 inline hash bytes, 24
            // bytes in all.
            int configSize = Marshal.SizeOf(typeof(CertHashInfo));

            StringBuilder result = new StringBuilder(numberOfCAs * configSize);
            for (int i = 0; i < numberOfCAs; i++)
            {
                CertHashInfo certHashInfo;
                certHashInfo = new CertHashInfo();
                certHashInfo.dwCertHashSize = 20;
                certHashInfo.hash = new byte[certHashInfo.dwCertHashSize];
                // Values are consumed in sequence, one per CA. Each must hold at least 40 hex
                // characters, two per hash byte, or Substring or byte.Parse throws. For example, a
                // value starting "a1" gives hash[0] = 0xa1.
                string oneCert = _schemaContext.GetCategoryNextValue();
                for (int j = 0; j < certHashInfo.dwCertHashSize; j++)
                {
                    certHashInfo.hash[j] = byte.Parse(oneCert.Substring(j * 2, 2), System.Globalization.NumberStyles.HexNumber);
                }

                result.Append(ConvertBlobToHexString(certHashInfo, configSize));
            }

            return result.ToString();
        }

        /// <summary>
        /// Allocates exactly size bytes of unmanaged memory, marshals the struct into it, copies
        /// those bytes back and formats each one as two lowercase hex digits, so 10 becomes "0a".
        /// The memory is freed in finally even if marshalling throws, and size must equal the
        /// struct's marshalled size.
        /// </summary>
        private string ConvertBlobToHexString(object blob, int size)
        {
            IntPtr nativeBlob = IntPtr.Zero;
            string strBlob = string.Empty;

            try
            {
                nativeBlob = Marshal.AllocHGlobal(size);
                // false because the block is freshly allocated and holds no earlier structure to
                // release.
                Marshal.StructureToPtr(blob, nativeBlob, false);
                byte[] intArray = new byte[size];
                Marshal.Copy(nativeBlob, intArray, 0, size);

                StringBuilder builder = new StringBuilder(intArray.Length * 2);

                foreach (byte oneByte in intArray)
                {
                    builder.AppendFormat("{0:x2}", oneByte);
                }

                strBlob = builder.ToString();
            }
            finally
            {
                if (nativeBlob != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(nativeBlob);
                }
            }
            return strBlob;
        }

        /// <summary>
        /// Only the exact, case-sensitive string "machine" selects machine mode; any other value,
        /// including a different case, yields user mode, so AM_Undefined is never returned.
        /// </summary>
        private EnumAuthMode ConvertAuthMode()
        {
            EnumAuthMode authMode = EnumAuthMode.AM_Undefined;

            if ("machine" == _schemaContext.GetAuthMode())
            {
                authMode = EnumAuthMode.AM_Machine;
            }
            else
            {
                authMode = EnumAuthMode.AM_User;
            }

            return authMode;
        }

        /// <summary>
        /// Machine mode always maps to CS_Machine. In user mode the default is CS_User. It becomes
        /// CS_SmartCard for TLS when the certificate location is "SmartCard", and CS_WindowsLogon
        /// for MSCHAPv2 when the Windows logon flag is "true", both compared ignoring case.
        /// </summary>
        private EnumCredentialsSource ConvertCredentialsSource(CampusConnectionHelper._EAP_METHOD_TYPE eapType, EnumAuthMode authMode)
        {
            EnumCredentialsSource credentialsSource = EnumCredentialsSource.CS_Undefined;

            if (authMode == EnumAuthMode.AM_User)
            {
                credentialsSource = EnumCredentialsSource.CS_User;

                switch (eapType)
                {
                    case CampusConnectionHelper._EAP_METHOD_TYPE.TLS:
                        {
                            if (_schemaContext.GetCertLocation().Equals("SmartCard", StringComparison.OrdinalIgnoreCase))
                            {
                                credentialsSource = EnumCredentialsSource.CS_SmartCard;
                            }
                            break;
                        }
                    case CampusConnectionHelper._EAP_METHOD_TYPE.MSCHAPV2:
                        {
                            if (_schemaContext.GetWindowsLogonCreds().Equals("true", StringComparison.OrdinalIgnoreCase))
                            {
                                credentialsSource = EnumCredentialsSource.CS_WindowsLogon;
                            }
                            break;
                        }
                }
            }
            else
            {
                credentialsSource = EnumCredentialsSource.CS_Machine;
            }

            return credentialsSource;
        }

        /*MSCHAPv2 and FAST */
        private enum EnumAuthMode
        {
            /// <summary>
            /// The ordinal values of these members are written into the blobs as integers
            /// (Undefined 0, User 1, Machine 2), so the member order defines the encoded values.
            /// </summary>
            AM_Undefined,
            AM_User,
            AM_Machine,
        } ;

        /*MSCHAPv2 and FAST */
        private enum EnumCredentialsSource
        {
            /// <summary>
            /// The ordinals 0 through 5 are written into the blobs, so reordering these members
            /// changes the encoded values.
            /// </summary>
            CS_Undefined,
            CS_User,
            CS_Machine,
            CS_WindowsLogon,
            CS_CertificateStore,
            CS_SmartCard
        } ;

        /// <summary>
        /// Sequential layout makes field order the byte order of the header. Each I1 bool takes one
        /// byte, and the two strings are inline UTF-16 buffers of 257 and 500 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct FAST_CONFIG_BLOB
        {
            public Int32 dwConnDataBlobSize;

            public UInt32 eapTypeId;

            [MarshalAs(UnmanagedType.I1)]
            public bool bFastReconnect;

            [MarshalAs(UnmanagedType.I1)]
            public bool bUsePac;

            [MarshalAs(UnmanagedType.I1)]
            public bool bAutomaticPacProv;

            [MarshalAs(UnmanagedType.I1)]
            public bool bAllowServerUnauthenticatedProv;

            [MarshalAs(UnmanagedType.I1)]
            public bool IsServerValidationEnabled;

            public EapConfigBlobCreator.EnumAuthMode eAuthMode;

            public EnumCredentialsSource eCredentialsSource;

            public Int32 dwInnerEapMethodType;

            [MarshalAs(UnmanagedType.I1)]
            public bool bUseOuterIdentity;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            public string szOuterIdentity;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 500)]
            public string awszServerNames;

            public Int32 dwNumberOfCAs;

            public Int32 dwCertHashInfoOffset;

            public Int32 dwInnerMethodConfigDataSize;

            public Int32 dwInnerMethodConfigOffset;
        }

        /// <summary>
        /// Marshals as a 4-byte size followed by 20 inline bytes; GetServerCertsHexString always
        /// fills hash with exactly 20 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CertHashInfo
        {
            public UInt32 dwCertHashSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20, ArraySubType = UnmanagedType.I1)]
            public byte[] hash;
        }

        /// <summary>
        /// Four 4-byte fields, 16 bytes when marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct MSCHAPV2_CONFIG_BLOB
        {
            public Int32 dwConnDataBlobSize;

            public Int32 eapTypeId;

            public EnumAuthMode eAuthMode;

            public EnumCredentialsSource eCredentialsSource;
        }
    }
}
