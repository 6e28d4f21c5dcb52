/*
 * Encrypts and decrypts strings with Rijndael using static key and IV arrays, returning Base64
 * text, and can first wrap the text in two DataProtection layers. Encrypt applies EncryptEx with
 * false and then true before Rijndael. Decrypt undoes Rijndael and then calls DecryptEx with true
 * and then false, so the layers come off in reverse order. Both sides must pass the same
 * tieMachineAndUser value. Any exception in the Rijndael step is swallowed and yields an empty
 * string.
 */
#region Namespace Inclusions

using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

#endregion

namespace sydeTix.galroLor
{
    public static class KeyCrypto
    {
        /// <summary>
        /// Private static members
        /// </summary>
        private static readonly byte[] EV = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// With 16-byte arrays, RijndaelManaged uses a 128-bit key with its default 128-bit block,
        /// CBC mode and PKCS7 padding.
        /// </summary>
        private static readonly byte[] CK = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public static string Encrypt(string clearText, bool tieMachineAndUser = false)
        {
            string encryptedText = string.Empty;

            string local = string.Empty;

            if (tieMachineAndUser)
            {
                // Each layer's output becomes the next input, so local is cleared before it is
                // reused as the ref target.
                DataProtection.EncryptEx(clearText, ref local, false);

                clearText = local;
                local = string.Empty;

                DataProtection.EncryptEx(clearText, ref local, true);

                clearText = local;
                local = string.Empty;
            }

            try
            {
                using (RijndaelManaged rm = new RijndaelManaged())
                using (ICryptoTransform encryptor = rm.CreateEncryptor(CK, EV))
                using (MemoryStream msEncrypt = new MemoryStream())
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    // A null clearText throws here and is caught, so Encrypt returns an empty
                    // string.
                    byte[] clearBytes = UTF8Encoding.UTF8.GetBytes(clearText);
                    csEncrypt.Write(clearBytes, 0, clearBytes.Length);
                    csEncrypt.FlushFinalBlock();
                    encryptedText = Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
            catch { }

            return encryptedText;
        }

        public static string Decrypt(string encryptedText, bool tieMachineAndUser = false)
        {
            string clearText = string.Empty;

            string local = string.Empty;

            if (!string.IsNullOrEmpty(encryptedText))
            {
                try
                {
                    using (RijndaelManaged rm = new RijndaelManaged())
                    using (ICryptoTransform decryptor = rm.CreateDecryptor(CK, EV))
                    using (MemoryStream msEncrypt = new MemoryStream())
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, decryptor, CryptoStreamMode.Write))
                    {
                        // Invalid Base64 or a padding mismatch throws here and leaves clearText
                        // empty.
                        byte[] bytes = Convert.FromBase64String(encryptedText);
                        csEncrypt.Write(bytes, 0, bytes.Length);
                        csEncrypt.FlushFinalBlock();
                        clearText = UTF8Encoding.UTF8.GetString(msEncrypt.ToArray());
                    }
                }
                catch { }
            }

            // This runs even when the Rijndael step failed or the input was empty, so DecryptEx
            // then receives an empty string.
            if (tieMachineAndUser)
            {
                encryptedText = clearText;

                DataProtection.DecryptEx(encryptedText, ref local, true);

                encryptedText = local;
                local = string.Empty;

                DataProtection.DecryptEx(encryptedText, ref local, false);

                clearText = local;
            }

            return clearText;
        }
    }
}
