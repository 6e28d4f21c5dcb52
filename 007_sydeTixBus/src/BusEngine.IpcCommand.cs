/*
 * Sends a command string to a named pipe server with the Win32 CallNamedPipe call and reads the
 * reply. The command is sent as UTF-16 text. The reply's first line is parsed as an integer result
 * code, and the rest is appended to the caller's StringBuilder. Reply buffers come from a shared
 * static ByteArrayPool and are returned to it afterward.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace sydeTix.Bus
{
    public class EPHelperCommandPipeClientException : Exception
    {
        public EPHelperCommandPipeClientException(string msg)
            : base(msg)
        {
        }
    } 
    public class EPHelperCommandPipeClient
    {
        #region pipe Windows API imports
        [DllImport("Kernel32.dll", SetLastError = true)]
        static extern bool CallNamedPipe(
        string lpNamedPipeName, // pipe name
        byte[] lpInBuffer,       // write buffer
        uint nInBufferSize,     // write buffer size
        [Out] byte[] lpOutBuffer,      // read buffer
        uint nOutBufferSize,    // read buffer size
        out uint lpBytesRead,   // byte of read
        uint nTimeOut        // time out from now, also comes from Pipe Server side
        );
        #endregion

        /// <summary>
        /// 120000 ms, that is two minutes.
        /// </summary>
        internal const int CommandPipeDefaultTimeout = 120000;
        private string CommandPipeName;

        /// <summary>
        /// Static, so all client instances share the pool; 4 is only the queue's initial capacity,
        /// not a limit.
        /// </summary>
        private static ByteArrayPool OutBufferPool = new ByteArrayPool(EPHelperCommandPipeServerConsts.MaxPipeResponseLength, 4);

        /// <summary>
        /// CallNamedPipe connects, writes the request, reads one reply and closes in a single call,
        /// waiting up to nTimeOut ms for a pipe instance.
        /// </summary>
        private static bool ClientSendPipeMessage(string lpNamedPipeName, byte[] lpInBuffer, ref byte[] lpOutBuffer, out int lpBytesRead, int nTimeOut, out int win32Error)
        {
            uint bytesRead = 0;
            bool bSucceed = CallNamedPipe(
            lpNamedPipeName,
            lpInBuffer, (uint)lpInBuffer.Length,
            lpOutBuffer, (uint)lpOutBuffer.Length,
            out bytesRead,
            (uint)nTimeOut);
            // Read right after the call, before any other API call can overwrite the last error;
            // it is captured even on success.
            int errcode = Marshal.GetLastWin32Error();
            win32Error = errcode;
            lpBytesRead = (int)bytesRead;
            return bSucceed;
        }
        private System.Text.UnicodeEncoding Encoding = new UnicodeEncoding();

        public EPHelperCommandPipeClient(String pipeName)
        {
            // The \\.\pipe\ prefix addresses a pipe on the local machine.
            CommandPipeName = @"\\.\pipe\" + pipeName;
        }

        /// <exception cref="EPHelperCommandPipeClientException">
        ///     Thrown when an error occurs while sending the command.
        /// </exception>
        public int ExecuteCommand(string full_cmd, ref StringBuilder outputstr, int timeout)
        {
            // Shows how the result is produced: a reply of "0\r\nDone" returns 0 and appends
            // "Done" to outputstr. If the reply has no first line, ReadLine gives null and
            // int.Parse throws.
            Byte[] bytes = Encoding.GetBytes(full_cmd);
            Byte[] buffer = OutBufferPool.Allocate();
            int outputlen;
            int win32err;

            try
            {
                bool bret = ClientSendPipeMessage(CommandPipeName, bytes, ref buffer, out outputlen, timeout, out win32err);
                if (!bret)
                {
                    BusLogger.Instance.Debug(String.Format(@"EPHelperCommandPipeClient:ExecuteCommand(""{0}"", ""{1}"", ref outbuffer, out byte_read, {2}, win32err) returned false with win32err {3}", CommandPipeName, full_cmd, timeout, win32err));
                    throw new EPHelperCommandPipeClientException("Sending command failed. Win32Error: " + win32err);
                }

                // Only the outputlen bytes actually read are decoded, since the pooled buffer may
                // hold leftover data from earlier calls.
                String op = Encoding.GetString(buffer, 0, outputlen);
                StringReader sreader = new StringReader(op);
                int ret = int.Parse(sreader.ReadLine());
                outputstr.Append(sreader.ReadToEnd());
                return ret;
            }
            finally
            {
                // Returned in finally so a failed send or parse does not drop the buffer from the
                // pool.
                OutBufferPool.Free(buffer);
            }
        }
    }

    class EPHelperCommandPipeServerConsts
    {
        public const int MaxPipeRequestLength = 32768;
        public const int MaxPipeResponseLength = 32768;
    } 
}
