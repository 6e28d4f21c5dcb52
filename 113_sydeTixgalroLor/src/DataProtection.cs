/*
 * Wraps Windows data protection calls from Crypt32 and Advapi32. EncryptEx turns a string into
 * UTF-16 bytes, protects them with CryptProtectData and returns Base64 text, and DecryptEx
 * reverses each step with CryptUnprotectData. Both copy their input into unmanaged DATA_BLOB
 * buffers from AllocHGlobal, pass an empty entropy blob and a prompt structure that shows no UI,
 * and in finally free their own buffers with FreeHGlobal and the system-allocated output with
 * LocalFree. EncryptBytes_XP pads a byte array to a 16-byte multiple and encrypts it in place with
 * RtlEncryptMemory, only on systems older than Vista. Errors raised inside their try blocks are
 * logged and reported through the bool result.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    public class DataProtection
    {
        // Constants for CryptProtectData
        // For more information, refer to the MSDN documentation for CryptProtectData and CryptUnprotectData

        // Prevents any user interface from being shown
        private const int CRYPTPROTECT_UI_FORBIDDEN = 0x01;
        // Protects the data for the local machine, so any user on the computer can decrypt it
        private const int CRYPTPROTECT_LOCAL_MACHINE = 0x04;

        /// <summary>
        /// Mirrors the native blob: a byte count followed by a pointer to the bytes. Each blob here
        /// starts zeroed, so the cleanup methods can recognize one that was never allocated by its
        /// null pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DATA_BLOB
        {
            public int cbData;
            public IntPtr pbData;
        }
        // Structure for CryptProtectData with a prompt parameter
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CRYPTPROTECT_PROMPTSTRUCT
        {
            /// <summary>
            /// cbSize must hold the structure's own size, which InitializePrompt sets; the other
            /// fields stay empty because no prompt is shown.
            /// </summary>
            public int cbSize;
            public int dwPromptFlags;
            public IntPtr hwndApp;
            public String szPrompt;
        }

        private static readonly AppLog _log = new AppLog("", true);

        #region Constants

        // Block size required by RtlEncryptMemory
        private const int CRYPTPROTECTMEMORY_BLOCK_SIZE = 16;

        // Only the same process can decrypt the memory
        private const int RTL_ENCRYPT_OPTION_SAME_PROCESS = 0;

        // Any process in the same logon session can decrypt the memory
        private const int RTL_ENCRYPT_OPTION_SAME_LOGON = 2;

        #endregion

        #region DLL Imports

        /// <summary>
        ///     Encrypts data using the operating system.
        /// </summary>
        [DllImport("Crypt32.dll",
             SetLastError = true,
             CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern bool CryptProtectData(
                      ref DATA_BLOB pDataIn,
                      String szDataDescr,
                      ref DATA_BLOB pOptionalEntropy,
                      IntPtr pvReserved,
                      ref CRYPTPROTECT_PROMPTSTRUCT pPromptStruct,
                      Int32 dwFlags,
                      out DATA_BLOB pDataOut);

        /// <summary>
        ///     Decrypts data using the operating system.
        /// </summary>
        [DllImport("Crypt32.dll",
             SetLastError = true,
             CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern bool CryptUnprotectData(
                      ref DATA_BLOB pDataIn,
                      String szDataDescr,
                      ref DATA_BLOB pOptionalEntropy,
                      IntPtr pvReserved,
                      ref CRYPTPROTECT_PROMPTSTRUCT pPromptStruct,
                      Int32 dwFlags,
                      out DATA_BLOB pDataOut);

        /// <summary>
        ///     Encrypts memory using SystemFunction040 (also known as RtlEncryptMemory).
        /// </summary>
        /// <remarks>
        ///     Documentation: http://msdn.microsoft.com/en-us/library/ms867212.aspx
        /// </remarks>
        [DllImport("Advapi32.dll", EntryPoint = "SystemFunction040", SetLastError = true)]
        private static extern int RtlEncryptMemory(IntPtr pDataIn,
                                                   int cbDataIn,
                                                   int dwFlags);

        /// <summary>
        /// Frees memory that the system allocated for an output DATA_BLOB.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int LocalFree(IntPtr hMem);

        #endregion

        #region Helper Methods

        /// <summary>
        /// Initialize the prompt structure.
        /// </summary>
        /// <param name="prompt">Prompt structure to initialize.</param>
        private static void InitializePrompt(ref CRYPTPROTECT_PROMPTSTRUCT prompt)
        {
            // Marshal.SizeOf gives the unmanaged size, which is the one the native call checks;
            // szPrompt is marshaled as a pointer there.
            prompt.cbSize = Marshal.SizeOf(typeof(CRYPTPROTECT_PROMPTSTRUCT));
            prompt.dwPromptFlags = 0;
            prompt.hwndApp = IntPtr.Zero;
            prompt.szPrompt = null;
        }

        /// <summary>
        ///     Initializes a DATA_BLOB structure from a byte array.
        /// </summary>
        private static void InitializeDataBlob(byte[] data, ref DATA_BLOB blob)
        {
            // A null array is treated as empty, giving a blob with a zero count.
            if (data == null)
            {
                data = new byte[0];
            }

            // Use LocalAlloc to allocate memory for the DATA_BLOB:
            blob.pbData = Marshal.AllocHGlobal(data.Length);
            if (blob.pbData == IntPtr.Zero)
                throw new System.Exception("Unable to allocate data buffer for BLOB structure.");

            // Record the length of the buffer:
            blob.cbData = data.Length;

            // Copy the data to the buffer:
            Marshal.Copy(data, 0, blob.pbData, data.Length);
        }

        /// <summary>
        /// UnicodeEncoding is UTF-16 little-endian, and GetBytes adds no byte order mark; for
        /// example, ab becomes 61 00 62 00. DecryptEx decodes with the same encoding, so a round
        /// trip returns the original string.
        /// </summary>
        static UnicodeEncoding _encoding = new UnicodeEncoding();

        internal static byte[] StringToByteArray(string str)
        {
            return _encoding.GetBytes(str);
        }

        internal static string ByteArrayToString(byte[] byteArray)
        {
            return _encoding.GetString(byteArray);
        }

        /// <summary>
        ///     De-allocates the memory in the inputBlob (allocated in unmanaged memory).
        /// </summary>
        /// <param name="blob">Input blob.</param>
        private static void CleanupInitializedDataBlob(ref DATA_BLOB blob)
        {
            // Only for blobs filled by InitializeDataBlob; zeroing the pointer makes a second call
            // do nothing.
            if (blob.pbData != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(blob.pbData);
                blob.pbData = IntPtr.Zero;
            }
        }

        /// <summary>
        /// De-allocates a DATA_BLOB structure.
        /// </summary>
        private static void CleanupOutputDataBlob(ref DATA_BLOB blob)
        {
            // Output blobs are allocated by the system during the protect or unprotect call, so
            // they are released with LocalFree rather than through the Marshal allocator used for
            // the input blobs.
            if (blob.pbData != IntPtr.Zero)
            {
                LocalFree(blob.pbData);
                blob.pbData = IntPtr.Zero;
            }
        }

        #endregion


        /// <summary>
        /// Returns true only when CryptProtectData succeeds; encryptedText is set only then and
        /// keeps its old value on failure. withMachine adds CRYPTPROTECT_LOCAL_MACHINE, which ties
        /// the result to the computer instead of the current user.
        /// </summary>
        public static bool EncryptEx(string clearText, ref string encryptedText, bool withMachine)
        {
            bool success = false;
            DATA_BLOB inputBlob = new DATA_BLOB();
            DATA_BLOB outputBlob = new DATA_BLOB();
            DATA_BLOB entropyBlob = new DATA_BLOB();
            CRYPTPROTECT_PROMPTSTRUCT depPrompt = new CRYPTPROTECT_PROMPTSTRUCT();

            InitializePrompt(ref depPrompt);

            try
            {
                // A null clearText makes GetBytes throw, which the catch below logs, and the
                // method returns false.
                byte[] clearTextBytes = StringToByteArray(clearText);

                InitializeDataBlob(clearTextBytes, ref inputBlob);

                // Seed the encryption with entropy.
                byte[] seedBytes = new byte[0];
                // An empty entropy blob; DecryptEx passes the same empty blob, and protected data
                // can be unprotected only with the entropy it was protected with.
                InitializeDataBlob(seedBytes, ref entropyBlob);

                String noDescription = String.Empty;
                // Example: withMachine true gives 0x01 | 0x04 = 0x05, and false gives 0x01.
                int dwFlags = withMachine ? (CRYPTPROTECT_UI_FORBIDDEN | CRYPTPROTECT_LOCAL_MACHINE) : CRYPTPROTECT_UI_FORBIDDEN;

                // Encrypt the data.
                success = CryptProtectData(ref inputBlob,
                                                   noDescription,
                                                   ref entropyBlob,
                                                   IntPtr.Zero,
                                                   ref depPrompt,
                                                   dwFlags,
                                                   out outputBlob);
                if (false == success)
                {
                    _log.Error("CryptProtectData failed.");
                    // A Win32Exception built without arguments picks up the last Win32 error,
                    // which SetLastError on the import keeps; it is thrown only to reach the
                    // logging catch.
                    throw new Win32Exception();
                }

                // Copy encrypted data to string.
                byte[] outputBytes = new byte[outputBlob.cbData];

                // Copies the ciphertext into managed memory before finally frees the system
                // buffer.
                Marshal.Copy(outputBlob.pbData, outputBytes, 0, outputBlob.cbData);

                encryptedText = Convert.ToBase64String(outputBytes);
                
            }
            catch (Exception ex)
            {
                _log.Error("Encryption exception: {0}", ex);
            }
            finally
            {
                // Each cleanup skips a null pointer, so blobs that were never allocated because an
                // earlier step threw are left alone.
                CleanupInitializedDataBlob(ref inputBlob);
                CleanupInitializedDataBlob(ref entropyBlob);
                CleanupOutputDataBlob(ref outputBlob);
            }

            return success;
        }

        /// <summary>
        /// Mirror of EncryptEx: Base64 text in, UTF-16 string out. clearText is set only on
        /// success; malformed Base64 throws FormatException inside the try, and the method returns
        /// false.
        /// </summary>
        public static bool DecryptEx(string encryptedText, ref string clearText, bool withMachine)
        {
            bool success = false;
            DATA_BLOB inputBlob = new DATA_BLOB();
            DATA_BLOB outputBlob = new DATA_BLOB();
            DATA_BLOB entropyBlob = new DATA_BLOB();
            CRYPTPROTECT_PROMPTSTRUCT depPrompt = new CRYPTPROTECT_PROMPTSTRUCT();

            InitializePrompt(ref depPrompt);

            try
            {
                byte[] encryptedTextBytes = Convert.FromBase64String(encryptedText);
                InitializeDataBlob(encryptedTextBytes, ref inputBlob);

                // Seed the encryption with entropy.
                byte[] seedBytes = new byte[0];
                InitializeDataBlob(seedBytes, ref entropyBlob);

                String noDescription = String.Empty;
                int dwFlags = withMachine ? (CRYPTPROTECT_UI_FORBIDDEN | CRYPTPROTECT_LOCAL_MACHINE) : CRYPTPROTECT_UI_FORBIDDEN;

                // Decrypt the data.
                success = CryptUnprotectData(
                                                 ref inputBlob,
                                                 noDescription,
                                                 ref entropyBlob,
                                                 IntPtr.Zero,
                                                 ref depPrompt,
                                                 dwFlags,
                                                 out outputBlob);

                if (false == success)
                {
                    // Read right after the failed call, before other calls can overwrite the
                    // thread's last error, and wrapped so the log shows the code.
                    int ecode = Marshal.GetLastWin32Error();
                    _log.Info("CryptUnprotectData failed with Win32 error {0}", ecode);
                    throw new Exception("CryptUnprotectData failed.", new Win32Exception(ecode));
                }

                // Copy decrypted data to string.
                byte[] outputBytes = new byte[outputBlob.cbData];
                Marshal.Copy(outputBlob.pbData, outputBytes, 0, outputBlob.cbData);
                clearText = ByteArrayToString(outputBytes);
                
            }
            catch (Exception ex)
            {
                _log.Error("Decryption exception: {0}", ex);
            }
            finally
            {
                CleanupInitializedDataBlob(ref inputBlob);
                CleanupInitializedDataBlob(ref entropyBlob);
                CleanupOutputDataBlob(ref outputBlob);
            }

            return success;
        }

        /// <summary>
        /// Encrypts the array in place with RtlEncryptMemory, replacing it with a longer, padded
        /// buffer. Returns false on Vista or later and whenever the call returns anything other
        /// than 0; a null array throws before the try and reaches the caller.
        /// </summary>
        public static bool EncryptBytes_XP(bool bSameLogon, ref byte[] data)
        {
            if (WinVersion.VistaOrAbove)
            {
                _log.Error("This function is only works on XP OS");
                return false;
            }
            
            int origLen = data.Length;
            // Rounds up to the next multiple of the 16-byte block and always adds at least one
            // byte: 20 gives 20 + 12 = 32, 32 gives 48, and 0 gives 16. The original length is not
            // kept, so a caller has to remember it to strip the padding.
            int EncryptByteLen = origLen + (CRYPTPROTECTMEMORY_BLOCK_SIZE - (origLen % CRYPTPROTECTMEMORY_BLOCK_SIZE));
            bool success = false;
            IntPtr rawDataPtr = IntPtr.Zero;
            try
            {
                rawDataPtr = Marshal.AllocHGlobal(EncryptByteLen);

                if (IntPtr.Zero == rawDataPtr)
                {
                    _log.Error("Memory allocation failed.");
                    throw new Win32Exception();
                }
                Marshal.Copy(data, 0, rawDataPtr, origLen);
                int flags = RTL_ENCRYPT_OPTION_SAME_PROCESS;
                if (bSameLogon)
                    flags = RTL_ENCRYPT_OPTION_SAME_LOGON;

                // Encrypt the data.
                int ret = RtlEncryptMemory(rawDataPtr, EncryptByteLen, flags);

                // The return value is an NTSTATUS, where 0 means success; for any other value data
                // stays unchanged and the method returns false.
                if (0 == ret)
                {
                    data = new byte[EncryptByteLen];
                    Marshal.Copy(rawDataPtr, data, 0, EncryptByteLen);

                    success = true;
                }
                
            }
            catch (Exception ex)
            {
                _log.Error("Encryption exception: {0}", ex);
            }
            finally
            {
                // Frees the buffer on every path once it has been allocated.
                if (IntPtr.Zero != rawDataPtr)
                    Marshal.FreeHGlobal(rawDataPtr);
            }

            return success;
        }
    }
}
