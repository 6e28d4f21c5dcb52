using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Microsoft.Win32;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.SoftwareManager.Config;

namespace sydeTix.SoftwareManager
{
    /// <summary>
    /// The software manager's file, spec and version helpers, and its log.
    /// </summary>
    internal static class Utils
    {
        private static readonly IAppLog _log = new AppLog("`SM: ", true);

        /// <summary>
        /// Written to the log and to the console (the program's output).
        /// </summary>
        public static void DebugLog(string format, params object[] args)
        {
            string message = AppLog.Format(format, args);
            _log.Info(message);
            Console.WriteLine(message);
        }

        public static SoftwareImageSpec ReadSpec(string specFile)
        {
            using (TextReader reader = SecuredXML.ReadXMLWithReader(specFile, SecuredXML.UnSecureOption.None))
            {
                return (SoftwareImageSpec)new XmlSerializer(typeof(SoftwareImageSpec)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Checks the image's XML signature, then reads it whatever the result.
        /// </summary>
        public static RunOncePackageImage VerifyAndReadRopImage(string imageFile, ref string statusInfo, ref bool isSignatureGood)
        {
            isSignatureGood = new XmlSignUtil().Verify(imageFile, ref statusInfo);
            using (TextReader reader = SecuredXML.ReadXMLWithReader(imageFile, SecuredXML.UnSecureOption.None))
            {
                return (RunOncePackageImage)new XmlSerializer(typeof(RunOncePackageImage)).Deserialize(reader);
            }
        }

        /// <summary>
        /// A depot keeps every file flat, under its name and SHA1 digest: "bin\a.dll" with digest
        /// 0A1B... is "a.dll.0A1B...".
        /// </summary>
        public static string FileName2BinDepotFileName(string fileName, byte[] digestValue)
        {
            return Path.GetFileName(fileName) + "." + BitConverter.ToString(digestValue).Replace("-", string.Empty);
        }

        public static string TargetFile2BinDepotFile(TargetFile file)
        {
            return FileName2BinDepotFileName(file.FileName, file.DigestValue);
        }

        public static byte[] ComputeFileHashSha1(string file)
        {
            using (var sha1 = SHA1.Create())
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return sha1.ComputeHash(stream);
            }
        }

        public static bool IsBinarySame(byte[] a, byte[] b)
        {
            return a != null && b != null && a.SequenceEqual(b);
        }

        public static bool IsFileContentSame(string fileA, string fileB)
        {
            return IsBinarySame(File.ReadAllBytes(fileA), File.ReadAllBytes(fileB));
        }

        /// <summary>
        /// Every file under the directory, by full path.
        /// </summary>
        public static List<string> WalkDirectoryTree(string directory)
        {
            return new List<string>(Directory.GetFiles(directory, "*", SearchOption.AllDirectories));
        }

        /// <summary>
        /// The installed client's version (CurrentVersion in the client's registry key, which the
        /// patcher writes), else the running program's.
        /// </summary>
        public static string GetClientVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, false))
            {
                string version = key == null ? null : key.GetValue("CurrentVersion") as string;
                return string.IsNullOrEmpty(version) ? WinProgram.ProductVersion : version;
            }
        }

        public static int CompareVersions(string a, string b)
        {
            return new Version(a).CompareTo(new Version(b));
        }

        /// <summary>
        /// Whether the system has a working network connection at all.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Deletes the directory with all it holds; a missing one is no error. With ignoreErrors a
        /// failure is only logged.
        /// </summary>
        public static void DeleteDirectory(string directory, bool ignoreErrors)
        {
            try
            {
                if (Directory.Exists(directory))
                    Directory.Delete(directory, true);
            }
            catch (Exception ex)
            {
                if (!ignoreErrors)
                    throw;
                DebugLog("Failed to delete directory: " + directory + ", " + ex.Message);
            }
        }
    }
}
