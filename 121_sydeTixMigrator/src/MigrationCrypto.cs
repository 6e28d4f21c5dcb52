/*
 * Exposes a native string decryption routine from the migration crypto library, which returns an
 * unmanaged pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace sydeTix.Migrator
{
    public class MigrationCrypto
    {
        [DllImport(Constants.MigrationCryptoDLL)]
        public static extern IntPtr sydeTixDecryptString([In]Char[] src, [In]Int32 src_len,[In]Char[] secret, bool mcFlag, bool logonFlag);
    }
}
