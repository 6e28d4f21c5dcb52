/*
 * Encrypts and decrypts strings with AES in CBC mode through BouncyCastle, using the text encoding
 * given to the constructor. Encrypt encodes the text, draws a random 16-byte IV, encrypts with
 * padding, then returns lowercase hex of the IV followed by the ciphertext. Decrypt hex-decodes
 * with RTNCryptoBouncyCastleCSP.ToByteArray, drops an IV-length prefix and decrypts with the IV
 * the caller passes in. Each operation builds a new cipher into _cipher, replacing the one from
 * the previous call.
 */
using System;
using System.Text;
using sydeTix.Logger;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Security;

namespace sydeTix.RTNProtocolAgent
{
    public class BCEngine
    {
        private readonly Encoding _encoding;
        private readonly IAppLog log = new AppLog("", true);
        private PaddedBufferedBlockCipher _cipher;

        public BCEngine(Encoding encoding)
        {
            _encoding = encoding;
        }

        public string Encrypt( string plain, byte[] key, out byte[] iv)
        {
            var plainBytes = _encoding.GetBytes(plain);

            // 16 bytes is the AES block size, which CBC needs as the IV length.
            iv = GenerateIV(16);

            var cipher = BouncyCastleCrypto(true, plainBytes, key, iv); 

            // IV and Cipher
            var results = new byte[iv.Length + cipher.Length];
            // The output is the IV followed by the ciphertext. For example, a 5-byte plaintext
            // pads to one 16-byte block, giving 32 bytes and 64 hex characters.
            iv.CopyTo(results, 0);
            cipher.CopyTo(results, iv.Length);

            // Convert to Hex.
            var str = new StringBuilder(results.Length * 2);
            foreach (var b in results)
                str.AppendFormat("{0:x2}", b);

            return str.ToString();
        }
        
        public string Decrypt(string cipher, byte[] key, byte[] IV)
        {
            // Convert from Hex.
            var raw = RTNCryptoBouncyCastleCSP.ToByteArray(cipher);

            // Skip the IV prefix.
            var cipherBytes = new byte[raw.Length - IV.Length];
            // The prefix length comes from IV.Length, so the IV passed in must be as long as the
            // one the ciphertext was prefixed with. The prefix bytes themselves are never read.
            Array.Copy(raw, IV.Length, cipherBytes, 0, cipherBytes.Length);
            var plainBytes = BouncyCastleCrypto(false, cipherBytes, key, IV);

            return _encoding.GetString(plainBytes);
        }

        private byte[] PadBuffer(byte[] input, int cipherBlkSize)
        {
            var paddedSize = cipherBlkSize - (input.Length % cipherBlkSize);
            var tmpBuf = new byte[paddedSize + input.Length];

            // copy input str into buffer
            input.CopyTo(tmpBuf, 0);

            // pad the entire input with a 1
            tmpBuf[input.Length] = 0x80;

            return tmpBuf;
        }

        private byte[] GenerateIV(int blockSize)
        {
            var iv = new byte[blockSize];
            var rand = new SecureRandom();
            rand.NextBytes(iv);

            return iv;
        }
       
        private byte[] BouncyCastleCrypto(bool forEncrypt, byte[] input, byte[] keyBytes, byte[] iv )
        {
            try
            {               
                _cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new AesEngine()));
                var key = new KeyParameter(keyBytes);

                // The key length picks the AES variant (16, 24 or 32 bytes). The padded buffered
                // cipher adds padding in DoFinal when encrypting and strips it when decrypting.
                _cipher.Init(forEncrypt, new ParametersWithIV(key, iv));
                
                return _cipher.DoFinal(input);
            }
            catch (CryptoException ex)
            {
                // Rethrows as a new CryptoException that carries only the original message text.
                throw new CryptoException(ex.Message);
            }
        }
    }
}
