/*
 * Sends one text command to a named pipe server on the local machine and collects its reply. The
 * public ExecuteCommand passes the command to the private overload with a builder it then
 * discards, so callers only get a status code. The private overload encodes the command as UTF-16
 * and makes one blocking CallNamedPipe round trip through ClientSendPipeMessage. It then decodes
 * the reply and appends it to the caller's builder. Any failed call returns -1 and logs the Win32
 * error.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using sydeTix.Logger;

namespace sydeTix.Presentation.Server
{
    public class UIPipeClientHelper
    {
        #region NamedPipe Client
        private static readonly IAppLog _log = new AppLog("`PresentationServer:", true);

        private const Int32 ReturnOK = 0;
        private const Int32 ErrorInternal = -1;
        private const Int32 ErrorTimeout = -2;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CallNamedPipe(
            string lpNamedPipeName,
            byte[] lpInBuffer,
            uint nInBufferSize,
            [Out] byte[] lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesRead,
            uint nTimeOut);

        public static Int32 ExecuteCommand(String cmd)
        {
            StringBuilder sb = new StringBuilder();
            return ExecuteCommand(cmd, ref sb);
        }

        private static Boolean ClientSendPipeMessage(String lpNamedPipeName, Byte[] lpInBuffer, ref Byte[] lpOutBuffer, out Int32 lpBytesRead, Int32 nTimeOut, out Int32 win32Error)
        {
            UInt32 bytesReadFromServerResponse = 0;

            Boolean success = CallNamedPipe(lpNamedPipeName, lpInBuffer, (UInt32)lpInBuffer.Length,
                                                 lpOutBuffer, (UInt32)lpOutBuffer.Length,
                                                 out bytesReadFromServerResponse, (UInt32)nTimeOut);
            // Read right after the call: SetLastError=true saves the error, and a later native
            // call could overwrite it.
            Int32 error = Marshal.GetLastWin32Error();

            win32Error = error;
            lpBytesRead = (Int32)bytesReadFromServerResponse;
            return success;
        }

        private static Int32 ExecuteCommand(String full_cmd, ref StringBuilder outputstr)
        {
            UnicodeEncoding m_UniEncoding = new UnicodeEncoding();
            // Timeout is in milliseconds: 120 * 1000 = 120000, two minutes.
            Int32 serverResponseTimeout = 120 * 1000;
            // The "\\.\pipe\" prefix names a pipe on the local machine.
            String pipeName = @"\\.\pipe\" + PresentationServerPipe.Name;
            Byte[] inBuffer = m_UniEncoding.GetBytes(full_cmd);
            // The reply can't be longer than this 32 KB buffer.
            Byte[] outBuffer = new Byte[32 * 1024];

            _log.Info("ClientSendPipeMessage({0},{1})", pipeName, full_cmd);

            Int32 bytes;
            Int32 win32Error;
            Boolean fResult = ClientSendPipeMessage(pipeName, inBuffer, ref outBuffer, out bytes, serverResponseTimeout, out win32Error);
            if (!fResult)
            {
                _log.Error("ClientSendPipeMessage failed with error code {0}", win32Error);
                return ErrorInternal;
            }
            else
            {
                // Only the bytes actually read are decoded. For example, a reply of "OK" is 4
                // bytes in UTF-16, so the unused zero bytes are not turned into NUL characters.
                String sResponse = m_UniEncoding.GetString(outBuffer, 0, bytes);
                StringReader r = new StringReader(sResponse);
                outputstr.Append(r.ReadToEnd());

                _log.Info("ClientSendPipeMessage returned {0}", outputstr);
                return ReturnOK;
            }
        }

        #endregion
    }
}
