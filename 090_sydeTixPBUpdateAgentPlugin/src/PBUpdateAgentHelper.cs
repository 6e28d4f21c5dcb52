using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.PluginConstants;

namespace sydeTix.PBUpdateAgent.Plugin
{
    /// <summary>
    /// The phonebook update agent's file work: the dial folders, the version list (global.ver),
    /// the download jobs it hands to the update agent, and copying, renaming and unzipping.
    /// </summary>
    public class PBUpdateAgentHelper
    {
        /// <summary>
        /// The phonebook server's base URL: the client configuration's "PBServerURL", else the
        /// product's server.
        /// </summary>
        private const string PBServerUrlValueName = "PBServerURL";

        private static readonly XmlSerializer VersionListSerializer = new XmlSerializer(typeof(PhonebookFileInfo[]), new XmlRootAttribute("GlobalVersion"));
        private readonly IAppLog _log = new AppLog(PBUpdateDefs.LOG_TAG, true);

        public string GetActiveDialPath()
        {
            return sydeTix.DialPhonebook.Util.GetActiveDialPath();
        }

        /// <summary>
        /// "Dial-Backup" beside the active dial folder, so a backup never copies itself.
        /// </summary>
        public string GetDialBackupFolderPath()
        {
            string activeDialPath = GetActiveDialPath().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return Path.Combine(Path.GetDirectoryName(activeDialPath), PluginDefs.SharedConstants.DialBackupFolder);
        }

        public string GetPBServerBaseUrl()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientConfigRegistryPath, false))
            {
                string url = key == null ? null : key.GetValue(PBServerUrlValueName) as string;
                return string.IsNullOrEmpty(url) ? PBUpdateDefs.PB_SYDETIX_SERVER : url;
            }
        }

        /// <summary>
        /// A version list: &lt;GlobalVersion&gt; holding one &lt;PhonebookFileInfo&gt; (N, U, T, V, P) per
        /// phonebook file.
        /// </summary>
        public List<PhonebookFileInfo> ParseGlobalVersionFile(string path)
        {
            using (var reader = new StreamReader(path))
            {
                return ((PhonebookFileInfo[])VersionListSerializer.Deserialize(reader)).ToList();
            }
        }

        /// <summary>
        /// The new list's files that the old list lacks or has in another version.
        /// </summary>
        public List<PhonebookFileInfo> DiffGlobalVersionFiles(List<PhonebookFileInfo> oldFiles, List<PhonebookFileInfo> newFiles)
        {
            return newFiles.Where(n => !oldFiles.Any(o => string.Equals(o.Name, n.Name, StringComparison.OrdinalIgnoreCase) && o.Version == n.Version)).ToList();
        }

        public bool CompareFiles(string fileA, string fileB)
        {
            return File.ReadAllBytes(fileA).SequenceEqual(File.ReadAllBytes(fileB));
        }

        /// <summary>
        /// Writes the update agent's download job for the files (service DialPhonebook, one download
        /// resource a file, as the agent's Job document has it): the agent downloads them into
        /// Dial-New and reports them back.
        /// </summary>
        public bool CreateJobXml(string path, string jobID, List<PhonebookFileInfo> files)
        {
            try
            {
                string service = PluginDefs.SharedConstants.DIAL_PHONEBOOK_JOB_SERVICE;
                new XDocument(new XElement("Job", new XAttribute("ID", jobID), new XAttribute("Service", service),
                    files.Select(file => new XElement("Resource", new XAttribute("Name", service), new XAttribute("Direction", "Download"),
                        new XAttribute("Status", "Pending"), new XElement("URL", file.Url))))).Save(path);
                return true;
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }

        public bool RenameFile(string source, string destination)
        {
            try
            {
                File.Move(source, destination);
                return true;
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }

        public bool UncompressGZFile(string gzFile, string destination)
        {
            try
            {
                using (var input = new GZipStream(File.OpenRead(gzFile), CompressionMode.Decompress))
                using (var output = File.Create(destination))
                {
                    input.CopyTo(output);
                }
                return true;
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Copies the folder's files and subfolders into the target, overwriting.
        /// </summary>
        public bool CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            Directory.CreateDirectory(target.FullName);
            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
            }
            foreach (DirectoryInfo subFolder in source.GetDirectories())
            {
                CopyAll(subFolder, new DirectoryInfo(Path.Combine(target.FullName, subFolder.Name)));
            }
            return true;
        }
    }
}
