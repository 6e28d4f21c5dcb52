/*
 * Wraps Bouncy Castle for three jobs: making an RSA key pair as Base64 text, RSA-decrypting with
 * that private key text, and AES-decrypting data with a raw key. The private key string from
 * GetRSAKeyPair is DER-encoded PKCS#8, the same form RsaDecrypt parses, while the public key is a
 * DER SubjectPublicKeyInfo.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace sydeTix.galroLor
{
    public static class BouncyCastleCrypto
    {
        
        public static void GetRSAKeyPair(out string privateKey, out string publicKey)
        {
            var rsaKeyGenerator = new RsaKeyPairGenerator();

            // With 2048-bit keys, RsaDecrypt handles one ciphertext block of at most 256 bytes per
            // call.
            rsaKeyGenerator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));


            var keyPair = rsaKeyGenerator.GenerateKeyPair();

            var privateKeyInfo = PrivateKeyInfoFactory.CreatePrivateKeyInfo(keyPair.Private);

            byte[] pkcs8 = privateKeyInfo.ToAsn1Object().GetDerEncoded();

            privateKey = Convert.ToBase64String(pkcs8);


            var publicKeyInfo = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keyPair.Public);

            byte[] der = publicKeyInfo.GetEncoded();

            publicKey = Convert.ToBase64String(der);
        }

        public static byte[] RsaDecrypt(string privateKeyStr, byte[] encryptedBytes)
        {
            IAsymmetricBlockCipher cipher = new RsaEngine();
            // PKCS#1 v1.5 padding is removed during decryption, and a block with bad padding makes
            // ProcessBlock throw.
            cipher = new Pkcs1Encoding(cipher);

            var keyParam = (RsaKeyParameters)PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKeyStr));

            cipher.Init(false, keyParam);

            var plaintext = cipher.ProcessBlock(encryptedBytes, 0, encryptedBytes.Length);

            return plaintext;
        }


        public static byte[] AesEcbDecrypt(byte[] keyBytes, byte[] encryptedData)
        {
            // No block mode is wrapped around the engine, so each 16-byte block is decrypted on
            // its own. The padded cipher strips PKCS#7 padding by default. The key must be 16, 24
            // or 32 bytes long.
            var cipher = new PaddedBufferedBlockCipher(new AesEngine());

            var keyParam = new  KeyParameter(keyBytes);

            cipher.Init(false, keyParam);

            var clearBytes = cipher.DoFinal(encryptedData);

            return clearBytes;
        }
    }
}
