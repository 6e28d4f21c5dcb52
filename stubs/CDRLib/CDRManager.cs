// Stand-in for sydeTixCDRLib_DotNet (sydeTix.CDRLib), the client's credential data repository
// library, which is not in the tree. Only the members the engine and the UI call: Remote, this
// process's public key, from a key pair made once per process; GetRemoteData encrypts a secret for
// the holder of a public key, GetLocalData decrypts one sent to this process.
using System;
using System.Security.Cryptography;
using System.Text;

namespace sydeTix.CDRLib
{
    public class CDRManager
    {
        private static readonly CDRManager _instance = new CDRManager();
        private readonly RSACryptoServiceProvider _rsa = new RSACryptoServiceProvider(2048);
        private readonly byte[] _remote;

        private CDRManager()
        {
            _remote = _rsa.ExportCspBlob(false);
        }

        public static CDRManager CDRManagerInstance
        {
            get { return _instance; }
        }

        public byte[] Remote
        {
            get { return _remote; }
        }

        /// <summary>
        /// The data encrypted (RSA, OAEP) for the holder of publicKey (a CSP key blob), base64.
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
        /// Data GetRemoteData encrypted for this process's key, decrypted; a CryptographicException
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
