/*
 * Performs a P-521 ECDH key exchange with an HTTP key server and encrypts strings with AES under
 * the agreed key, using BouncyCastle. GetClientPublicXandY must run first: it creates the key pair
 * and stores the curve and the agreement in fields that GenerateECCDHSharedKey reads. XchangeKeys
 * posts the client X and Y as hex and parses the server's X and Y from the reply, and
 * GenerateECCDHSharedKey turns those into a SHA-256 hex key. AESEncryption and AESDecryption
 * hex-decode that key and hand the work to BCEngine. AESDecryption and AESTest let exceptions
 * through, while the other public methods log them and leave empty results.
 */
using sydeTix.Logger;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Math.EC;
using System.Text;
using System.Net;
using System;
using System.IO;

namespace sydeTix.RTNProtocolAgent
{
    public class RTNCryptoBouncyCastleCSP
    {
        private readonly IAppLog _log = new AppLog("", true);
        private const string ECCDH_CURVE = "P-521";
        private const string ECCDH_ALGORITHM      = "ECDH";
        /// <summary>
        /// These are set by GetClientPublicXandY and read by GenerateECCDHSharedKey. They stay null
        /// until a key pair exists, and each new call replaces the key pair used for later
        /// agreements.
        /// </summary>
        private X9ECParameters          ecP       = null; 
        private IBasicAgreement         aKeyAgree = null;
        private ECDomainParameters      ecSpec    = null;

        /// <summary>
        /// The shared key is hex: the 64-character output of GenerateECCDHSharedKey becomes a
        /// 32-byte AES-256 key. The result is hex of the IV plus the ciphertext. Any exception is
        /// logged and an empty string is returned.
        /// </summary>
        public string AESEncryption(string plain, string sharedKey, out byte[] IV)
        {
            IV = null;
            try
            {
                var key = ToByteArray(sharedKey);
                BCEngine obj =new BCEngine(Encoding.UTF8);
                return obj.Encrypt(plain,key,out IV);
            }
            catch(Exception ex)
            {
                _log.Info("Exception {0}",ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Expects the hex produced by AESEncryption and the IV it returned. Nothing is caught
        /// here, so bad hex, a wrong key length or bad padding throw to the caller.
        /// </summary>
        public string AESDecryption(string cipher, string sharedKey, byte[] IV)
        {
           var key = ToByteArray(sharedKey);
           BCEngine obj = new BCEngine(Encoding.UTF8);
           return obj.Decrypt(cipher, key, IV);
        }

        
        /// <summary>
        /// Reads two hex digits per byte in either case, so "0aFF" gives {0x0A, 0xFF}. An odd
        /// length throws on the last Substring, and a non-hex pair throws FormatException.
        /// </summary>
        internal static byte[] ToByteArray(string hexString)
        {
            int l = hexString.Length;
            var b = new byte[l/2];
            for (int i = 0; i < l; i += 2 )
            {
                b[i/2] = Convert.ToByte(hexString.Substring(i,2),16);
            }
            
            return b;
        }

        private void TestBouncyv2()
        {
            string clientX = string.Empty;
            string clientY = string.Empty;
            string serverKey = string.Empty;
            string serverX = string.Empty;
            string serverY = string.Empty;

            GetClientPublicXandY(out clientX, out clientY);
            Console.WriteLine("Client X");
            Console.WriteLine(clientX);
            Console.WriteLine("Client Y");
            Console.WriteLine(clientY);

            string keyXChangeURL = "http://keyserver.example/eccdh";
            string meta = "abcde";
            string seq = "123";

            XchangeKeys(keyXChangeURL, meta, seq, clientX, clientY, out serverX, out serverY);
            
            GenerateECCDHSharedKey(serverX, serverY, out serverKey);
            
            Console.WriteLine(string.Format("Shared Key length {0}", serverKey.Length));
            string plain = "HelloWorld";
            
            
            byte[] iv = null;
            string cipher = AESEncryption(plain, serverKey, out iv);

            var str = new StringBuilder(iv.Length * 2);
            foreach (var b in iv)
                str.AppendFormat("{0:x2}", b);

            Console.WriteLine(string.Format("IV {0}", str.ToString()));


            Console.WriteLine(string.Format("cipherText {0}", cipher));

            AESTest(cipher, meta, seq);

        }

		/// <summary>
		/// Needs GetClientPublicXandY to have run first. Otherwise ecSpec is null, the exception is
		/// logged and sharedKey stays empty. The server's X and Y are hex, parsed as elements of
		/// the curve's prime field to build the peer point.
		/// </summary>
		public void GenerateECCDHSharedKey(string serverX, string serverY , out string sharedKey)
		{
		    sharedKey = string.Empty;

		    try {
		       var c = ecSpec.Curve;

		       ECFieldElement ecX = new FpFieldElement(((FpCurve)c).Q, new Org.BouncyCastle.Math.BigInteger(serverX,16));
		       ECFieldElement ecY = new FpFieldElement(((FpCurve)c).Q, new Org.BouncyCastle.Math.BigInteger(serverY,16));

		       ECPoint ecPoint = new FpPoint(ecP.Curve, ecX, ecY);
		       ECPublicKeyParameters ephPub = new ECPublicKeyParameters(ECCDH_ALGORITHM, ecPoint, SecObjectIdentifiers.SecP521r1);

		        // The agreement value is the x coordinate of the shared point, as a BigInteger.
		        var gx = aKeyAgree.CalculateAgreement(ephPub);

                byte[] gxbytes = gx.ToByteArray();

                // ToByteArray drops leading zero bytes, so the value is left-padded to 66 bytes
                // (521 bits rounded up) to give the hash a fixed-length input. For example, a
                // 65-byte value gets one leading zero.
                if (gxbytes.Length < 66)
                {
                    gxbytes = PadTo66Bytes(gxbytes);
                }

		       // The 32-byte SHA-256 digest is written as 64 lowercase hex characters, the form
		       // AESEncryption takes as its key.
		       IDigest m_hash = new Sha256Digest();
			   byte[] tmpResult = new byte[m_hash.GetDigestSize()];
               m_hash.BlockUpdate(gxbytes, 0, gxbytes.Length);
 			   m_hash.DoFinal(tmpResult, 0);

               var str = new StringBuilder(tmpResult.Length * 2);
               foreach (var b in tmpResult)
                   str.AppendFormat("{0:x2}", b);

			    sharedKey = str.ToString();
		    }
		    catch (Exception ex)
		    {  
		        _log.Info("Exception {0}",ex.Message);  
		    }                    
		}

        /// <summary>
        /// Left-pads with zeros to exactly 66 bytes: a 65-byte input gets one leading zero and is
        /// copied from index 1. A 66-byte input is copied unchanged. A longer input makes offset
        /// negative, so the loop runs past the buffer and throws IndexOutOfRangeException.
        /// </summary>
        private byte[] PadTo66Bytes(byte[] input)
        {
             var offset = 66 - input.Length;

             var tmpBuf = new byte[66]; 

             var index = 0;
             while (index != offset )
             {        
                  tmpBuf[index++] = 0;
             }

            input.CopyTo(tmpBuf,index);
     

            return tmpBuf;
        }
 
        /// <summary>
        /// Creates a fresh P-521 key pair and keeps the curve parameters and an ECDH agreement,
        /// initialised with the private key, in fields. It returns the public point's coordinates
        /// as 132-character hex strings, each from a 66-byte big-endian value. On an exception it
        /// logs and leaves both outputs empty.
        /// </summary>
        public void GetClientPublicXandY(out string clientX, out string clientY)
        {
            clientX = string.Empty;
            clientY = string.Empty;

            try{
                 ecP = NistNamedCurves.GetByName(ECCDH_CURVE); 
			     ecSpec = new ECDomainParameters(ecP.Curve, ecP.G, ecP.N, ecP.H, ecP.GetSeed());
                 ECKeyPairGenerator aKeyPair = new ECKeyPairGenerator();
                 aKeyPair.Init(new ECKeyGenerationParameters(ecSpec, new SecureRandom()));
                 var aPair = aKeyPair.GenerateKeyPair();
                 aKeyAgree = AgreementUtilities.GetBasicAgreement(ECCDH_ALGORITHM);
                 aKeyAgree.Init(aPair.Private);

			     ECPublicKeyParameters aPub            = (ECPublicKeyParameters)aPair.Public; 
                 Org.BouncyCastle.Math.BigInteger xInt = aPub.Q.AffineXCoord.ToBigInteger();
				 var xBcArray                          = xInt.ToByteArray();
                 byte[] arrayX                         = PadTo66Bytes(xBcArray);
        
                 Org.BouncyCastle.Math.BigInteger yInt = aPub.Q.AffineYCoord.ToBigInteger();
                 var yBcArray                          = yInt.ToByteArray();
                 byte[] arrayY                         = PadTo66Bytes(yBcArray);

                
                 var strX = new StringBuilder(arrayX.Length * 2);
                 foreach (var b in arrayX)
                    strX.AppendFormat("{0:x2}", b);
     
                 clientX = strX.ToString();
     
                 var strY = new StringBuilder(arrayY.Length * 2);
                 foreach (var b in arrayY)
                    strY.AppendFormat("{0:x2}", b);
     
                 clientY = strY.ToString();
           }
           catch (Exception ex)
           {  
             _log.Info("Exception {0}", ex);  
           }          
                       
        }

        /// <summary>
        /// Parses a flat reply such as {"X":"00cc","Y":"5002"} by blanking newlines, quotes and
        /// braces, then splitting on commas and colons. Keys match x or y in any case, and other
        /// keys are ignored. Only the text between an item's first and second colon is kept as its
        /// value. An item with no colon throws; the exception is logged, and values already found
        /// are kept.
        /// </summary>
        private void GetServerXandY(string serverResp, out string serverX, out string serverY)
        {
             serverX = string.Empty;
             serverY = string.Empty;

             try   {
               var strX = serverResp;
               //{"X":"00cc34)f8ea..", "Y" : "5002aa0e3f6"}
               strX = strX.Replace('\n',' ');
               strX = strX.Replace('\"',' ');
               strX = strX.Replace('{',' ');
               strX = strX.Replace('}',' ');
                      
               string[] pkeys = strX.TrimStart(' ').TrimEnd(' ').Split(',');
               foreach (var item in pkeys)
               {
                    var split = item.Split(':');
                    string key = split[0].TrimStart(' ').TrimEnd(' ');
                    string val = split[1].TrimStart(' ').TrimEnd(' '); 

                    if (key.ToLower().Equals("x"))
                    {
                        serverX = val;
                    }
                    else if (key.ToLower().Equals("y"))
                    {
                        serverY = val;
                    }
               }
             }
             catch (Exception ex)
             {  
                 _log.Info("Exception {0}", ex);
             }                                            
        }

        /// <summary>
        /// Builds a form body json={...} with Meta, Sequence, X and Y, posts it as form-urlencoded,
        /// prints the status and reply, then parses the server coordinates from the reply. seq is
        /// inserted without quotes, so it must be numeric text for the body to be valid JSON, and
        /// meta is inserted without escaping.
        /// </summary>
        public void XchangeKeys(string keyXChangeURL, string meta, string seq, 
                                     string clientX, string clientY, 
                                     out string serverX, out string serverY )
	    {
            serverX = string.Empty;
            serverY = string.Empty;

             try{
                 string format = @"""Meta"":""{0}"", ""Sequence"":{1},""X"":""{2}"", ""Y"":""{3}""";
                 string payload = string.Format(format,meta,seq,clientX,clientY);
           
                 payload = "json={"+payload+"}";
           
                 var byteArray = Encoding.UTF8.GetBytes(payload);
                 var req = WebRequest.Create(keyXChangeURL);
                 req.Method = "POST";
                 req.ContentType = "application/x-www-form-urlencoded";
                 req.ContentLength = byteArray.Length;
           
                 var dataStream = req.GetRequestStream();
                 dataStream.Write(byteArray, 0, byteArray.Length);
                 dataStream.Close();
                 
                 var resp     = req.GetResponse();
                  
                 // The cast to HttpWebResponse throws for a non-HTTP URL. Like any failure in this
                 // method, it is logged and both outputs stay empty.
                 Console.WriteLine(((HttpWebResponse)resp).StatusDescription);
                 dataStream = resp.GetResponseStream();
                 var reader = new StreamReader(dataStream);
                 var serverResp = reader.ReadToEnd();
         
                 Console.WriteLine(serverResp);

                 reader.Close();
                 dataStream.Close();
                 resp.Close();

                 GetServerXandY( serverResp,out serverX, out serverY); 
             }
             catch (Exception ex)
             {  
                 _log.Info("Exception {0}", ex);
             }                  
	    }

        /// <summary>
        /// Posts the ciphertext with the same Meta and Sequence fields to a fixed test endpoint and
        /// prints the status and reply. Nothing is caught, so network or HTTP errors reach the
        /// caller.
        /// </summary>
        public void AESTest(string cipherText, string meta,string seq)
        {
                string url = "http://keyserver.example/aestest";
                string payload = string.Format(@"""Meta"":""{0}"", ""Sequence"":{1},""CipherText"":""{2}""",meta,seq,cipherText);
                payload = "json={"+payload+"}";

                var byteArray = Encoding.UTF8.GetBytes(payload);
                var req = WebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = byteArray.Length;

                var dataStream = req.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();
                
                var resp     = req.GetResponse();
                 
                 Console.WriteLine(((HttpWebResponse)resp).StatusDescription);
                dataStream = resp.GetResponseStream();
                var reader = new StreamReader(dataStream);
                var serverResp = reader.ReadToEnd();

                var individualBytes = Encoding.UTF8.GetBytes(serverResp);
                var str = new StringBuilder(individualBytes.Length * 2);
                foreach (var b in individualBytes)
                    str.AppendFormat("{0:x2}", b);
                var decodedServerResp = str.ToString();
                        
                Console.WriteLine(serverResp);

                reader.Close();
                dataStream.Close();
                resp.Close();
        }
    }
}
