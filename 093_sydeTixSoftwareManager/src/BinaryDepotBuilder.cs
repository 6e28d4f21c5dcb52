/*
 * Copies each file found by Utils.WalkDirectoryTree into one flat destination directory, named
 * either by its plain file name or by a name built from it and its SHA1 digest. A name already
 * copied in this run is skipped, any other existing target gets an id suffix, and totals are
 * logged at the end.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace sydeTix.SoftwareManager
{
   /// <summary>
   /// Build Binary depot structure for target location.
   /// Based on local directory.
   /// </summary>
   internal class BinaryDepotBuilder
   {
      public static void CreateBinaryDepot(string srcDirectory, string dstDirectory, BatchDownloader.DownloadFileNameSchema downloadFileSchema)
      {
         int skipped = 0;
          int copied = 0;
          int duplDiffCase = 0;
         HashSet<string> hset = new HashSet<string>();

         // id counts files from 1 in walk order, so the 26th file yields the suffix
         // -AP0000001ADUPCASE.
         uint id = 0;
         List<string> lst = Utils.WalkDirectoryTree(srcDirectory);

         foreach (string fn in lst)
         {
            id++;
            byte[] checkD = Utils.ComputeFileHashSha1(fn);
            string initialFile = downloadFileSchema == BatchDownloader.DownloadFileNameSchema.FileNameWithChecksum
                                 ? Utils.FileName2BinDepotFileName(fn, checkD)
                                 : Path.GetFileName(fn);
            string destFile = Path.Combine(dstDirectory, initialFile);

            if (File.Exists(destFile))
            {
               skipped++;

               // hset compares names case-sensitively, so only exact repeats from this run are
               // skipped here.
               if (hset.Contains(initialFile)) 
                  continue;    // support completely same filename case only

               destFile += string.Format("-AP{0:X8}DUPCASE", id);
               if (File.Exists(destFile))
                  continue;
               duplDiffCase++;
            }

            File.Copy(fn, destFile);
            copied++;
            hset.Add(initialFile);
         }

         Utils.DebugLog("Total Files:     " + lst.Count);
         Utils.DebugLog("Copied Files:    " + copied);
         Utils.DebugLog("Duplicate Files: " + skipped);
         Utils.DebugLog("Duplicate Files with differnet case: " + duplDiffCase);
      }
   }
}
