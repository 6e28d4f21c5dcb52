/*
 * Performs ECDH key agreement on P-521 and AES encryption through Windows CNG. The steps run in
 * order: GenerateECCDHClientKeyPair creates the client key and its public blob,
 * GenerateECCDHSymmetricKey combines that key with the peer's public blob into key material, and
 * AES256_Encrypt encrypts a UTF-8 message with that material and a fresh IV. Each method logs bad
 * input or exceptions and leaves its out values null instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using sydeTix.Logger;

namespace sydeTix.RTNProtocolAgent
{
    public class RTNCryptoMsftCSP
    {
        private readonly IAppLog log = new AppLog("", true);
        
        public void AES256_Encrypt(byte[] clientSymmKey, string secretMessage,  out byte[] IV, out byte[] encryptedMessage)
        {
             encryptedMessage = null;
             IV               = null;

            if (clientSymmKey == null) {
                log.Info("Error: Client Symmetric key key cannot be null.");  
                return;  
            }

            if (string.IsNullOrEmpty(secretMessage)) {
                log.Info("Error: secretMessage is null or empty. Nothing to encrypt");  
                return;  
            }   

            try
            {
                // A new provider makes its own random IV, which is returned for the receiver. The
                // key length sets the AES size, and the mode and padding stay at the provider
                // defaults.
                using (Aes aesAlg = new AesCryptoServiceProvider())
                {
                    aesAlg.Key = clientSymmKey;
                    IV         = aesAlg.IV;

                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (var csEncrypt = new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            var plainByteText = Encoding.UTF8.GetBytes(secretMessage);
                            csEncrypt.Write(plainByteText, 0, plainByteText.Length);
                            // Closing flushes the final padded block into the memory stream.
                            // Reading the stream before this would miss that block.
                            csEncrypt.Close(); 
                            encryptedMessage = msEncrypt.ToArray();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                log.Info("Exception {0}", exception.Message);
            }           
        }

        public void GenerateECCDHSymmetricKey(CngKey clientKey, byte[] rtnServerPublicKey, out byte[] clientSymmKey)
        {
            clientSymmKey = null;

            if (clientKey == null) {
                log.Info("Error: CngKey client key cannot be null. Call GenerateECCDHClientKeyPair first");  
                return;  
            }

            if (rtnServerPublicKey == null) {
                log.Info("Error: RTNserver public key is null ");  
                return;  
            }   
            
            try
            {
                using (var ecc = new ECDiffieHellmanCng(clientKey))
                {
                    using (var rtnServerPubKey = CngKey.Import(rtnServerPublicKey, CngKeyBlobFormat.EccPublicBlob))
                    {
                        // With the default key derivation, this is the SHA-256 hash of the shared
                        // secret: 32 bytes, the size AES256_Encrypt needs for AES-256.
                        clientSymmKey = ecc.DeriveKeyMaterial(rtnServerPubKey);
                    }
                }
            }
            catch (Exception exception)
            {
                log.Info("Exception {0}", exception.Message);
            }            
        }

        public void GenerateECCDHClientKeyPair(out CngKey clientKey, out byte[] clientPubKeyBlob)
        {
            clientKey        = null;
            clientPubKeyBlob = null;

            try
            {
                // The private key stays inside the CngKey. Only the public part is exported, as a
                // CNG ECC public blob, the same format GenerateECCDHSymmetricKey imports from the
                // peer.
                clientKey        = CngKey.Create(CngAlgorithm.ECDiffieHellmanP521);
                clientPubKeyBlob = clientKey.Export(CngKeyBlobFormat.EccPublicBlob); 
            }
            catch (Exception exception)
            {
                log.Info("Exception {0}", exception.Message);
            }          
        }           
    }
}
