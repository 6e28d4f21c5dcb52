using System;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Checksum;

namespace sydeTix.UpdateAgent.Plugin
{
    /// <summary>
    /// CRC-32 as a hash algorithm (SharpZipLib's CRC); the hash is the checksum's four bytes in
    /// machine order.
    /// </summary>
    public class CRC32 : HashAlgorithm
    {
        private readonly Crc32 _crc = new Crc32();

        public CRC32()
        {
            HashSizeValue = 32;
        }

        public override void Initialize()
        {
            _crc.Reset();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            _crc.Update(new ArraySegment<byte>(array, ibStart, cbSize));
        }

        protected override byte[] HashFinal()
        {
            return BitConverter.GetBytes((uint)_crc.Value);
        }
    }
}
