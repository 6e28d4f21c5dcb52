/*
 * Encrypts a wireless profile XML into a temporary file, runs a separate executable with a
 * SetUserProfile command that names a GUID, a profile name and that file, and then deletes the
 * file. Run starts the process, optionally waits up to a timeout, and maps the exit code to
 * success or failure; a waited-for process still alive afterwards is killed in its finally block.
 * Set64BitUserProfile uses a fresh handler for each run, so the process field belongs to that one
 * run. The finalizer kills a process the instance still holds.
 */
using System;
using System.Linq;
using System.Text;
using sydeTix.Constants;
using sydeTix.Logger;
using System.Diagnostics;
using sydeTix.galroLor;
using System.IO;

namespace sydeTix.WiFi
{
    public class Wifi64BitHandler
    {
        /// <summary>
        /// Passed to WaitForExit in milliseconds, so the profile tool gets 45 seconds before it is
        /// killed.
        /// </summary>
        private const Int32 SetUserProfileTimeOut64Bit = 45000;    // 45 seconds

        private IAppLog _log;
		/// <summary>
		/// Holds the last started process; set back to null after a kill or an exception.
		/// </summary>
		private Process process = null;

		public Wifi64BitHandler()
        {
            _log = new AppLog("`Wifi64BitHandler:", true);
        }
			
        /// <summary>
        /// Runs only when the garbage collector finalizes the instance, so a process started
        /// without waiting may keep running until then.
        /// </summary>
        ~Wifi64BitHandler()
        {
			try{
				if ( (process != null) && !process.HasExited ){
					_log.Error("Process is still running, try killing it");
					process.Kill();
					process = null;
					_log.Error("Killed the process");
				}
			}catch(Exception e){
				_log.Error("{0}",e.Message);
			}
        }
		
        //Returns true if process did not exposed any failures, else returns false
        private EnumErrorCode Run (string filename, string cmdline, bool wait, Int32 timeOut)
        {
			EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
			
			try{
				_log.Info("Enter for Process:{0} with commandline:{1}",filename,cmdline);		
                process = new Process();
				process.StartInfo.FileName = filename;
                process.StartInfo.Arguments = cmdline;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;

                Boolean processStarted = process.Start();

                if (processStarted)
                {
                    if (wait)
                    {
                        // Wait for process termination
                        if ( process.WaitForExit(timeOut) )
                        {
                            // Success needs an exit within the timeout and an exit code equal to
                            // ERROR_SUCCESS; any other code, or a timeout, leaves ERROR_FAIL.
                            if ( (Int32)EnumErrorCode.ERROR_SUCCESS == process.ExitCode ){
                                    retVal = EnumErrorCode.ERROR_SUCCESS;
                            }
                        }
                        else
                        {
                            _log.Error("TimeOut occured while waiting for process:{0}", filename);
                        }
                    }
                    else
                    {
                        // Without waiting, a successful start counts as success and the exit code
                        // is never read.
                        retVal = EnumErrorCode.ERROR_SUCCESS;
                    }
                }
                else
                {
                    _log.Error("Failed to launch process :{0}", filename);
                }
			}
            catch (Exception e)
            {
                _log.Error(e);
				 process= null;
            }
			finally{
				// Only a waited-for process can still be running here, which means it outlived the
				// timeout, so it is killed.
				if ( wait && (process != null) && !process.HasExited){
					try{
						process.Kill();
						process = null;
						_log.Error("Process did not close in timely manner, hence terminating it abruptly");
					}catch(Exception e){
						_log.Error("{0}",e.Message);
					}
				}			
			}
			
            return retVal;
        }


        public EnumErrorCode Set64BitUserProfile(string strGuid, string profileName, string xml )
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;

            string userProfileTempFile = string.Empty;

            try
            {
                // GetTempFileName creates an empty file, so from here on the finally block has a
                // path to delete even if encryption or the run fails.
                userProfileTempFile = Path.GetTempFileName();
                retVal = SaveTempUserProfile(userProfileTempFile, xml);

                if (EnumErrorCode.ERROR_SUCCESS == retVal)
                {
                    string strFmt = @"SetUserProfile /Guid:{0} /ProfileName:{1} /FilePath:{2}";
                    // Each value is quoted so that spaces, quotes and backslashes reach the tool
                    // as a single argument.
                    string strCmdLine = string.Format(strFmt, QuoteArgument(strGuid), QuoteArgument(profileName), QuoteArgument(userProfileTempFile));
                    
                    Wifi64BitHandler wifi64ProcessHandler = new Wifi64BitHandler();

                    retVal = wifi64ProcessHandler.Run("elteRix.exe", strCmdLine, true, SetUserProfileTimeOut64Bit);
                }
            }
            catch (Exception e)
            {
                _log.Error("{0}", e.Message);
                retVal = EnumErrorCode.ERROR_FAIL;
            }
            finally
            {
                // Delete temp file
                if (!string.IsNullOrEmpty(userProfileTempFile))
                {
                    try
                    {
                        File.Delete(userProfileTempFile);
                    }
                    catch (Exception e)
                    {
                        _log.Error("{0}", e.Message);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Quotes one argument by the usual Windows command-line rules, where backslashes are
        /// literal unless they come before a quote; a null value gives an empty quoted string.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes are held back until the next character: before a quote they are
                // doubled and one more escapes the quote, otherwise they are written as they were;
                // for example a\"b becomes a\\\"b.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so that the closing quote is not escaped; for
            // example C:\dir\ becomes "C:\dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Encrypt returns Base64 text, which is decoded so that the raw encrypted bytes are
        /// written; FileMode.Create truncates the temp file first, and any failure is logged and
        /// returns ERROR_FAIL.
        /// </summary>
        private EnumErrorCode SaveTempUserProfile(string strUserProfileTempFile, string xml)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;

            try
            {
                //Encrypted and written to the file
                string profileXML = KeyCrypto.Encrypt(xml, true);

                //Convert from Base64String to bytearray ( profileArray )
                byte[] profileArray = Convert.FromBase64String(profileXML);

                //Write to file
                FileStream fs = new FileStream(strUserProfileTempFile, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                fs.Write(profileArray, 0, profileArray.Length);
                fs.Close();

                retVal = EnumErrorCode.ERROR_SUCCESS;
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return retVal;
        }
    }
}
