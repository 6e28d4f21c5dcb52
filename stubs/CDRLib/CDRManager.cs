// Stand-in for sydeTixCDRLib_DotNet (sydeTix.CDRLib), the client's credential data repository
// library, which is not in the tree. Only the member the engine calls: Remote, the service's
// public key, from a key pair made once per process.
using System.Security.Cryptography;

namespace sydeTix.CDRLib
{
    public class CDRManager
    {
        private static readonly CDRManager _instance = new CDRManager();
        private readonly byte[] _remote;

        private CDRManager()
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                _remote = rsa.ExportCspBlob(false);
            }
        }

        public static CDRManager CDRManagerInstance
        {
            get { return _instance; }
        }

        public byte[] Remote
        {
            get { return _remote; }
        }
    }
}
