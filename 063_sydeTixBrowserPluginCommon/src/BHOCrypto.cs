/*
 * Encrypts and decrypts strings with RijndaelManaged, using the class's fixed key and IV, so text
 * produced by Encrypt can be read back by Decrypt. Encrypt turns UTF-8 bytes into Base64
 * ciphertext, and Decrypt reverses the steps. Both push data through a CryptoStream that writes
 * into a MemoryStream. The result is filled in only in a finally block from that memory stream.
 * Both methods catch all exceptions instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace sydeTix.BrowserPluginCommon
{
    public class BHOCrypto
    {
        #region Private Constants
        // encryption IV and key
        private static readonly byte[] EV = {0x00, 0x00, 0x00, 0x00, 0x00,
                     0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// CK is passed as the key and EV as the IV to both CreateEncryptor and CreateDecryptor.
        /// Their 16 bytes give a 128-bit key and match the default 128-bit block size. Both must
        /// stay unchanged, or text encrypted earlier can no longer be decrypted.
        /// </summary>
        private static readonly byte[] CK = {0x00, 0x00, 0x00, 0x00, 0x00,
                     0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        #endregion

        /// <summary>
        /// Encrypt a string using RijndaelManaged algo
        /// </summary>
        public static string Encrypt(string clearText)
        {
            // clear text needs to be encrypted
            string encryptedText = String.Empty;

            MemoryStream memStream = null;
            CryptoStream crptStream = null;

            // init algorithm object
            RijndaelManaged algo = new RijndaelManaged();
            try
            {
                try
                {
                    // create encryptor
                    ICryptoTransform transform = algo.CreateEncryptor(BHOCrypto.CK, BHOCrypto.EV);
                    // create the crypto stream
                    memStream = new MemoryStream();
                    crptStream = new CryptoStream(memStream, transform, CryptoStreamMode.Write);

                    // encrypt
                    byte[] clearByteArray = Encoding.UTF8.GetBytes(clearText);
                    crptStream.Write(clearByteArray, 0, clearByteArray.Length);
                    // FlushFinalBlock pads and writes the last block, using the default PKCS7
                    // padding. Without it the ciphertext would lack its final block.
                    crptStream.FlushFinalBlock();
                }
                finally
                {
                    if (null != crptStream) crptStream.Close();

                    if (null != memStream)
                    {
                        memStream.Close();
                        // MemoryStream.ToArray still returns the contents after Close. The bytes
                        // are therefore read only after the CryptoStream has been closed and has
                        // written everything.
                        encryptedText = Convert.ToBase64String(memStream.ToArray());
                    }

                    if (null != algo) algo.Clear();
                }
            }
            catch ( Exception ) 
            { 
                  // ignore, encryptedText set to empty upon initation
            }

            return encryptedText;
        }

        /// <summary>
        /// decrypt the cipherText using RijndaelManaged algo
        /// </summary>
        public static string Decrypt(string encryptedText)
        {
            // decrypted or clear text
            string clearText = String.Empty;

            // init algorithm object
            RijndaelManaged algo = new RijndaelManaged();
            MemoryStream memStream = null;
            CryptoStream crptStream = null;

            // The inner try/finally reads the memory stream and clears the algorithm even when
            // decryption throws; the outer catch then discards the exception.
            try
            {
                try
                {
                    // create decryptor
                    ICryptoTransform transform = algo.CreateDecryptor(BHOCrypto.CK, BHOCrypto.EV);
                    memStream = new MemoryStream();
                    crptStream = new CryptoStream(memStream, transform, CryptoStreamMode.Write);

                    // decrypt
                    byte[] encryptedByteArray = Convert.FromBase64String(encryptedText);
                    // Convert.FromBase64String above throws on text that is not Base64, and that
                    // exception ends in the outer catch.
                    crptStream.Write(encryptedByteArray, 0, encryptedByteArray.Length);
                    // FlushFinalBlock decrypts the last block and removes the padding. A different
                    // key or damaged ciphertext typically throws a CryptographicException here.
                    crptStream.FlushFinalBlock();
                }
                finally
                {
                    // clear all objects used
                    if (null != algo) algo.Clear();
                    if (null != crptStream) crptStream.Close();

                    if (null != memStream)
                    {
                        memStream.Close();
                        // Decoded as UTF-8 to mirror the encoding that Encrypt uses.
                        clearText = Encoding.UTF8.GetString(memStream.ToArray());
                    }
                }
            }
            catch (Exception)
            {
                // ignore, clearText set to empty upon initiation
            }
            return clearText;
        }
    }
}
