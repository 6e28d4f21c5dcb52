using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using sydeTix.galroLor;
using sydeTix.SoftwareManager.Config;

namespace sydeTix.SoftwareManager
{
    /// <summary>
    /// Writes the spec of a client folder: every file with its length, time and SHA1 digest, and
    /// the depots to fetch them from. The spec carries this program's product version.
    /// </summary>
    internal class SoftwareImageSpecBuilder
    {
        public const string SpecName = "Open Mobile";

        public static void CreateSpec(string rootdir, string[] binarySiteURLBase, string outputSpecFile)
        {
            if (rootdir[rootdir.Length - 1] != Path.DirectorySeparatorChar)
            {
                rootdir += Path.DirectorySeparatorChar;
            }

            var targets = new List<TargetFile>();
            foreach (string file in Utils.WalkDirectoryTree(rootdir))
            {
                var fileInfo = new FileInfo(file);
                targets.Add(new TargetFile
                {
                    FileName = file.Substring(rootdir.Length),
                    Timestamp = fileInfo.LastWriteTimeUtc,
                    Length = fileInfo.Length,
                    DigestValue = Utils.ComputeFileHashSha1(file),
                });
            }

            DateTime now = DateTime.UtcNow;
            var spec = new SoftwareImageSpec
            {
                Name = SpecName,
                Version = WinProgram.ProductVersion,
                Timestamp = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, now.Kind),
                BinarySource = binarySiteURLBase.Select(url => new BinarySource { URL = url }).ToArray(),
                ClientProgramFile = new SoftwareImageSpecClientProgramFile { Target = targets.ToArray() },
            };

            using (TextWriter writer = new StreamWriter(outputSpecFile))
            {
                new XmlSerializer(typeof(SoftwareImageSpec)).Serialize(writer, spec);
            }
            Utils.DebugLog("Spec created: {0}, files: {1}", outputSpecFile, targets.Count);
        }
    }
}
