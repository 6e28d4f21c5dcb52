using System;
using System.Runtime.InteropServices;

namespace sydeTix.SensitiveDataStore
{
    /// <summary>
    /// The secure PAP (iSEEL) encryption of the native ip_spap.dll, which ships beside the
    /// client's assemblies. The returned strings are allocated by the library and released with
    /// ip_secure_pap_free.
    /// </summary>
    internal static class SPAPInterop
    {
        private const string SPAPLibrary = "ip_spap.dll";

        /// <summary>
        /// Encrypts password with the algorithm and public key for the dialer id and counter.
        /// The random and encryption points go in and come back through pRandPoint and pEncPt;
        /// the result is the encrypted password, or null with the failure in rcode.
        /// </summary>
        [DllImport(SPAPLibrary, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ip_secure_pap_encrypt(string algorithm, string publicKey, string password,
            string dialerId, string dialerCounter, ref IntPtr pRandPoint, ref IntPtr pEncPt, ref int rcode);

        [DllImport(SPAPLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ip_secure_pap_free(IntPtr memory);
    }
}
