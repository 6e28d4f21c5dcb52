/*
 * Writes a run-once package image XML for a folder tree. The image holds the given binary source
 * URLs and one package with a fixed test identity and a single cmd.exe command. The package has
 * one target entry per file under the root, with its relative name, UTC write time, size and SHA-1
 * digest. The file count and total bytes are logged at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using sydeTix.SoftwareManager;
using sydeTix.SoftwareManager.Config;

namespace sydeTix.SoftwareManager
{
    class RopImageBuilder
    {
        public static void CreateRopImage(string rootdir, string[] binarySiteURLBase, string outputImageFile)
        {
            RunOncePackageImage image = new RunOncePackageImage();

            var bsList = new List<BinarySource>();
            foreach (var url in binarySiteURLBase)
            {
                var bs = new BinarySource() { URL = url };
                bsList.Add(bs);
            }
            image.BinarySource = bsList.ToArray();

            Config.RunOncePackage rop = new Config.RunOncePackage();
            //ROP test uid "8509206"
            rop.UID = "8509206";
            rop.Name = "Test ROP"; // test rop name
            DateTime now = DateTime.UtcNow;
            // Drops sub-second ticks while keeping the UTC kind. For example, 10:15:30.734 becomes
            // 10:15:30.000.
            rop.Timestamp = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, now.Kind);
            rop.Version = "1.1.0"; // test version.
            rop.RunCLI = new RunCLI[] { new RunCLI() { Value="cmd.exe"} };

            long totalBytes = 0;
            long totalCount = 0;
            var targets = new List<TargetFile>();
            var filelist = Utils.WalkDirectoryTree(rootdir);

            DateTime t2 = DateTime.Now;
            // rootdir must be non-empty because its last character is read. The separator is added
            // after the walk so that the Substring below removes exactly the root prefix.
            if (rootdir[rootdir.Length - 1] != Path.DirectorySeparatorChar)
            {
                rootdir += Path.DirectorySeparatorChar;
            }
            foreach (var file in filelist)
            {
                var fileInfo = new FileInfo(file);
                TargetFile obj = new TargetFile();
                // Example: root C:\pkg becomes C:\pkg\, and file C:\pkg\bin\a.dll is stored as
                // bin\a.dll.
                obj.FileName = file.Substring(rootdir.Length);
                obj.Timestamp = fileInfo.LastWriteTimeUtc; // CAUTION
                obj.Length = fileInfo.Length;
                // The digest is SHA-1 of the file contents.
                obj.DigestValue = Utils.ComputeFileHashSha1(file);  //so far only sha1 is default through sm12
                targets.Add(obj);

                totalBytes += fileInfo.Length;
                totalCount += 1;
            }
            rop.Target = targets.ToArray();
            targets = null;

            image.RunOncePackage = new Config.RunOncePackage[1] { rop };

            using (TextWriter textWriter = new StreamWriter(outputImageFile))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(RunOncePackageImage));
                serializer.Serialize(textWriter, image);
            }


            Utils.DebugLog("Scanned file count: " + totalCount);
            Utils.DebugLog("Scanned file bytes: " + totalBytes);
        }
    }
}
