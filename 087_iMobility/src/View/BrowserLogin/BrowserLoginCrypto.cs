/*
 * Reversible protection for browser-login strings. Encrypt runs UTF-8 text through a Rijndael
 * encryptor built from two fixed class-level arrays and returns Base64, and Decrypt reverses those
 * steps. RijndaelManaged defaults apply: 128-bit blocks, CBC mode and PKCS7 padding. Both methods
 * catch every exception and return an empty string on failure, so callers cannot tell a failed
 * decryption from an empty plaintext.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace iMobility.View.BrowserLogin
{
    public class BrowserLoginCrypto
    {
        #region Class Constants

        /// <summary>
        /// CK is passed as the key and EV as the IV in both methods; changing either makes text
        /// stored earlier impossible to decrypt.
        /// </summary>
        private static readonly byte[] EV = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static readonly byte[] CK = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        #endregion

        #region Encrypt Method

        public static string Encrypt(string clearText)
        {
            string encryptedBase64 = string.Empty;

            MemoryStream ms = null;
            CryptoStream cs = null;

            RijndaelManaged rm = new RijndaelManaged();

            try
            {
                try
                {
                    // With PKCS7 padding the output grows to the next full 16-byte block. For
                    // example, 5 UTF-8 bytes become 16 bytes, or 24 Base64 characters, and exactly
                    // 16 bytes become 32 bytes, or 44 characters.
                    ICryptoTransform encryptor = rm.CreateEncryptor(CK, EV);

                    ms = new MemoryStream();
                    cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);

                    byte[] clearBytes = System.Text.Encoding.UTF8.GetBytes(clearText);
                    cs.Write(clearBytes, 0, clearBytes.Length);
                    // FlushFinalBlock writes the padded last block; without it the ciphertext
                    // would be cut short.
                    cs.FlushFinalBlock();
                }
                finally
                {
                    if (cs != null)
                        cs.Close();
                    if (ms != null)
                    {
                        ms.Close();
                        // MemoryStream.ToArray still works after Close, so the bytes are collected
                        // in finally, once the streams are closed.
                        encryptedBase64 = Convert.ToBase64String(ms.ToArray());
                    }
                    if (rm != null)
                        rm.Clear();
                }
            }
            catch
            {
            }
            return encryptedBase64;
        }

        #endregion

        #region Decrypt Method

        public static string Decrypt(string encryptedText)
        {
            string clearText = string.Empty;

            RijndaelManaged rm = new RijndaelManaged();
            MemoryStream ms = null;
            CryptoStream cs = null;

            try
            {
                try
                {
                    ICryptoTransform decryptor = rm.CreateDecryptor(CK, EV);

                    ms = new MemoryStream();
                    cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write);

                    // Bad Base64 throws here, and a wrong key or damaged data throws at
                    // FlushFinalBlock; the outer catch swallows both.
                    byte[] data = Convert.FromBase64String(encryptedText);
                    cs.Write(data, 0, data.Length);
                    cs.FlushFinalBlock();
                }
                finally
                {
                    if (rm != null)
                        rm.Clear();
                    if (cs != null)
                        cs.Close();
                    if (ms != null)
                    {
                        ms.Close();
                        // The decrypted bytes are read back as UTF-8, matching how Encrypt
                        // produced them.
                        clearText = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
            }
            catch
            {
            }
            return clearText;
        }

        #endregion
    }
}
