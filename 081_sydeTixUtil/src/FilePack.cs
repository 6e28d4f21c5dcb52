using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace sydeTix.Util
{
    /// <summary>
    /// A signed directory. The directory holds FilePack.xml, which lists every other file of the
    /// directory with its SHA-256 hash and carries an enveloped XML signature of the plug-in
    /// signing certificate (checked by XmlSignUtil):
    /// &lt;FilePack&gt;&lt;File Name="BusConfig.xml" SHA256="base64"/&gt;...&lt;Signature .../&gt;&lt;/FilePack&gt;
    /// Sub-directories are not part of the pack.
    /// </summary>
    public class FilePack
    {
        public const string ManifestFileName = "FilePack.xml";

        public enum Reason
        {
            Valid,
            DirectoryNotFound,
            ManifestNotFound,
            SignatureInvalid,
            FileNotListed,
            FileNotFound,
            FileChanged,
        }

        /// <summary>
        /// Lock keeps the verified files open for reading (others may read, nobody may write)
        /// until UnlockAndClearFileList.
        /// </summary>
        public enum FileProtection
        {
            None,
            Lock,
        }

        public bool VerifyDirectory(string dir_to_verify)
        {
            Reason reason;
            List<FileStream> fileLocks;
            return VerifyDirectory(dir_to_verify, out reason, FileProtection.None, out fileLocks);
        }

        /// <summary>
        /// True when the manifest's signature is valid, every file of the directory is listed and
        /// every listed file exists with its listed hash. fileLocks is set only when the result
        /// is true and protection is Lock.
        /// </summary>
        public bool VerifyDirectory(string dir_to_verify, out Reason reason, FileProtection protection, out List<FileStream> fileLocks)
        {
            fileLocks = null;
            if (!Directory.Exists(dir_to_verify))
            {
                reason = Reason.DirectoryNotFound;
                return false;
            }
            string manifestPath = Path.Combine(dir_to_verify, ManifestFileName);
            if (!File.Exists(manifestPath))
            {
                reason = Reason.ManifestNotFound;
                return false;
            }

            List<FileStream> opened = new List<FileStream>();
            try
            {
                FileStream manifestStream = OpenLocked(manifestPath);
                opened.Add(manifestStream);
                XmlDocument manifest = new XmlDocument();
                manifest.XmlResolver = null;
                manifest.PreserveWhitespace = true;
                try
                {
                    manifest.Load(manifestStream);
                }
                catch (XmlException)
                {
                    reason = Reason.SignatureInvalid;
                    return false;
                }
                if (!IsSigned(manifest))
                {
                    reason = Reason.SignatureInvalid;
                    return false;
                }

                Dictionary<string, string> listed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (XmlElement file in manifest.DocumentElement.GetElementsByTagName("File"))
                {
                    listed[file.GetAttribute("Name")] = file.GetAttribute("SHA256");
                }

                foreach (string path in Directory.GetFiles(dir_to_verify))
                {
                    string name = Path.GetFileName(path);
                    if (!name.Equals(ManifestFileName, StringComparison.OrdinalIgnoreCase) && !listed.ContainsKey(name))
                    {
                        reason = Reason.FileNotListed;
                        return false;
                    }
                }

                using (SHA256 sha = SHA256.Create())
                {
                    foreach (KeyValuePair<string, string> entry in listed)
                    {
                        string path = Path.Combine(dir_to_verify, Path.GetFileName(entry.Key));
                        if (!File.Exists(path))
                        {
                            reason = Reason.FileNotFound;
                            return false;
                        }
                        FileStream stream = OpenLocked(path);
                        opened.Add(stream);
                        string hash = Convert.ToBase64String(sha.ComputeHash(stream));
                        stream.Position = 0;
                        if (hash != entry.Value)
                        {
                            reason = Reason.FileChanged;
                            return false;
                        }
                    }
                }

                reason = Reason.Valid;
                if (protection == FileProtection.Lock)
                {
                    fileLocks = opened;
                    opened = null;
                }
                return true;
            }
            finally
            {
                if (opened != null)
                    UnlockAndClearFileList(ref opened);
            }
        }

        private static FileStream OpenLocked(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        private static bool IsSigned(XmlDocument manifest)
        {
            try
            {
                string statusInfo = string.Empty;
                return new sydeTix.galroLor.XmlSignUtil().Verify(manifest, ref statusInfo);
            }
            catch (InvalidDataException)
            {
                // no signer certificate of ours in the signature, or the certificate is invalid
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        public static void UnlockAndClearFileList(ref List<FileStream> fileLocks)
        {
            foreach (FileStream stream in fileLocks)
            {
                stream.Dispose();
            }
            fileLocks.Clear();
        }
    }
}
