using System;
using System.IO;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;

namespace sydeTix.galroLor
{
    public static partial class FileUtilities
    {
        /// <summary>
        /// Extracts the files of a zip archive into destinationFolder, keeping the archive's
        /// folders. An existing file is replaced only when overwrite is set; entries that would
        /// land outside destinationFolder are skipped. fileExtracted, when given, gets the full
        /// path of each file written. Returns false when the archive or a file cannot be read or
        /// written.
        /// </summary>
        public static bool UnzipArchive(string archivePath, string destinationFolder, bool overwrite, string password, Action<string> fileExtracted)
        {
            try
            {
                string root = Path.GetFullPath(destinationFolder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                using (var zip = new ZipFile(archivePath))
                {
                    if (!string.IsNullOrEmpty(password))
                    {
                        zip.Password = password;
                    }
                    foreach (ZipEntry entry in zip)
                    {
                        string target = Path.GetFullPath(Path.Combine(root, entry.Name));
                        if (!entry.IsFile || !target.StartsWith(root, StringComparison.OrdinalIgnoreCase) ||
                            (!overwrite && File.Exists(target)))
                        {
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (var input = zip.GetInputStream(entry))
                        using (var output = File.Create(target))
                        {
                            input.CopyTo(output);
                        }
                        if (fileExtracted != null)
                        {
                            fileExtracted(target);
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is UnauthorizedAccessException || e is SharpZipBaseException))
                {
                    throw;
                }
                return false;
            }
        }
    }
}
