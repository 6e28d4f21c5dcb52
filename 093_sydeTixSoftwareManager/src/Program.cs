/*
 * Command-line entry point. A static constructor registers assembly probe folders. Main then
 * requires the first argument to match a switch exactly, case-sensitively, with an exact argument
 * count. It dispatches to plugin install or uninstall, spec or ROP image building, client patching
 * or profile applying, and returns that operation's result as the exit code. Unmatched input logs
 * every argument and the usage text, then returns 0.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using sydeTix.SoftwareManager;
using System.Net.Cache;
using sydeTix;
using sydeTix.galroLor;

namespace sydeTix.SoftwareManager
{
    partial class Program
    {
        /// <summary>
        /// Scratch folder for the harness methods' intermediate files.
        /// </summary>
        private static string TempDirectory = @"v:\tmpfile";
        private static string DownloadedFileDirectoryName = "DownloadedFiles";

        static Program()
        {
            // Runs before Main, so the probe folders are registered before any dispatched code
            // loads other assemblies.
            AssemblyLoader.Init(new string[] { 
                @"..\..\..\..\..\iMobilityService\bin\Release",
                @"..\..\..\bin",
                @"..\Common",
                @"..\.."
            });
        }
        static int Main(string[] args)
        {
            Uri siteuri = new Uri(@"http://build-host.example/om10/BinaryDepot");

            if (args.Length > 0)
            {
                // A correct switch with the wrong count falls through to the usage text. For
                // example, "/CreateSpec src url" has 3 arguments instead of 4.
                if (args[0] == "/installplugins"
                    && args.Length == 2)
                {
                    string inputfolder = args[1];
                    return PluginInstaller.InstallAllPlugins(inputfolder);
                }
                else if (args[0] == "/uninstallplugins"
                    && args.Length == 2)
                {
                    string inputfolder = args[1];
                    return PluginInstaller.UninstallAllPlugins(inputfolder);

                }
                else if (args[0] == "/CreateSpec"
                    && args.Length == 4)
                {
                    // The command line supplies exactly one binary site URL.
                    string[] urls = { args[2] };
                    CreateSpecWithBinaries(args[1], urls, args[3]);
                    return 0;
                }
                else if (args[0] == "/CreateRopImage"
                    && args.Length == 4)
                {
                    string[] urls = { args[2] };
                    CreateRopImageWithBinaries(args[1], urls, args[3]);
                    return 0;
                }
                else if (args[0] == "/PatchClient"
                    && args.Length == 7)
                {
                    try
                    {
                        // Only this branch and ApplyNewProfile turn exceptions into -1. Exceptions
                        // from the spec and ROP builders propagate out of Main.
                        ClientPatcher.PatchIt(args[1], args[2], args[3], args[4], args[5], args[6]);
                        return 0;
                    }
                    catch (System.Exception e)
                    {
                        Utils.DebugLog("failed to patch.");
                        Utils.DebugLog(e.ToString());
                        return -1;
                    }
                }
                else if (args[0] == "/ApplyNewProfile" && args.Length >= 2 && args.Length <= 3)
                {
                    bool shouldOverwrite = false;
                    string profile;
                    // "/ApplyNewProfile /OVERWRITE p.zip" applies p.zip with overwrite.
                    // "/ApplyNewProfile p.zip" applies it without. "/ApplyNewProfile p.zip q"
                    // applies p.zip without overwrite and ignores q.
                    if (args.Length == 3 && string.Compare(args[1], "/overwrite", true) == 0) //force overwrite
                    {
                        profile = args[2];
                        shouldOverwrite = true;
                    }
                    else
                    {
                        profile = args[1];
                        shouldOverwrite = false;
                    }
                    return ApplyProfile(shouldOverwrite, profile);
                }
            }

            Utils.DebugLog("Invalid Input Parameter, count: " + args.Length);
            for (int i = 0; i < args.Length; ++i)
            {
                Utils.DebugLog("  [" + i + "]     \"" + args[i] + "\"");
            }
            Utils.DebugLog("------- end of params --------");

            Utils.DebugLog(
@"sydeTix Software Manager v2.0
Copyright(c) 2011 by sydeTix Inc., all rights reserved.
usage: 
  sydeTix.SoftwareManager.exe /installplugins <om dir>
  sydeTix.SoftwareManager.exe /uninstallplugins <om dir>
  sydeTix.SoftwareManager.exe /CreateSpec <source client program folder> <bin site URL> <output directory>
  sydeTix.SoftwareManager.exe /CreateRopImage <source Run-Once Package folder> <bin site URL> <output directory>
  sydeTix.SoftwareManager.exe /PatchClient <spec> <diff> <downloaded_files_dir> <dst_dir> <update_ctrl_file> <report_filename>
  sydeTix.SoftwareManager.exe /ApplyNewProfile [/overwrite] <profile zip file>
");

            // Invalid input still exits with 0.
            return 0;
        }



        /// <summary>
        /// Created lazily by ApplyProfile and then reused.
        /// </summary>
        private static TSLogger s_tsLog = null;
    }
}
