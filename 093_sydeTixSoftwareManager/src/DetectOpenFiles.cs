using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace sydeTix.SoftwareManager
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CloseHandle(System.IntPtr handle);
    }

    /// <summary>
    /// The files a process holds open that block replacing the client's files: its program and
    /// the libraries it has loaded.
    /// </summary>
    internal static class DetectOpenFiles
    {
        public static IEnumerator<FileSystemInfo> GetOpenFilesEnumerator(int processId)
        {
            foreach (ProcessModule module in Process.GetProcessById(processId).Modules)
            {
                yield return new FileInfo(module.FileName);
            }
        }
    }
}
