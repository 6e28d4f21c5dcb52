/*
 * Starts WPFWarmup.exe, if it exists, from the Common folder beside this assembly's directory,
 * without waiting for it to finish; Dispose does nothing.
 */
using System.Diagnostics;
using System.IO;
using System;
namespace sydeTix.UIPlugin
{
    public class WPFPrefetch : IDisposable
    {
        public WPFPrefetch()
        {
            var WPFfilename =
            Path.Combine(Path.GetDirectoryName(typeof(WPFPrefetch).Assembly.Location), @"..\Common\WPFWarmup.exe");
            if (File.Exists(WPFfilename))
                System.Diagnostics.Process.Start(WPFfilename);
        }

        public void Dispose()
        {
        }
    }
}
