using System;
using System.Security.Cryptography;
using System.Text;

namespace sydeTix.CDRLib
{
    /// <summary>
    /// The credential data repository of a process (the engine service, the client): secrets cross
    /// between processes encrypted for the receiver's public key (RSA, OAEP) and are read back with
    /// this process's own private key, made once per process.
    /// </summary>
    public class CDRManager
    {
        private static readonly CDRManager _instance = new CDRManager();
        private readonly RSACryptoServiceProvider _rsa = new RSACryptoServiceProvider(2048);

        private CDRManager()
        {
        }

        public static CDRManager CDRManagerInstance
        {
            get { return _instance; }
        }

        /// <summary>
        /// This process's public key (CSP blob), which the other side encrypts for.
        /// </summary>
        public byte[] Remote
        {
            get { return _rsa.ExportCspBlob(false); }
        }

        /// <summary>
        /// Encrypts data for the holder of publicKey; the result is Base64 text.
        /// </summary>
        public string GetRemoteData(byte[] publicKey, string data)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportCspBlob(publicKey);
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(data), true));
            }
        }

        /// <summary>
        /// Decrypts data that was encrypted for this process's public key; a CryptographicException
        /// when it was meant for another key.
        /// </summary>
        public string GetLocalData(string data)
        {
            lock (_rsa)
            {
                return Encoding.UTF8.GetString(_rsa.Decrypt(Convert.FromBase64String(data), true));
            }
        }
    }
}
