using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace sydeTix.Bus
{
    /// <summary>
    /// Starts a program as the user logged on to the console. The system bus runs as LocalSystem in
    /// session 0, so there the user's token is taken from the active console session; a bus that
    /// already runs as a user starts the program itself.
    /// </summary>
    public static class LaunchInDiffSess
    {
        private const uint WAIT_OBJECT_0 = 0;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const uint MAXIMUM_ALLOWED = 0x02000000;
        private const int SecurityImpersonation = 2;
        private const int TokenPrimary = 1;
        private const int TokenLinkedToken = 19;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();
        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes, int impersonationLevel, int tokenType, out IntPtr newToken);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr token, int infoClass, out IntPtr info, int length, out int returnLength);
        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);
        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, System.Text.StringBuilder commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetExitCodeProcess(IntPtr process, out int exitCode);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        public static void CreateProcessAsCurrentUser(string commandLine, bool bElevate, int wait, out int pid, out bool exited, out int exitCode)
        {
            CreateProcessAsCurrentUser(commandLine, null, bElevate, wait, out pid, out exited, out exitCode);
        }

        public static void CreateProcessAsCurrentUser(string commandLine, string currentDirectory, bool bElevate, bool bWait, int timeout, out int pid, out bool exited, out int exitCode)
        {
            CreateProcessAsCurrentUser(commandLine, currentDirectory, bElevate, bWait ? timeout : -1, out pid, out exited, out exitCode);
        }

        /// <summary>
        /// wait: milliseconds to wait for the program to end; negative returns at once. exited
        /// tells whether it ended within the wait, and exitCode is its exit code if so (else 0).
        /// </summary>
        /// <exception cref="Win32Exception">The program could not be started.</exception>
        public static void CreateProcessAsCurrentUser(string commandLine, string currentDirectory, bool bElevate, int wait, out int pid, out bool exited, out int exitCode)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && WindowsIdentity.GetCurrent().IsSystem)
            {
                CreateProcessInConsoleSession(commandLine, currentDirectory, bElevate, wait, out pid, out exited, out exitCode);
                return;
            }

            string fileName, arguments;
            OSUtil.SplitCommandLine(commandLine, out fileName, out arguments);
            var startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.UseShellExecute = bElevate;
            if (bElevate)
                startInfo.Verb = "runas";
            if (!string.IsNullOrEmpty(currentDirectory))
                startInfo.WorkingDirectory = currentDirectory;

            using (Process p = Process.Start(startInfo))
            {
                pid = p.Id;
                exited = wait >= 0 && p.WaitForExit(wait);
                exitCode = exited ? p.ExitCode : 0;
            }
        }

        private static void CreateProcessInConsoleSession(string commandLine, string currentDirectory, bool bElevate, int wait, out int pid, out bool exited, out int exitCode)
        {
            IntPtr userToken = IntPtr.Zero, primaryToken = IntPtr.Zero, linkedToken = IntPtr.Zero, environment = IntPtr.Zero;
            var pi = new PROCESS_INFORMATION();
            try
            {
                if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out userToken))
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "WTSQueryUserToken failed");

                int length;
                // The elevated token of a split (UAC) administrator is linked to its filtered token.
                IntPtr sourceToken = userToken;
                if (bElevate && GetTokenInformation(userToken, TokenLinkedToken, out linkedToken, IntPtr.Size, out length))
                    sourceToken = linkedToken;

                if (!DuplicateTokenEx(sourceToken, MAXIMUM_ALLOWED, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out primaryToken))
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "DuplicateTokenEx failed");

                if (!CreateEnvironmentBlock(out environment, primaryToken, false))
                    environment = IntPtr.Zero;

                var si = new STARTUPINFO();
                si.cb = Marshal.SizeOf(typeof(STARTUPINFO));
                si.lpDesktop = @"winsta0\default";
                if (!CreateProcessAsUser(primaryToken, null, new System.Text.StringBuilder(commandLine), IntPtr.Zero, IntPtr.Zero, false,
                        CREATE_UNICODE_ENVIRONMENT, environment, currentDirectory, ref si, out pi))
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "CreateProcessAsUser failed: " + commandLine);

                pid = pi.dwProcessId;
                exited = wait >= 0 && WaitForSingleObject(pi.hProcess, (uint)wait) == WAIT_OBJECT_0;
                exitCode = 0;
                if (exited)
                    GetExitCodeProcess(pi.hProcess, out exitCode);
            }
            finally
            {
                if (pi.hThread != IntPtr.Zero) CloseHandle(pi.hThread);
                if (pi.hProcess != IntPtr.Zero) CloseHandle(pi.hProcess);
                if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                if (primaryToken != IntPtr.Zero) CloseHandle(primaryToken);
                if (linkedToken != IntPtr.Zero) CloseHandle(linkedToken);
                if (userToken != IntPtr.Zero) CloseHandle(userToken);
            }
        }
    }
}
