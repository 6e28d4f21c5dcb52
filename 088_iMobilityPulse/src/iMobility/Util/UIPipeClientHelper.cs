/*
 * Sends one text command to a local named pipe and returns an integer status, with the reply text
 * added to the caller's StringBuilder. ExecuteCommand wraps ExecutePipeCommand, which UTF-16
 * encodes the command and calls ClientSendPipeMessage. ClientSendPipeMessage makes one
 * CallNamedPipe call that connects, writes, reads and closes in a single step. ExecutePipeCommand
 * then decodes the bytes that were read.
 */
#region Using directives
using System;
using System.Text;
using System.IO.Pipes;
using sydeTix.Logger;
using System.IO;
using System.Runtime.InteropServices;
#endregion

namespace iMobility.Util
{
    /// <summary>
    /// This module is for use with Remote UI. Don't assume native references.
    /// </summary>
    public class UIPipeClientHelper
    {
        private readonly static IAppLog _log = new AppLog();
        /// <summary>
        /// Callers compare the result with ReturnOK. The negative values are this class's own
        /// failures, while a failed pipe call returns its Win32 error code instead.
        /// </summary>
        public const int ReturnOK           = 0;
        public const int ErrorInternal      = -1;
        public const int ErrorTimeout       = -2;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CallNamedPipe(string lpNamedPipeName, byte[] lpInBuffer, uint nInBufferSize, 
            [Out] byte[] lpOutBuffer, uint nOutBufferSize, out uint lpBytesRead, uint nTimeOut);

        /// <summary>
        /// Reads the reply into a throwaway builder and returns only the status.
        /// </summary>
        public static int ExecuteCommand(String cmd)
        {
            var outputstr = new StringBuilder();
            return ExecuteCommand(cmd, ref outputstr);
        }
        
        public static int ExecuteCommand(String cmd, ref StringBuilder outputstr)
        {
            int retval = ErrorInternal;

            try
            {
                retval = ExecutePipeCommand(cmd, ref outputstr);
            }
            catch (TimeoutException te)
            {
                retval = ErrorTimeout;
                _log.Error(te);
            }
            catch (IOException ioe)
            {
                _log.Error(ioe);
            }

            return retval;
        }

        static int ExecutePipeCommand(string cmd, ref StringBuilder outputstr)
        {
            int retcode = ErrorInternal; // error by default
            
            try
            {
                UnicodeEncoding encoding = new UnicodeEncoding();

                //120 seconds.
                int timeout = 120000;
                
                string    pipename  = "\\\\.\\pipe\\iMobility-UIPlugin-{5E088AC0-48D8-4f99-9545-A26F3447E4F5}";
                Byte[] bytesToSend  = encoding.GetBytes(cmd);
                // This 32768-byte reply buffer holds at most 16384 UTF-16 characters.
                Byte[] bytesRead    = new Byte[32768];

                int resultLen;
                int win32Error;
                bool callResult = ClientSendPipeMessage(pipename, bytesToSend, ref bytesRead, out resultLen, timeout, out win32Error);
                if (callResult == false)
                {
                    // A failed pipe call returns its Win32 error code as the status, not
                    // ErrorInternal, and outputstr is left untouched.
                    return win32Error;
                }

                // Only the resultLen bytes actually read are decoded; for example, a 14-byte reply
                // such as Proceed yields 7 characters.
                string str = encoding.GetString(bytesRead, 0, resultLen);

                StringReader strReader = new StringReader(str);
                outputstr.Append(strReader.ReadToEnd());
                retcode = ReturnOK;
            }
            catch (IOException ioe)
            {
                 _log.Error(ioe);
            }
            catch (ObjectDisposedException od)
            {
                _log.Error(od);
            }

            return retcode;
        }

        static bool ClientSendPipeMessage(string lpNamedPipeName, Byte[] lpInBuffer, ref Byte[] lpOutBuffer,
            out int lpBytesRead, int nTimeOut, out int win32Error)
        {
            uint bytesRead = 0;
            // The timeout is how long CallNamedPipe waits for a pipe instance to become available:
            // 120000 ms, which is 120 seconds.
            bool result = CallNamedPipe(lpNamedPipeName, lpInBuffer, (uint)lpInBuffer.Length, lpOutBuffer, (uint)lpOutBuffer.Length, out bytesRead, (uint)nTimeOut);
            int err = Marshal.GetLastWin32Error();
            win32Error = err;
            lpBytesRead = (int)bytesRead;

            return result;
        }
    }
}
