/*
 * Builds the shared folder and file paths once, in the static constructor, from the process's
 * current working directory at the moment the type is first used. The layout is a Diagnostic
 * folder with Logs and Media subfolders and a Networks.txt list inside it. Changing the working
 * directory later does not move these paths.
 */
using System.IO;

namespace ConflictDetection.Shared
{
	public class ConflictDetectionConsts
	{
                public const string CommonRegistry = @"HKEY_LOCAL_MACHINE\SOFTWARE\ConflictDetection\";

                public static readonly string CommonDir;
                public static readonly string LogDir;
                public static readonly string NetworksFilename;
                public static readonly string MediaDir;

                static ConflictDetectionConsts()
                {
                        string baseDir = Directory.GetCurrentDirectory();
                        CommonDir = Path.Combine(baseDir, @"Diagnostic");
                        LogDir = Path.Combine(CommonDir, "Logs");
                        MediaDir = Path.Combine(CommonDir, "Media");
                        NetworksFilename = Path.Combine(CommonDir, @"Networks.txt");
                }
	}
}
