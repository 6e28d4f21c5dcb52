/*
 * Sends a command string over a named pipe as UTF-16 and splits the reply into a return code and
 * output text. ExecuteCommand encodes the text, and ClientSendPipeMessage makes one CallNamedPipe
 * round trip into a 32768-byte buffer. The first line of the reply is parsed as the integer code,
 * and the rest is appended to the caller's builder. The static overloads and the overloads without
 * a timeout only forward, using a new instance and the 120000 ms default.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using sydeTix.Bus;
using System.IO;
using System.Reflection;

namespace EPCmd
{
    public class EPCmd
    {
        /// <summary>
        /// The same UTF-16 encoder encodes the request and decodes the reply.
        /// </summary>
        private UnicodeEncoding Encoding = new System.Text.UnicodeEncoding();
        private const string CommandPipeName = @"\\.\pipe\IPEFSYSPCPIPE";
        /// <summary>
        /// The value is in milliseconds and is internal so Program can use it as its starting
        /// timeout.
        /// </summary>
        internal const int CommandPipeDefaultTimeout = 120000;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern private bool CallNamedPipe(string lpNamedPipeName,
              byte[] lpInBuffer,
              UInt32 nInBufferSize,
              [Out] byte[] lpOutBuffer,
              UInt32 nOutBufferSize,
              out UInt32 lpBytesRead,
              UInt32 nTimeOut);

        private static bool ClientSendPipeMessage(string lpNamedPipeName,
            byte[] lpInBuffer,
            ref byte[] lpOutBuffer,
            out int lpBytesRead,
            int nTimeOut,
            out int win32Error)
        {
            UInt32 bytesRead = 0;
            // CallNamedPipe connects, writes the request, reads one reply and closes, all in a
            // single call. nTimeOut is passed as its wait time in milliseconds.
            bool ret = CallNamedPipe(lpNamedPipeName, lpInBuffer, (UInt32)lpInBuffer.Length, lpOutBuffer, (UInt32)lpOutBuffer.Length, out bytesRead, (UInt32)nTimeOut);
            // The error is read straight after the call so that no later call can replace the
            // value CallNamedPipe set; this depends on SetLastError = true on the import.
            win32Error = Marshal.GetLastWin32Error();
            lpBytesRead = (int)bytesRead;
            return ret;
        }

        public static int ExecuteSingleCommand(string full_cmd, ref StringBuilder outputstr)
        {
            return ExecuteSingleCommand(full_cmd, ref outputstr, CommandPipeDefaultTimeout);
        }

        public static int ExecuteSingleCommand(string full_cmd, ref StringBuilder outputstr, int timeout)
        {
            EPCmd cmd = new EPCmd();
            return cmd.ExecuteCommand(full_cmd, ref outputstr, timeout);
        }

        public int ExecuteCommand(string full_cmd, ref StringBuilder outputstr)
        {
            return ExecuteCommand(full_cmd, ref outputstr, CommandPipeDefaultTimeout);
        }

        public int ExecuteCommand(string full_cmd, ref StringBuilder outputstr, int timeout)
        {
            //process command and arguments

            byte[] bytes = Encoding.GetBytes(full_cmd);
            byte[] resp = new byte[32768];
            int bytesread;
            int win32Error;
            bool ok = ClientSendPipeMessage(CommandPipeName, bytes, ref resp, out bytesread, timeout, out win32Error);
            if (!ok)
            {
                // Failure is reported as an exception that carries the Win32 error code, not as a
                // return value, so callers have to catch it.
                throw new TargetInvocationException("Sending command failed. It could be caused by iPlatform Service/Host was not running or command name was not found, Win32Error: " + win32Error, null);
            }
            else
            {
                // Only bytesread bytes are decoded, so the unused tail of the 32768-byte buffer is
                // ignored.
                string response = Encoding.GetString(resp, 0, bytesread);
                StringReader rdr = new StringReader(response);
                // The first line has to be an integer. An empty reply makes ReadLine return null,
                // and int.Parse then throws.
                int retcode = int.Parse(rdr.ReadLine());
                // The text is appended, so anything already in the caller's builder is kept.
                outputstr.Append(rdr.ReadToEnd());
                return retcode;
            }
        }
    }
}
