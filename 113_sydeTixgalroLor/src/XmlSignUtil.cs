using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Reflection;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// <summary>
    /// This is a util/helper file for signing xml file or string.
    /// </summary>
    public class XmlSignUtil
    {
        /// <summary>
        /// Looked up next to the executing assembly. When present, it replaces the certificate
        /// taken from the signature's KeyInfo.
        /// </summary>
        private const string IPSSignCertPubFileName = "IPSSignCertPub.cer";

        /// <summary>
        /// use for XmlDocument signature
        /// </summary>
        public String SignatureTagName = "Signature";

        /// <summary>
        /// Default timeout for OnlineCRLVerification
        /// </summary>
        public int DefaultOnlineCRLTimeout = (5 * 1000); //5 seconds


        #region Public Methods
        /// <summary>
        /// Opens the machine key container and exports its public key as an xml string.
        /// </summary>
        /// <param name="keyContainerName">name of the machine key container</param>
        /// <returns>the public key as xml, without the private key</returns>
        public string ExtractPublicKey(string keyContainerName)
        {

            // Provider type 1 with KeyNumber 2 selects the signature key of the named
            // machine-level container; a missing container gets a new key created in it. The
            // output holds only the modulus and exponent.
            RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(new CspParameters(
            1) { Flags = CspProviderFlags.UseMachineKeyStore, KeyContainerName = keyContainerName, KeyNumber = 2 });
            //return the exported xml string without the private key, for signature verification only
            return rsaKey.ToXmlString(false);
        }

        /// <summary>
        /// To verify the signature of a xml doc
        /// </summary>
        /// <param name="xmlFileName">xml file which provides info about the object to be verified</param>
        /// <param name="xmlPubKey">the xml file which contains the public key. This can be extracted from the PRITVATE key, 
        ///which was exported from publich-used certificate file</param>
        public bool Verify(string xmlFileName, string xmlPubKey)
        {
            // xmlPubKey must be the RSA key XML itself, as ExtractPublicKey returns it, not a file
            // path. This overload does no certificate or chain check.
            RSACryptoServiceProvider RSAKey = new RSACryptoServiceProvider();
            RSAKey.FromXmlString(xmlPubKey);

            // Create a new XML document.
            XmlDocument xmlDocument = new XmlDocument();

            //initialize the xml document based on the xml file name
            xmlDocument.Load(xmlFileName);

            // Create a new SignedXml object from the file.
            SignedXml signedXml = new SignedXml(xmlDocument);

            // Find the "Signature" node and create a new XmlNodeList object.
            try
            {
                // Only the first Signature element in the XML-DSig namespace is used. When there
                // is none, the indexer yields null, LoadXml throws, and this is reported as no
                // signature.
                XmlNode node = xmlDocument.GetElementsByTagName(SignatureTagName, 
                                                    "http://www.w3.org/2000/09/xmldsig#")[0];
                signedXml.LoadXml((XmlElement)node);
            }
            catch
            {
                Console.WriteLine("Error: no signature found.");
                return false;
            }

            // Check the signature and return the result.
            if (!signedXml.CheckSignature(RSAKey))
            {
                Console.WriteLine("FAILED: Signature invalid.");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// This will sign an xml file, note the last 3 lines at the end of this function, which will add
        /// the signature to the xml file directly
        /// </summary>
        /// <param name="xmlFileToSign"></param>
        /// <param name="keyContainerName">name of the machine key container holding the signing key</param>
        public void Sign1(string xmlFileToSign, string keyContainerName)
        {
            //These 4 lines are used to load the xml file
            XmlDocument xmlDocument = new XmlDocument();

            //initialize the xml document based on the xml file name
            xmlDocument.Load(xmlFileToSign);

            // Uses the same container settings as ExtractPublicKey, so that method's exported key
            // verifies what is signed here.
            CspParameters cspParams = new CspParameters(1);
            cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
            cspParams.KeyContainerName = keyContainerName;
            cspParams.KeyNumber = 2;
            //create a RSACryptoServiceProvider
            using (RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(cspParams))
            {
                //create a new signedxml obj based on the xmlDocument obj
                SignedXml signedXml = new SignedXml(xmlDocument);

                //set the signedXml's private key to the rsaKey defined
                signedXml.SigningKey = rsaKey;

                // Inclusive canonicalization without comments, the same method Sign uses.
                signedXml.SignedInfo.CanonicalizationMethod = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";

                // Create a reference to be signed.
                Reference reference = new Reference("");
                // The empty Uri covers the whole document. The enveloped transform leaves the
                // Signature element out of the digest, so appending it afterwards keeps the
                // signature valid.
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));
                // No KeyInfo is added, so the Verify overloads that search KeyInfo for a
                // certificate throw on files signed here. Only Verify(xmlFileName, xmlPubKey) fits
                // them.
                signedXml.AddReference(reference);

                // Compute the signature.
                signedXml.ComputeSignature();

                // Get the XML representation of the signature and save it to an XmlElement object.
                XmlElement xmlDigitalSignature = signedXml.GetXml();

                // Append the element to the xml document.
                xmlDocument.DocumentElement.AppendChild(xmlDigitalSignature);
            }
            //Save the signed XML document to the specified file.
            xmlDocument.Save(xmlFileToSign);
        }

        /// <summary>
        /// This function is to encrypt a xml file with a public-private key certificate 
        /// </summary>
        public void EncryptPKI(string srcFile, string dstFile, string pubCertFile)
        {
            //get the public key
            X509Certificate2 certificate = new X509Certificate2(pubCertFile);

            // Create an XmlDocument from the XML data.
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(srcFile);

            // Encrypt the document using the Certificate.
            EncryptedXml encryptedXml = new EncryptedXml();
            XmlElement root = xmlDocument.DocumentElement;
            // Encrypting with a certificate creates a random session key and wraps it with the
            // certificate's RSA public key.
            EncryptedData encryptedData = encryptedXml.Encrypt(root, certificate);
            // false replaces the root element itself, so dstFile holds only the EncryptedData
            // element.
            EncryptedXml.ReplaceElement(root, encryptedData, false);

            xmlDocument.Save(dstFile);
        }

        /// <summary>
        /// This is to decrypt a encrypted xml configuration file.
        /// </summary>
        /// <param name="srcFile"></param>
        public XmlDocument DecryptPKI(string srcFile)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(srcFile);

            // Decrypt the document using the Certificate.
            EncryptedXml encryptedXml = new EncryptedXml(xmlDocument);
            // DecryptDocument looks up the recipient's certificate with its private key in the
            // certificate stores, and fails if that certificate is not installed. The decrypted
            // document is returned in memory; srcFile is not rewritten.
            encryptedXml.DecryptDocument();

            return xmlDocument;
        }

        /// <summary>
        /// found this from: https://msdn.microsoft.com/en-us/library/b298zc9c.aspx
        /// Encrypt an XML document.
        /// Parameters:
        /// XmlDocument Doc
        /// The XmlDocument to encrypt.
        /// string ElementName
        /// The element name within the document to encrypt. to be decrypted, the same element need
        /// to be specified
        /// SymmetricAlgorithm Key
        /// The Encryption key to use.
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="ElementName"></param>
        /// <param name="Key"></param>
        public void Encrypt(XmlDocument Doc, String ElementName, SymmetricAlgorithm Key)
        {
            if (Doc == null)
                throw new ArgumentNullException("Doc");
            if (ElementName == null)
                throw new ArgumentNullException("ElementToEncrypt");
            if (Key == null)
                throw new ArgumentNullException("Alg");

            ////////////////////////////////////////////////
            // Find the specified element in the XmlDocument
            // object and create a new XmlElemnet object.
            ////////////////////////////////////////////////

            XmlElement elementToEncrypt = Doc.GetElementsByTagName(ElementName)[0] as XmlElement;

            // Throw an XmlException if the element was not found.
            if (elementToEncrypt == null)
            {
                // Only the first element with that name is encrypted, and Decrypt likewise handles
                // only the first EncryptedData.
                throw new XmlException("The specified element was not found");
            }

            //////////////////////////////////////////////////
            // Create a new instance of the EncryptedXml class
            // and use it to encrypt the XmlElement with the 
            // a new random symmetric key.
            //////////////////////////////////////////////////
            EncryptedXml eXml = new EncryptedXml();

            // false encrypts the whole element rather than its content, which matches the
            // XmlEncElementUrl type set below.
            byte[] encryptedElement = eXml.EncryptData(elementToEncrypt, Key, false);

            ////////////////////////////////////////////////
            // Construct an EncryptedData object and populate
            // it with the desired encryption information.
            ////////////////////////////////////////////////

            EncryptedData edElement = new EncryptedData();
            edElement.Type = EncryptedXml.XmlEncElementUrl;

            string encryptionMethod = null;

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
                // Rijndael and Aes keys are 128, 192 or 256 bits, and each size has its own URI.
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

            edElement.EncryptionMethod = new EncryptionMethod(encryptionMethod);

            //////////////////////////////////////////////////
            // Add the encrypted element data to the 
            // EncryptedData object.
            //////////////////////////////////////////////////
            edElement.CipherData.CipherValue = encryptedElement;

            ////////////////////////////////////////////////////
            // Replace the element from the original XmlDocument
            // object with the EncryptedData element.
            ////////////////////////////////////////////////////
            EncryptedXml.ReplaceElement(elementToEncrypt, edElement, false);
        }

        /// <summary>
        /// Alg must hold the same key used by Encrypt. statusInfo collects progress messages from
        /// the signature check.
        /// </summary>
        public bool Decrypt(XmlDocument Doc, SymmetricAlgorithm Alg, bool verifySignature, ref String statusInfo)
        {
            bool verificationPass = true;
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
            edElement.LoadXml(encryptedElement);

            // Create a new EncryptedXml object.
            EncryptedXml exml = new EncryptedXml();

            // Decrypt the element using the symmetric key.
            byte[] rgbOutput = exml.DecryptData(edElement, Alg);

            // The signature is checked on the decrypted bytes, read as UTF-8, before they enter
            // the document. The data is replaced even when the check fails, so the return value is
            // the only signal.
            if (verifySignature)
            {
                string xmlWithSignature = Encoding.UTF8.GetString(rgbOutput);

                // VerifyXml throws, rather than returning false, when KeyInfo lacks the
                // certificate or the chain check fails.
                verificationPass = VerifyXml(xmlWithSignature, ref statusInfo);
            }

            // Replace the encryptedData element with the plaintext XML element.
            exml.ReplaceData(encryptedElement, rgbOutput);


            return verificationPass;
        }


        /// <summary>
        /// Tries with whitespace preserved first and then without, because the digest depends on
        /// whether whitespace nodes were kept at signing. An exception in the first attempt
        /// propagates and the second attempt is never made.
        /// </summary>
        public bool VerifyXml(string xmlContent, ref string statusInfo)
        {
            bool result = false;
            statusInfo += "\n Verifying xml";
            result = VerifyXmlWithPreserveWhiteSpace(xmlContent, true, ref statusInfo);

            if (result == false)
            {
                result = VerifyXmlWithPreserveWhiteSpace(xmlContent, false, ref statusInfo);
            }
            return result;
        }


        private bool VerifyXmlWithPreserveWhiteSpace(string xmlContent, bool preserveWhiteSpace, ref String statusInfo)
        {
            bool result = false;
            statusInfo += "\n Verifying Signature with preserveWhiteSpace=" + preserveWhiteSpace;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.PreserveWhitespace = preserveWhiteSpace;
            xmlDoc.LoadXml(xmlContent);
            result = Verify(xmlDoc, ref statusInfo);

            return result;
        }

        /// <summary>
        /// Same two attempts as VerifyXml, but each one reloads the file from disk.
        /// </summary>
        public bool Verify(string xmlFileName, ref String statusInfo)
        {
            bool result = false;
            result = VerifyWithPreserveWhiteSpace(xmlFileName, true, ref statusInfo);

            if (result == false)
            {
                result = VerifyWithPreserveWhiteSpace(xmlFileName, false, ref statusInfo);
            }
            return result;
        }


        private bool VerifyWithPreserveWhiteSpace(string xmlFileName, bool preserveWhiteSpace, ref String statusInfo)
        {
            statusInfo += "\n Verifying Signature with preserveWhiteSpace=. " + preserveWhiteSpace;
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.PreserveWhitespace = preserveWhiteSpace;
            //initialize the xml document based on the xml file name
            xmldoc.Load(xmlFileName);
            return Verify(xmldoc, ref statusInfo);
        }


        /// <summary>
        /// verify the xml document's signature
        /// </summary>
        /// <param name="xmldoc"></param>
        public bool Verify(XmlDocument xmldoc, ref String statusInfo)
        {
            // Defaults to offline revocation checking, which uses only cached revocation data and
            // makes no network fetch.
            return Verify(xmldoc, VerificationMode.OfflineCRL, ref statusInfo);
        }

        /// <summary>
        /// verify the xml document's signature
        /// dont replace the LocalSystemPath+IPSSignCertPubFileName with any file
        /// </summary>
        /// <param name="xmldoc"></param>
        public bool Verify(XmlDocument xmldoc, VerificationMode mode, ref String statusInfo)
        {
            statusInfo = statusInfo + "\n " + "Verifying Signature. ";
            SignedXml signedXml = new SignedXml(xmldoc);
            XmlNode node;

            // Find the "Signature" node and create a new XmlNodeList object.
            try
            {
                node = xmldoc.GetElementsByTagName(SignatureTagName, "http://www.w3.org/2000/09/xmldsig#")[0];
                signedXml.LoadXml((XmlElement)node);
            }
            catch
            {
                string error = "Error: no signature found.";
                Console.WriteLine(error);
                statusInfo = statusInfo + "\n " + error;
                return false;
            }
            X509Certificate2 x509Cert = null;
            // Picks the first embedded certificate whose subject contains "sydetix.com", ignoring
            // case. Other certificates are skipped, and anything besides X509Data clauses is
            // ignored.
            foreach (object key in signedXml.KeyInfo)
            {
                if (key is KeyInfoX509Data)
                {
                    KeyInfoX509Data data = key as KeyInfoX509Data;
                    foreach (object obj in data.Certificates)
                    {
                        X509Certificate2 cert = null;
                        if (obj is X509Certificate2)
                            cert = obj as X509Certificate2;
                        else if (obj is X509Certificate)
                            cert = new X509Certificate2(obj as X509Certificate);
                        if (cert != null && cert.Subject != null && cert.Subject.ToLower().Contains("sydetix.com".ToLower()))
                        {
                            x509Cert = cert;
                            break;
                        }
                    } 
                }
            }
            // A missing certificate throws, while a missing signature returns false.
            if (x509Cert == null)
            {
                string error = "The XML KeyInfo doesn't contain desired public key";
                Console.WriteLine(error);
                statusInfo = statusInfo + "\n " + error;
                throw new InvalidDataException(error);
            }

            // When the file exists, it is used for both the chain check and the signature check.
            // The embedded certificate then only has to be present.
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), IPSSignCertPubFileName);
            if (System.IO.File.Exists(path))
            {
                String info = "Using keyfile: " + path;
                Console.WriteLine(info);
                statusInfo = statusInfo + "\n " + info;
                //replace the certificate with file key
                x509Cert = new X509Certificate2(path);
            }
            else
            {
                String info = "Using key embedded in XML.";
                statusInfo = statusInfo + "\n " + info;
                Console.WriteLine(info);
            }

            //validate xml signer's certificate - including CRL check
            X509Chain chain = new X509Chain();
            // Online mode fetches revocation data, limited by the timeout below.
            chain.ChainPolicy.RevocationMode =
            (mode == VerificationMode.OfflineCRL) ?
            X509RevocationMode.Offline : X509RevocationMode.Online;
            // DefaultOnlineCRLTimeout is in milliseconds: 5000 gives 5 seconds.
            chain.ChainPolicy.UrlRetrievalTimeout =
            new TimeSpan(0, 0, 0, 0, DefaultOnlineCRLTimeout);
            // Revocation is checked for the end certificate only.
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
            // Unknown revocation status at any level of the chain is not treated as an error.
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreEndRevocationUnknown
            | X509VerificationFlags.IgnoreCtlSignerRevocationUnknown
            | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown
            | X509VerificationFlags.IgnoreRootRevocationUnknown;

            // Build's return value is ignored; the outcome comes only from ChainStatus below.
            chain.Build(x509Cert);
            Boolean certValidationPass = true;

            foreach (X509ChainStatus status in chain.ChainStatus)
            {
                // Offline or unknown revocation and an expired certificate are tolerated, and
                // expiry is only logged as a warning. Any other status, such as an untrusted root
                // or a revoked certificate, fails the check.
                if ((status.Status != X509ChainStatusFlags.NoError) &&
                    (status.Status != X509ChainStatusFlags.OfflineRevocation) &&
                    (status.Status != X509ChainStatusFlags.RevocationStatusUnknown) && //added to allow unknown LocalSystemPath+IPSSignCertPubFileName revocation status
                    (status.Status != X509ChainStatusFlags.NotTimeValid) // we should not check here, because it will fail every time the certificate expires 
                    )
                {
                    string error = "Certificate check failed, code: " +
                    status.Status + ", desc: " + status.StatusInformation;
                    statusInfo = statusInfo + "\n " + error;

                    certValidationPass = false;
                    Console.WriteLine(error);
                }
                if (status.Status == X509ChainStatusFlags.NotTimeValid)
                {
                    string error = "WARNING: Certificate Expired, code: " +
                    status.Status + ", desc: " + status.StatusInformation;
                    statusInfo = statusInfo + "\n " + error;
                    Console.WriteLine(error);
                }

            }

            if (!certValidationPass)
            {
                
                string notValid = "Certificate is invalid.";
                statusInfo = statusInfo + "\n" + notValid;
                Console.WriteLine(notValid);

                throw new InvalidDataException(notValid);
            }

            
            // The cast requires the certificate's key to be exposed as RSACryptoServiceProvider;
            // any other key type throws InvalidCastException.
            RSACryptoServiceProvider csp = (RSACryptoServiceProvider)x509Cert.PublicKey.Key;
            // This overload reloads the first Signature element, the same one whose KeyInfo was
            // searched above.
            bool result = Verify(xmldoc, csp, ref statusInfo);

            return result;
        }

        /// <summary>
        /// verify the xml document's signature
        /// </summary>
        /// <param name="xmldoc"></param>
        /// <param name="csp"></param>
        public bool Verify(XmlDocument xmldoc, RSACryptoServiceProvider csp, ref String statusInfo)
        {
            // Create a new SignedXml object and pass it the document object.
            SignedXml signedXml = new SignedXml(xmldoc);

            // Find the "Signature" node and create a new XmlNodeList object.
            XmlNode node;

            // Load the first <signature> node.  
            try
            {
                node = xmldoc.GetElementsByTagName(SignatureTagName, "http://www.w3.org/2000/09/xmldsig#")[0];
                signedXml.LoadXml((XmlElement)node);
            }
            catch
            {
                string error = "Error: no signature found.";
                statusInfo = statusInfo + "\n " + error;
                Console.WriteLine(error);
                return false;
            }

            // Check the signature and return the result.
            if (!signedXml.CheckSignature(csp))
            {
                string error = "FAILED: Signature invalid.";                
                statusInfo = statusInfo + "\n" + error;
                Console.WriteLine(error);
                return false;
            }
            else
            {
                string success = "Signature is OK";
                statusInfo = statusInfo + "\n " + success;
                Console.WriteLine(success);
                return true;
            }
        }


        /// <summary>
        /// sign an xml file
        /// </summary>
        /// <param name="xmlFileToSign"></param>
        /// <param name="certificateSubjectName">sign the xml file with a certificate store, the cert has alreadyy been installed into your pc's certificate store</param>

        public void Sign(string xmlFileToSign, String certificateSubjectName)
        {
            //load the document that needs to be signed
            XmlDocument xmlDocumentToSign = new XmlDocument();

            //initialize the xml document based on the xml file name
            xmlDocumentToSign.Load(xmlFileToSign);

            // The file is overwritten only after signing succeeds; a thrown exception leaves it
            // unchanged.
            Sign(xmlDocumentToSign, certificateSubjectName);

            //Save the signed XML document to the specified file.
            xmlDocumentToSign.Save(xmlFileToSign);
        }


        /// <summary>
        /// sign an xml document, the signature is appended to the document
        /// </summary>
        /// <param name="xmlDocumentToSign"></param>
        /// <param name="certificateSubjectName">sign the xml file with a certificate store, the cert has alreadyy been installed into your pc's certificate store</param>

        public void Sign(XmlDocument xmlDocumentToSign, String certificateSubjectName)
        {
            //load certificate (making it possible to signing) based on the client certification installed to the store
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            // Only the CurrentUser personal store is searched.
            store.Open(OpenFlags.ReadOnly);

            X509Certificate2 signingCertificate = null;
            try
            {
                X509Certificate2Collection col = store.Certificates;

                foreach (X509Certificate2 cert in col)
                {
                    // This is an exact, case-sensitive match on the full subject distinguished
                    // name, and the first match wins.
                    if (cert.Subject == certificateSubjectName)
                    {
                        signingCertificate = cert;
                        break;
                    }
                }

                if (signingCertificate == null)
                {
                    throw new CryptographicException("The X.509 certificate could not be found, subject to look for: " + certificateSubjectName);
                }
            }
            finally
            {
                // The store is closed even when no certificate is found; the exception still
                // propagates.
                store.Close();
            }

            // create a SignedXml object, pass it the XML document we want to sign
            XmlDocument doc = xmlDocumentToSign;
            // The certificate needs an accessible RSA private key from a CSP; otherwise this cast
            // or the signing below fails.
            RSACryptoServiceProvider csp = (RSACryptoServiceProvider)signingCertificate.PrivateKey;
            SignedXml signedXml = new SignedXml(doc);

            // add the key to the SignedXml document
            signedXml.SigningKey = csp;

            // set the canonicalization method
            signedXml.SignedInfo.CanonicalizationMethod = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";

            // create a reference to be signed
            Reference reference = new Reference();
            reference.Uri = "";

            // add a "enveloped" XML transformation to the reference
            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform(false);
            reference.AddTransform(env);

            // add the reference to the SignedXml object
            signedXml.AddReference(reference);

            // add key name to the signature
            KeyInfo keyInfo = new KeyInfo();
            // Embedding the certificate lets Verify(XmlDocument, mode, ...) find it in KeyInfo.
            // Its subject must contain "sydetix.com" there.
            keyInfo.AddClause(new KeyInfoX509Data(signingCertificate));
            signedXml.KeyInfo = keyInfo;

            // compute the signature
            signedXml.ComputeSignature();

            // get the XML representation of the signature and save
            // it to an XmlElement object
            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // append the element to the XML document
            doc.DocumentElement.AppendChild(xmlDigitalSignature);
        }
        #endregion
        #region Public Static Methods
        /// <summary>
        /// Test the validation of a certificate file
        /// </summary>
        /// <param name="certfile"></param>
        public static bool TestCertificateFile(string certfile)
        {
            // Prints diagnostics and returns false on chain errors. Unlike Verify, revocation is
            // checked online and an expired certificate fails. Exceptions other than the three
            // caught below, such as CryptographicException for an unreadable file, propagate.
            bool result = true;
            try
            {
                Console.WriteLine("Testing certificate file: " + certfile);
                X509Certificate2 certificate = new X509Certificate2(certfile);
                // This uses the default chain policy, and its result is only printed; the returned
                // value comes from the chain built below.
                bool chainValidity = certificate.Verify();
                Console.WriteLine("Validation Result: " + chainValidity);
                Console.WriteLine("{0}Subject: {1}{0}", Environment.NewLine, certificate.Subject);
                Console.WriteLine("{0}Issuer: {1}{0}", Environment.NewLine, certificate.Issuer);
                Console.WriteLine("{0}Version: {1}{0}", Environment.NewLine, certificate.Version);
                Console.WriteLine("{0}Valid Date: {1}{0}", Environment.NewLine, certificate.NotBefore);
                Console.WriteLine("{0}Expiry Date: {1}{0}", Environment.NewLine, certificate.NotAfter);
                Console.WriteLine("{0}Thumbprint: {1}{0}", Environment.NewLine, certificate.Thumbprint);
                Console.WriteLine("{0}Serial Number: {1}{0}", Environment.NewLine, certificate.SerialNumber);
                Console.WriteLine("{0}Friendly Name: {1}{0}", Environment.NewLine, certificate.PublicKey.Oid.FriendlyName);
                Console.WriteLine("{0}Public Key Format: {1}{0}", Environment.NewLine,
                certificate.PublicKey.EncodedKeyValue.Format(true));
                Console.WriteLine("{0}Raw Data Length: {1}{0}", Environment.NewLine, certificate.RawData.Length);
                Console.WriteLine("{0}Certificate to string: {1}{0}", Environment.NewLine,
                certificate.ToString(true));
                Console.WriteLine("{0}Certificate to XML String: {1}{0}", Environment.NewLine,
                certificate.PublicKey.Key.ToXmlString(false));

                // Create and build a certficate chain
                X509Chain chain = new X509Chain();
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreEndRevocationUnknown
                | X509VerificationFlags.IgnoreCtlSignerRevocationUnknown
                | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown
                | X509VerificationFlags.IgnoreRootRevocationUnknown;
                chain.Build(certificate);

                Console.WriteLine("Chain revocation flag: {0}", chain.ChainPolicy.RevocationFlag);
                Console.WriteLine("Chain revocation mode: {0}", chain.ChainPolicy.RevocationMode);
                Console.WriteLine("Chain verification flag: {0}", chain.ChainPolicy.VerificationFlags);
                Console.WriteLine("Chain verification time: {0}", chain.ChainPolicy.VerificationTime);
                Console.WriteLine("Chain status length: {0}", chain.ChainStatus.Length);
                Console.WriteLine("Chain application policy count: {0}",
                chain.ChainPolicy.ApplicationPolicy.Count);
                Console.WriteLine("Chain certificate policy count: {0} {1}",
                chain.ChainPolicy.CertificatePolicy.Count, Environment.NewLine);

                Boolean certValidationPass = true;

                //Check the different chains
                foreach (X509ChainStatus status in chain.ChainStatus)
                {
                    if ((status.Status != X509ChainStatusFlags.NoError) &&
                    (status.Status != X509ChainStatusFlags.OfflineRevocation) &&
                    (status.Status != X509ChainStatusFlags.RevocationStatusUnknown)
                    )
                    {
                        certValidationPass = false;
                        Console.WriteLine("Certificate check failed, code: " +
                        status.Status + ", desc: " + status.StatusInformation);
                    }
                }

                if (!certValidationPass)
                {
                    Console.WriteLine("Certificate chain verfiication Failed.");
                    result = false;
                }
                else
                {
                    Console.WriteLine("Certificate chain verficiation Passed.");
                    result = true;
                }
            }
            catch (DirectoryNotFoundException e)
            {
                Console.WriteLine("Error: The directory specified could not be found.\r\n" + e.ToString());
                return false;
            }
            catch (IOException e)
            {
                Console.WriteLine("Error: A file in the directory could not be accessed.\r\n" + e.ToString());
                return false;
            }
            catch (NullReferenceException e)
            {
                Console.WriteLine("File must be a .cer file. Program does not have access to that type of file.\r\n" + e.ToString());
                return false;
            }
            return result;
        }
        #endregion


        #region Propertieis/Enums 

        /// <summary>
        /// Verify(XmlDocument, ref statusInfo) uses OfflineCRL.
        /// </summary>
        public enum VerificationMode { OfflineCRL = 0, OnlineCRL = 1 };

        #endregion
    }
}
