using System;
using System.IO;
using System.Text;
using System.Xml;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Reads and writes the product's XML files, plain or secured. A secured file holds the
    /// document's text encrypted with KeyCrypto (Base64 text); a plain file is ordinary XML and
    /// is read as it is.
    /// </summary>
    public static class SecuredXML
    {
        public enum UnSecureOption
        {
            /// <summary>
            /// Plain files are read as they are and secured ones are decrypted.
            /// </summary>
            None = 0,
            /// <summary>
            /// A file that is not secured is refused with an exception.
            /// </summary>
            ExceptionOnNoSecurity,
            /// <summary>
            /// A plain file is read and then rewritten in secured form.
            /// </summary>
            ReSecure,
        }

        public enum SecureOption
        {
            /// <summary>
            /// The secured file can be turned back into plain XML by UnSecure and the readers.
            /// </summary>
            DecryptionAllowed,
        }

        /// <summary>
        /// Loads the file into a document; a missing file throws FileNotFoundException.
        /// </summary>
        public static XmlDocument ReadXML(string path, UnSecureOption option = UnSecureOption.None)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ReadText(path, option));
            return doc;
        }

        /// <summary>
        /// Returns a reader over the document's plain text; a missing file throws
        /// FileNotFoundException.
        /// </summary>
        public static TextReader ReadXMLWithReader(string path, UnSecureOption option = UnSecureOption.None)
        {
            return new StringReader(ReadText(path, option));
        }

        /// <summary>
        /// Writes the document of sourcePath to targetPath in secured form; both may be the same
        /// file.
        /// </summary>
        public static void Secure(string sourcePath, string targetPath, SecureOption option)
        {
            string text = ReadText(sourcePath, UnSecureOption.None);
            File.WriteAllText(targetPath, KeyCrypto.Encrypt(text), Encoding.ASCII);
        }

        /// <summary>
        /// Writes the document of sourcePath to targetPath as plain XML; both may be the same file.
        /// </summary>
        public static void UnSecure(string sourcePath, string targetPath, UnSecureOption option)
        {
            string text = ReadText(sourcePath, option);
            File.WriteAllText(targetPath, text, Encoding.UTF8);
        }

        /// <summary>
        /// A file whose first non-blank character is '&lt;' is plain XML; anything else is taken as
        /// KeyCrypto text and must decrypt to XML.
        /// </summary>
        private static string ReadText(string path, UnSecureOption option)
        {
            string text = File.ReadAllText(path);
            string trimmed = text.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');

            if (trimmed.StartsWith("<"))
            {
                if (option == UnSecureOption.ExceptionOnNoSecurity)
                {
                    throw new InvalidDataException(string.Format("{0} is not secured", path));
                }
                string secured;
                if (option == UnSecureOption.ReSecure && (secured = KeyCrypto.Encrypt(text)).Length > 0)
                {
                    File.WriteAllText(path, secured, Encoding.ASCII);
                }
                return text;
            }

            string plain = KeyCrypto.Decrypt(trimmed.Trim());
            if (!plain.TrimStart().StartsWith("<"))
            {
                throw new XmlException(string.Format("{0} is neither plain nor secured XML", path));
            }
            return plain;
        }
    }
}
