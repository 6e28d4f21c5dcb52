/*
 * Signs, verifies, encrypts and decrypts XML documents with the .NET XML signature and encryption
 * classes. Signing appends an enveloped signature over the whole document, using either an RSA key
 * from a machine key container or a certificate found by exact subject in the current user's
 * store; the certificate path also embeds that certificate in KeyInfo. Verification loads the
 * first Signature element in the XML-DSig namespace. The certificate-based path picks a KeyInfo
 * certificate whose subject contains a given string, may swap it for a certificate file beside the
 * assembly, checks its chain, and then checks the signature with its RSA key. Several wrappers try
 * once with whitespace preserved and retry without it, and decryption can verify a signature
 * inside the decrypted text before putting that text back into the document.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;    
using System.Security.Cryptography.X509Certificates;

namespace sydeTix.Util
{
	/// <summary>
	/// Holds no keys or documents between calls; the only mutable state is the public
	/// SignatureTagName and DefaultOnlineCRLTimeout fields, which the verifiers read on every call.
	/// </summary>
	public class XmlSignUtil
	{
        /// <summary>
        /// Looked up in the executing assembly's directory by the certificate-checking Verify; when
        /// the file exists, its certificate replaces the one taken from the signature's KeyInfo.
        /// </summary>
        private const string IPSSignCertPubFileName = "IPSSignCertPub.cer";

		public XmlSignUtil()
		{
		}


        /// <summary>
        /// Returns only the public half of the key as RSAKeyValue XML (ToXmlString(false)), the
        /// form Verify(string, string) takes. It uses the same provider type, flags and key number
        /// as Sign1, so both reach the same key pair. Because UseExistingKey is not set, a
        /// container name that does not exist yet is created with a new key.
        /// </summary>
        public string ExtractPublicKey(string keyContainerName)
        {
            CspParameters cspParams = new CspParameters(1);
            cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
            cspParams.KeyContainerName = keyContainerName;
            cspParams.KeyNumber = 2;

            RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(cspParams);
            return rsaKey.ToXmlString(false);
        }

        /// <summary>
        /// Verify with a public key XML file
        /// </summary>
        public bool Verify(string xmlFileName, string xmlPubKey)
        {
            RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider();
            rsaKey.FromXmlString(xmlPubKey);


            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver stops the loader from fetching external DTDs or entities named in
            // the file.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFileName);

            SignedXml signedXml = new SignedXml(xmlDoc);

            try
            {
                string tag = "http://www.w3.org/2000/09/xmldsig#";
                string tagname = SignatureTagName;
                // Only the first matching element is used. When there is none, the indexer yields
                // null, LoadXml throws, and the catch below turns that into false.
                XmlNode nSignature = xmlDoc.GetElementsByTagName(tagname, tag)[0];

                signedXml.LoadXml((XmlElement)nSignature);
            }
            catch
            {
                // Any exception while locating or parsing the signature lands here, not only a
                // missing element.
                Console.WriteLine("Error: no signature found.");
                return false;
            }

            // Checks the SignedInfo signature against the key and also recomputes each reference
            // digest, so a change to either the signed content or the signature fails.
            if (!signedXml.CheckSignature(rsaKey))
            {
                Console.WriteLine("FAILED: Signature invalid.");
                return false;
            }
            return true;
        }


        /// <summary>
        /// Signs the file in place with the container key. No KeyInfo is added, so the verifier
        /// needs the public key by another route, such as ExtractPublicKey followed by
        /// Verify(string, string).
        /// </summary>
        public void Sign1(string xmlFileToSign, string keyContainerName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFileToSign);

            CspParameters cspParams = new CspParameters(1);
            cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
            cspParams.KeyContainerName = keyContainerName;
            cspParams.KeyNumber = 2;
            using (RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(cspParams))
            {
                // Create a SignedXml object.
                SignedXml signedXml = new SignedXml(xmlDoc);

                // Add the key to the SignedXml document.
                signedXml.SigningKey = rsaKey;


                // Inclusive Canonical XML 1.0 without comments, the same method that Sign uses.
                signedXml.SignedInfo.CanonicalizationMethod = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";

                // Create a reference to be signed.
                Reference reference = new Reference("");
                // Reference("") covers the whole document. The enveloped-signature transform
                // removes the Signature element before digesting, so appending it to the root
                // afterwards does not change the digest.
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));
                // Add the reference to the SignedXml object.
                signedXml.AddReference(reference);

                // Compute the signature.

                signedXml.ComputeSignature();

                // Get the XML representation of the signature and save
                // it to an XmlElement object.
                XmlElement xmlDigitalSignature = signedXml.GetXml();

                // Append the element to the XML document.
                xmlDoc.DocumentElement.AppendChild(xmlDigitalSignature);

            }
            // Overwrites the input file. This runs after the key is disposed, which is fine
            // because the signature was already computed.
            xmlDoc.Save(xmlFileToSign);


        }

        /// <summary>
        /// EncryptedXml.Encrypt with a certificate creates a fresh session key, encrypts the
        /// element with it, and wraps that key with the certificate's public key inside the
        /// EncryptedData's KeyInfo. Only the public certificate is needed here.
        /// </summary>
        public void EncryptPKI(string srcFile, string dstFile, string pubCertFile)
        {
            X509Certificate2 certificate = new X509Certificate2(pubCertFile);
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(srcFile);
            XmlElement elementToEncrypt = doc.DocumentElement;
            EncryptedXml eXml = new EncryptedXml();

            EncryptedData edElement = eXml.Encrypt(elementToEncrypt, certificate);
            // false replaces the whole root element rather than just its content, so the saved
            // document's root becomes EncryptedData.
            EncryptedXml.ReplaceElement(elementToEncrypt, edElement, false);
            // The result goes to dstFile; srcFile is only read.
            doc.Save(dstFile);
        }

        /// <summary>
        /// DecryptDocument replaces every EncryptedData it finds, so it needs the private key
        /// matching the wrapping certificate to be found by EncryptedXml. The decrypted document is
        /// only returned and is not saved.
        /// </summary>
        public XmlDocument DecryptPKI(string srcFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(srcFile);
            EncryptedXml eXml = new EncryptedXml(doc);
            eXml.DecryptDocument();
            return doc;
        }

        /// <summary>
        /// Encrypts the first element whose qualified name matches ElementName, in place, with the
        /// caller's symmetric key. No key information is written, so the decrypting side must
        /// already hold the same key.
        /// </summary>
        public void Encrypt(XmlDocument Doc, string ElementName, SymmetricAlgorithm Key)
        {
            if (Doc == null)
                throw new ArgumentNullException("Doc");
            if (ElementName == null)
                throw new ArgumentNullException("ElementToEncrypt");
            if (Key == null)
                throw new ArgumentNullException("Alg");

            // Find the element by its name.
            XmlElement elementToEncrypt = Doc.GetElementsByTagName(ElementName)[0] as XmlElement;

            // Throw an XmlException if the element was not found.
            if (elementToEncrypt == null)
            {
                // GetElementsByTagName returns only elements, so this is reached only when there
                // is no match at all.
                throw new XmlException("The specified element was not found");

            }

            EncryptedXml eXml = new EncryptedXml();

            // false encrypts the whole element, tag included, which matches the Type set below;
            // EncryptedXml puts the IV in front of the ciphertext.
            byte[] encryptedElement = eXml.EncryptData(elementToEncrypt, Key, false);

            // Construct an EncryptedData object and populate it with the desired encryption information.
            EncryptedData edElement = new EncryptedData();
            edElement.Type = EncryptedXml.XmlEncElementUrl;

            // Create an EncryptionMethod element so that the receiver knows which algorithm to use for decryption.
            // Determine what kind of algorithm is being used and supply the appropriate URL to the EncryptionMethod element.

            string encryptionMethod = null;

            // The type of the key object picks the algorithm URI; TripleDES, DES, Rijndael and Aes
            // are the accepted families.
            if (Key is TripleDES)
            {
                encryptionMethod = EncryptedXml.XmlEncTripleDESUrl;
            }
            else if (Key is DES)
            {
                encryptionMethod = EncryptedXml.XmlEncDESUrl;
            }
            else if (Key is Rijndael || Key is Aes)
            {
                // The URI follows the key length. For example, an Aes instance left at its default
                // KeySize of 256 gets the AES-256 URI.
                switch (Key.KeySize)
                {

                    case 128:
                        encryptionMethod = EncryptedXml.XmlEncAES128Url;
                        break;
                    case 192:
                        encryptionMethod = EncryptedXml.XmlEncAES192Url;
                        break;
                    case 256:
                        encryptionMethod = EncryptedXml.XmlEncAES256Url;
                        break;
                }
            }
            else
            {
                // Throw an exception if the transform is not in the previous categories
                throw new CryptographicException("The specified algorithm is not supported for XML Encryption.");
            }

            // The EncryptionMethod names the algorithm for the receiver, but the key itself never
            // travels in the document.
            edElement.EncryptionMethod = new EncryptionMethod(encryptionMethod);

            // Add the encrypted element data to the 
            // EncryptedData object.
            edElement.CipherData.CipherValue = encryptedElement;

            // Replace the element from the original XmlDocument
            // object with the EncryptedData element.
            EncryptedXml.ReplaceElement(elementToEncrypt, edElement, false);
        }

        /// <summary>
        /// Convenience form that passes an empty certificate subject through to DecryptAndVerify.
        /// </summary>
        public void Decrypt(XmlDocument Doc, SymmetricAlgorithm Alg, bool verifySignature, ref string statusInfo)
        {
            DecryptAndVerify(Doc, Alg, verifySignature, "", ref statusInfo);
        }

        /// <summary>
        /// Decrypts the first element named EncryptedData (matched by qualified name, so a prefixed
        /// name would not match) with Alg. It then optionally verifies a signature in the plaintext
        /// and finally swaps the plaintext into Doc.
        /// </summary>
        public void DecryptAndVerify(XmlDocument Doc, SymmetricAlgorithm Alg, bool verifySignature, string certSubject, ref string statusInfo)
        {
            if (Doc == null)
                throw new ArgumentNullException("Doc");
            if (Alg == null)
                throw new ArgumentNullException("Alg");

            // Find the EncryptedData element in the XmlDocument.
            XmlElement encryptedElement = Doc.GetElementsByTagName("EncryptedData")[0] as XmlElement;
            // If the EncryptedData element was not found, throw an exception.

            if (encryptedElement == null)
            {
                throw new XmlException("The EncryptedData element was not found.");

            }

            // Create an EncryptedData object and populate it.

            EncryptedData edElement = new EncryptedData();
            // LoadXml reads the EncryptionMethod and CipherValue. DecryptData then uses Alg's key
            // and takes the IV from the front of the cipher bytes.
            edElement.LoadXml(encryptedElement);
            EncryptedXml exml = new EncryptedXml();
            // Decrypt the element using the symmetric key.
            byte[] rgbOutput = exml.DecryptData(edElement, Alg);
            // Verification runs on the plaintext before it enters the document, so a failure
            // throws and leaves Doc still holding the EncryptedData.
            if (verifySignature)
            {

              
                // The plaintext is decoded as UTF-8 and parsed as a standalone document. It must
                // therefore be well-formed with a single root and carry its own Signature element.
                string retDecryptekDoc = System.Text.Encoding.UTF8.GetString(rgbOutput);
                if (!VerifyXml(retDecryptekDoc, certSubject, ref statusInfo))
                    throw new InvalidDataException("Signature invalid.");
            }
            // Replace the encryptedData element with the plaintext XML
            exml.ReplaceData(encryptedElement, rgbOutput);
        }

        /// <summary>
        /// Appends progress lines to statusInfo. The second attempt runs only when the first
        /// returns false; exceptions from the key or certificate checks propagate without a retry.
        /// </summary>
        private bool VerifyXml(string xmlContent, string certSubject, ref string statusInfo)
        {
            bool result = false;
            statusInfo = statusInfo + "\n Verifying xml";
            // Whitespace nodes are part of the digested content, so a document signed with its
            // whitespace kept verifies only when loaded the same way, and the reverse. Trying both
            // covers either case.
            result = VerifyXmlWithPreserveWhiteSpace(xmlContent, certSubject, ref statusInfo, true);
            if (!result)
                result = VerifyXmlWithPreserveWhiteSpace(xmlContent, certSubject, ref statusInfo, false);
            return result;
        }


        /// <summary>
        /// Same as VerifyWithPreserveWhiteSpace, but parses from a string and records the attempt
        /// in statusInfo.
        /// </summary>
        public bool VerifyXmlWithPreserveWhiteSpace(string xmlContent, string certSubject, ref string statusInfo, bool preserveWhiteSpace)
        {
            bool result = false;
            Console.WriteLine("VerifyXmlWithPreserveWhiteSpace=" + preserveWhiteSpace.ToString());
            statusInfo = statusInfo + "\n Verifying Signature with preserveWhiteSpace=. " + preserveWhiteSpace;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.PreserveWhitespace = preserveWhiteSpace;
            xmlDoc.LoadXml(xmlContent);
            result = Verify(xmlDoc, certSubject);
            return result;
        }

        /// <summary>
        /// File-based check against the fixed subject, trying preserved whitespace first and then
        /// normalized whitespace.
        /// </summary>
        public bool Verify(string xmlFileName)
        {
            bool result = false;
            result = VerifyWithPreserveWhiteSpace(xmlFileName, true);
            if (!result)
            {
                result = VerifyWithPreserveWhiteSpace(xmlFileName, false);

            }
            return result;
        }


        public bool VerifyWithPreserveWhiteSpace(string xmlFileName, bool preserveWhiteSpace)
        {
            Console.WriteLine("VerifyWithPreserveWhiteSpace=" + preserveWhiteSpace.ToString());
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.PreserveWhitespace = preserveWhiteSpace;
            xmlDoc.Load(xmlFileName);

            // Matched by substring against the subject of a certificate in KeyInfo, so it must use
            // the same RDN order and ", " separators that X509Certificate2.Subject produces.
            string certSubject = @"CN=om-plugin.sydetix.example Inc., O=sydeTix Inc., L=Example City, S=Example State, C=US";
            return Verify(xmlDoc, certSubject);
        }


        /// <summary>
        /// Same two-pass scheme as Verify(string), but with a caller-supplied subject.
        /// </summary>
        public bool VerifyXmlAndCert(string xmlFileName, string certSubject)
        {
            bool result = false;
            result = VerifyXmlAndCertWithPreserveWhiteSpace(xmlFileName, certSubject, true);
            if (!result)
            {
                result = VerifyXmlAndCertWithPreserveWhiteSpace(xmlFileName, certSubject, false);

            }
            return result;
        }

        public bool VerifyXmlAndCertWithPreserveWhiteSpace(string xmlFileName, string certSubject, bool preserveWhiteSpace)
        {
            Console.WriteLine("VerifyWithPreserveWhiteSpace=" + preserveWhiteSpace.ToString());
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.PreserveWhitespace = preserveWhiteSpace;
            xmlDoc.Load(xmlFileName);
            return Verify(xmlDoc, certSubject);
        }

        /// <summary>
        /// Uses the fixed subject and cached-only revocation data.
        /// </summary>
        public bool Verify(XmlDocument xmldoc) 
        {
            string certSubject = @"CN=om-plugin.sydetix.example Inc., O=sydeTix Inc., L=Example City, S=Example State, C=US";
            return Verify(xmldoc, certSubject, VerificationMode.OfflineCRL);
        }

        public bool Verify(XmlDocument xmldoc, string certSubject)
        {
            return Verify(xmldoc, certSubject, VerificationMode.OfflineCRL);
        }

        /// <summary>
        /// Selects whether chain building may fetch revocation lists online or only uses what is
        /// cached locally.
        /// </summary>
        public enum VerificationMode : int { OfflineCRL, OnlineCRL }
        /// <summary>
        /// Local name of the signature element that every verifier looks up; the XML-DSig namespace
        /// stays fixed.
        /// </summary>
        public string SignatureTagName = "Signature";
        /// <summary>
        /// Milliseconds, used as the chain's UrlRetrievalTimeout. It is set in both modes but only
        /// matters for online retrieval.
        /// </summary>
        public int DefaultOnlineCRLTimeout = 5000;
        /// <summary>
        /// Finds the signer certificate in KeyInfo, optionally replaces it with the local
        /// certificate file, and validates its chain and subject, throwing InvalidDataException on
        /// any failure. Only then does it check the signature with the certificate's RSA key,
        /// returning false when the signature is missing or does not match.
        /// </summary>
        public bool Verify(XmlDocument xmldoc, string certSubject,
            VerificationMode mode)
        {

            SignedXml signedXml = new SignedXml(xmldoc);
            Console.WriteLine("Loading signature info");
            try
            {
                string tag = "http://www.w3.org/2000/09/xmldsig#";
                string signatureTagName = SignatureTagName;
                XmlNode signatureNode = xmldoc.GetElementsByTagName(signatureTagName, tag)[0];

                signedXml.LoadXml((XmlElement)(signatureNode));
            }
            catch
            {
                Console.WriteLine("Error: no signature found.");
                return false;
            }
            X509Certificate2 keyCert = null;
            // Every KeyInfo clause is scanned, and only X509Data clauses count. The break leaves
            // only the inner loop, so a later X509Data clause with a match overwrites an earlier
            // one.
            foreach (object keyInfo in signedXml.KeyInfo)
            {
                if (keyInfo is KeyInfoX509Data)
                {
                    KeyInfoX509Data keyinfoX509data = keyInfo as KeyInfoX509Data;
                    foreach (Object objCert in keyinfoX509data.Certificates)
                    {
                        X509Certificate2 objCert2 = null;
                        if (objCert is X509Certificate2)
                            objCert2 = objCert as X509Certificate2;
                        else if (objCert is X509Certificate)
                            objCert2 = new X509Certificate2(objCert as X509Certificate);
                        // Substring test: the subject "CN=a, O=b" matches a certSubject of "CN=a"
                        // as well as the full text.
                        if (objCert2 != null && objCert2.Subject.Contains(certSubject))
                        {
                            keyCert = objCert2;
                            break;
                        }
                    }
                }
            }

            if (keyCert == null)
            {
                Console.WriteLine("The XML KeyInfo doesn't contain desired public key");
                // This throws instead of returning false, so the whitespace retry wrappers do not
                // get a second attempt for this case.
                throw new InvalidDataException("The XML KeyInfo doesn't contain desired public key");
            }
            string certFile = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                IPSSignCertPubFileName);
            // The local file takes precedence whenever it exists. The KeyInfo match above is still
            // required first, even though its certificate is then discarded.
            if (File.Exists(certFile))
            {
                Console.WriteLine("Use keyfile: " + certFile);
                keyCert = new X509Certificate2(certFile);
            }
            else
                Console.WriteLine("Use key embedded in XML.");


            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = mode == VerificationMode.OfflineCRL ? X509RevocationMode.Offline : X509RevocationMode.Online;
            chain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromMilliseconds(DefaultOnlineCRLTimeout);
            // Revocation is checked only for the end certificate. The flags below also ignore
            // revocation status that cannot be determined anywhere in the chain.
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreEndRevocationUnknown | X509VerificationFlags.IgnoreCtlSignerRevocationUnknown | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown | X509VerificationFlags.IgnoreRootRevocationUnknown;
            // The Boolean result of Build is not used; the decision comes from the ChainStatus
            // entries.
            chain.Build(keyCert);
            bool certValid = true;
            string result = "Verifying Certificate";
            Console.WriteLine(result);
            foreach (X509ChainStatus chainStatus in chain.ChainStatus)
            {
                // Tolerated statuses are NoError, OfflineRevocation, RevocationStatusUnknown and
                // NotTimeValid. Anything else, for example UntrustedRoot, marks the certificate
                // invalid.
                if (chainStatus.Status != X509ChainStatusFlags.NoError &&
                    chainStatus.Status != X509ChainStatusFlags.OfflineRevocation &&
                    chainStatus.Status != X509ChainStatusFlags.RevocationStatusUnknown &&
                    chainStatus.Status != X509ChainStatusFlags.NotTimeValid)
                {
                    certValid = false;
                    Console.WriteLine("Certificate check failed, code: " + chainStatus.Status + ", desc: " + chainStatus.StatusInformation);
                    result = chainStatus.StatusInformation;
                }

                // An expired or not-yet-valid certificate only produces a warning and still
                // passes.
                if (chainStatus.Status == X509ChainStatusFlags.NotTimeValid)
                {
                    string str = "WARNING: Certificate Expired, code: " + chainStatus.Status + ", desc: " + chainStatus.StatusInformation;
                    result = chainStatus.StatusInformation;
                    Console.WriteLine(str);
                }
            }
            if (!certValid)
            {

                Console.WriteLine("Certificate is invalid.");
                // The message carries the StatusInformation of the last status that touched
                // result.
                result = "IPS Certificate is invalid." + result;
                throw new InvalidDataException(result);
            }

            // Checked again because keyCert may now be the certificate from the local file, whose
            // subject was not matched earlier.
            if (!keyCert.Subject.Contains(certSubject))
            {
                Console.WriteLine("Certificate subject is invalid.");
                throw new InvalidDataException("IPS Certificate subject is invalid.");

            }

            // The cast requires the public key object to be an RSACryptoServiceProvider; any other
            // key type throws InvalidCastException.
            RSACryptoServiceProvider rsaKey = (RSACryptoServiceProvider)keyCert.PublicKey.Key;
            result = "Certificate is OK";

            Console.WriteLine(result);
            // Delegates to the overload below, which parses the Signature element again and runs
            // the cryptographic check.
            bool sigVerified = Verify(xmldoc, rsaKey);
            return sigVerified;
        }



        /// <summary>
        /// Verify with a RSACryptoServiceProvider
        /// </summary>
        public bool  Verify(XmlDocument xmldoc, RSACryptoServiceProvider csp)
        {
       

            // Same lookup and failure handling as Verify(string, string), but on an already-loaded
            // document, so that document's whitespace setting determines the digest.
            SignedXml signedXml = new SignedXml(xmldoc);

            try
            {
                string tag = "http://www.w3.org/2000/09/xmldsig#";
                string tagname = SignatureTagName;
                XmlNode nSignature = xmldoc.GetElementsByTagName(tagname, tag)[0];

                signedXml.LoadXml((XmlElement)nSignature);
            }
            catch
            {
                Console.WriteLine("Error: no signature found.");
                return false;
            }

            if (!signedXml.CheckSignature(csp))
            {
                Console.WriteLine("FAILED: Signature invalid.");
                return false;
            }
            Console.WriteLine("Success: Signature is OK.");
            return true;
        }

    
        /// <summary>
        /// Loads the file, signs it in memory with the store certificate, then overwrites the same
        /// file.
        /// </summary>
        public void Sign(string xmlFileToSign, string certificateSubjectName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFileToSign);
            Sign(xmlDoc, certificateSubjectName);
            xmlDoc.Save(xmlFileToSign);
        }

        /// <summary>
        /// Looks up the certificate in the current user's personal store and appends a signature
        /// that embeds that certificate, modifying the passed document in place.
        /// </summary>
        public void Sign(XmlDocument xmlDocumentToSign, string certificateSubjectName)
        {

            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            X509Certificate2 signingCert = null;
            try
            {
                // Place all certificates in an X509Certificate2Collection object.
                X509Certificate2Collection certificates = store.Certificates;

                foreach (X509Certificate2 cert in certificates)
                {
                    // Exact string equality, unlike the substring test used by the verifiers; the
                    // first certificate in store order wins.
                    if (cert.Subject == certificateSubjectName)
                    {
                        signingCert = cert;
                        break;
                    }
                }
                if (signingCert == null)
                {
                    throw new CryptographicException("The X.509 certificate could not be found, subject to look for: " + certificateSubjectName);
                }
            }
            finally
            {
                // The store is closed on both paths, including when the not-found exception is
                // thrown.
                store.Close();
            }


            // Get the RSA PrivateKey  for the certificate.
            RSACryptoServiceProvider rsaKey = (RSACryptoServiceProvider)signingCert.PrivateKey;

            // Create the signedXml object and pass it the XML document.
            SignedXml signedXml = new SignedXml(xmlDocumentToSign);

            // Add the key to the SignedXml document.
            signedXml.SigningKey = rsaKey;

            signedXml.SignedInfo.CanonicalizationMethod = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";

            // Create a reference to be signed.
            Reference reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));
            // Add the reference to the SignedXml object.
            signedXml.AddReference(reference);

            // Include the public key of the certificate in the assertion.
            KeyInfo keyInfo = new KeyInfo();
            // Embeds the signing certificate so the certificate-checking Verify can find it in
            // KeyInfo and match its subject.
            keyInfo.AddClause(new KeyInfoX509Data(signingCert));
            signedXml.KeyInfo = keyInfo;

            // Compute the signature.
            signedXml.ComputeSignature();

            // Get the XML representation of the signature and save
            // it to an XmlElement object.
            XmlElement xmlDigitalSignature = signedXml.GetXml();
            // Set after signing so that a later Save writes the nodes as they were signed instead
            // of reindenting them. That is why verifying with preserved whitespace can succeed on
            // the saved file.
            xmlDocumentToSign.PreserveWhitespace = true;
            xmlDocumentToSign.DocumentElement.AppendChild(xmlDigitalSignature);
        }

		/// <summary>
		/// Diagnostic helper that prints certificate and chain details. It returns true only if
		/// each chain status is NoError, OfflineRevocation or RevocationStatusUnknown; unlike
		/// Verify, an expired certificate fails here. Exceptions other than the three caught below,
		/// such as a CryptographicException from an unreadable file, propagate to the caller.
		/// </summary>
		public static bool TestCertificateFile(string certfile)
		{
			try
			{
				Console.WriteLine("Testing certificate file: " + certfile);
				X509Certificate2 certificate = new X509Certificate2(certfile);

				// check the certificate signature
				bool certificateSignatureValidationResult = certificate.Verify();

				Console.WriteLine("Validation Result: " + certificateSignatureValidationResult);

				// writes certificate and trust chain info to the console
				Console.WriteLine("{0}Subject: {1}{0}", Environment.NewLine, certificate.Subject);
				Console.WriteLine("{0}Issuer: {1}{0}", Environment.NewLine, certificate.Issuer);
				Console.WriteLine("{0}Version: {1}{0}", Environment.NewLine, certificate.Version);
				Console.WriteLine("{0}Valid Date: {1}{0}", Environment.NewLine, certificate.NotBefore);
				Console.WriteLine("{0}Expiry Date: {1}{0}", Environment.NewLine, certificate.NotAfter);
				Console.WriteLine("{0}Thumbprint: {1}{0}", Environment.NewLine, certificate.Thumbprint);
				Console.WriteLine("{0}Serial Number: {1}{0}", Environment.NewLine, certificate.SerialNumber);
				Console.WriteLine("{0}Friendly Name: {1}{0}", Environment.NewLine, certificate.PublicKey.Oid.FriendlyName);
				Console.WriteLine("{0}Public Key Format: {1}{0}", Environment.NewLine, certificate.PublicKey.EncodedKeyValue.Format(true));
				Console.WriteLine("{0}Raw Data Length: {1}{0}", Environment.NewLine, certificate.RawData.Length);
				Console.WriteLine("{0}Certificate to string: {1}{0}", Environment.NewLine, certificate.ToString(true));
				// Produces the same RSAKeyValue XML as ExtractPublicKey, so this output can be
				// passed to Verify(string, string).
				Console.WriteLine("{0}Certificate to XML String: {1}{0}", Environment.NewLine, certificate.PublicKey.Key.ToXmlString(false));

				// Create X509Chain
				X509Chain objX509Chain = new X509Chain();
				// get test result
				objX509Chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
				objX509Chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
				objX509Chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreEndRevocationUnknown | X509VerificationFlags.IgnoreCtlSignerRevocationUnknown | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown | X509VerificationFlags.IgnoreRootRevocationUnknown;
				// Online revocation without a UrlRetrievalTimeout, so the default timeout applies
				// to any fetch.
				objX509Chain.Build(certificate);

				// Show validation results
				Console.WriteLine("Chain revocation flag: {0}", objX509Chain.ChainPolicy.RevocationFlag);
				Console.WriteLine("Chain revocation mode: {0}", objX509Chain.ChainPolicy.RevocationMode);
				Console.WriteLine("Chain verification flag: {0}", objX509Chain.ChainPolicy.VerificationFlags);
				Console.WriteLine("Chain verification time: {0}", objX509Chain.ChainPolicy.VerificationTime);
				Console.WriteLine("Chain status length: {0}", objX509Chain.ChainStatus.Length);
				Console.WriteLine("Chain application policy count: {0}", objX509Chain.ChainPolicy.ApplicationPolicy.Count);
				Console.WriteLine("Chain certificate policy count: {0} {1}", objX509Chain.ChainPolicy.CertificatePolicy.Count, Environment.NewLine);
				bool isValid = true;
				//Check Each chain Status
				foreach (X509ChainStatus cs in objX509Chain.ChainStatus)
				{
					if (cs.Status != X509ChainStatusFlags.NoError &&
						cs.Status != X509ChainStatusFlags.OfflineRevocation &&
						cs.Status != X509ChainStatusFlags.RevocationStatusUnknown)
					{
						isValid = false;
						Console.WriteLine("Certificate check failed, code: " + cs.Status + ", desc: " + cs.StatusInformation);
					}
				}

				if (!isValid)
				{
					Console.WriteLine("Certificate chain verfiication Failed.");
					return false;
				}
				else
				{
					Console.WriteLine("Certificate chain verficiation Passed.");
					return true;
				}
			}
			catch (System.IO.DirectoryNotFoundException de)
			{
				Console.WriteLine("Error: The directory specified could not be found.\r\n" + de.ToString());
			}
			catch (System.IO.IOException ioe)
			{
				Console.WriteLine("Error: A file in the directory could not be accessed.\r\n" + ioe.ToString());
			}
			catch (System.NullReferenceException nre)
			{
				Console.WriteLine("File must be a .cer file. Program does not have access to that type of file.\r\n" + nre.ToString());
			}
			// Reached only after one of the caught exceptions.
			return false;
		}
	}
}
