/*
 * Writes timestamped, level-tagged lines to one UTF-16 file under the common application data
 * folder and echoes each line to the console. A lazily created singleton opens the file once and
 * keeps the stream open. Debug, Error and Warning format a line and pass it to WriteToLog, which
 * serializes writes on a shared lock and empties the file back to its byte-order mark when a write
 * would reach 8 MB.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace sydeTix.Bus
{
    public class BusLogger
    {
        /// <summary>
        /// This limit is checked against the stream length plus two bytes per character, so the
        /// file stays below this size.
        /// </summary>
        const int MaxLogSingleFileSize = 8 * 1024 * 1024;    // 8M
        const string LogFileNameFormat = "{0}_{1}_{2}.log";
        const string NGC_LOG_FOLDER = @"NGC\Logs";   // NGC logs is in CommonApplicationData
        readonly string LogFileName;                     // can not be changed after initialized
        FileStream LogFS;

        /// <summary>
        /// Marked volatile so that the double-checked read in Instance sees a fully constructed
        /// logger.
        /// </summary>
        private static volatile BusLogger instance;
        public static BusLogger Instance
        {
            get
            {
                if (instance == null)
                {
                    // The second null check inside the lock stops two threads that both saw null
                    // from each building a logger.
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new BusLogger();
                    }
                }

                return instance;
            }
        }

        private BusLogger()
        {
            string logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), NGC_LOG_FOLDER);
            if (!Directory.Exists(logFilePath))
            {
                Directory.CreateDirectory(logFilePath);
            }

            // The command-line hash is cut to 16 bits and written in hex, so a hash of 0x12345678
            // becomes the suffix "_5678.log". Processes started with different arguments usually
            // get different files.
            LogFileName = string.Format(LogFileNameFormat, Process.GetCurrentProcess().ProcessName, Environment.UserInteractive ? "User" : "Sys", ((ushort)Environment.CommandLine.GetHashCode()).ToString("X"));
            string fullLogFileName = Path.Combine(logFilePath, LogFileName);
            // The flag is true only when the file did not exist before the stream below creates
            // it.
            bool logFileCreatedAlready = !File.Exists(fullLogFileName);

            LogFS = new FileStream(fullLogFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            // An empty file gets the FF FE mark first, and an existing one is appended to from its
            // end.
            if (LogFS.Length == 0)
            {
                LogFS.Write(UnicodeTxtFileHeader, 0, UnicodeTxtFileHeader.Length);
            }
            else
            {
                LogFS.Seek(0, SeekOrigin.End);
            }

            if (logFileCreatedAlready)
            {
                try
                {
                    FileSecurity fsec = File.GetAccessControl(fullLogFileName);
                    // Grants the built-in Users group read and write on a newly created file.
                    fsec.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Read | FileSystemRights.Write, AccessControlType.Allow));
                    File.SetAccessControl(fullLogFileName, fsec);
                }
                catch (Exception exc)
                {
                    // The constructor already holds syncRoot through Instance, but C# locks are
                    // reentrant, so the nested lock in WriteToLog does not block.
                    WriteToLog("ERROR: Failed to Set log file permission.\r\n" + exc.ToString() + "\r\n");
                }
            }
        }

        void WriteToLog(string msg)
        {
            lock (syncRoot)
            {
                int msgByteLen = msg.Length * 2;
                if (LogFS.Length + msgByteLen >= MaxLogSingleFileSize)  // if it comes to LOG file max, clear log file
                {
                    LogFS.Flush();
                    // Drops every entry but keeps the two-byte mark, so later writes follow it.
                    LogFS.SetLength(UnicodeTxtFileHeader.Length);
                }

                Console.Write(msg);

                byte[] inmemryLogTxtBytes = Encoding.Unicode.GetBytes(msg);

                try
                {
                    LogFS.Write(inmemryLogTxtBytes, 0, inmemryLogTxtBytes.Length);
                    LogFS.Flush();
                }
                catch (IOException) { }
            }
        }

        private static readonly object syncRoot = new Object();

        public void Debug(string content)
        {
            var currentTime = DateTime.Now;

            var rslt = new StringBuilder();
            // Each line is a millisecond timestamp, a level tag, then the content and a newline;
            // Error and Warning build the same shape.
            rslt.Append(currentTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            rslt.Append(" DEBUG: ");
            rslt.AppendLine(content);

            var finalRetStr = rslt.ToString();

            WriteToLog(finalRetStr);
        }

        public void Error(string content)
        {
            var currentTime = DateTime.Now;

            var rslt = new StringBuilder();
            rslt.Append(currentTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            rslt.Append(" **ERROR**: ");
            rslt.AppendLine(content);

            var finalRetStr = rslt.ToString();

            WriteToLog(finalRetStr);
        }

        public void Warning(string content)
        {
            DateTime currentTime = DateTime.Now;

            var rslt = new StringBuilder();
            rslt.Append(currentTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            rslt.Append(" WARNING: ");
            rslt.AppendLine(content);

            var finalRetStr = rslt.ToString();

            WriteToLog(finalRetStr);
        }

        public static void Test()
        {
            var r = new Random();
            int i = 0;
            string testText = "skdfjsdlfjsdlfkjsdflkajsdjfaskjdfsalkdfjsaldkfjsadlfkjasldkfjsaldfkjaslfkjsadlkfjsadlfkjsadlfkasjdlfksajdflksadjflksadjflskadjflsakdjfslakjfslkdjfslkdjflsdkjflksjdflkasjdflkasjflflskajdflksadjfslzkjfsdlkjfsdlakjfaslkdjsdflksadjflakjdflkasjflksadjflasdjflasdkjfasldkfjsadlfkjsadlkfjsadlfjsdlfjsdfsaljsfdsfsfsdfsdfsdfsdfsfsf";

            // This loop runs until the process ends, appending lines with a random tail of the
            // sample text to exercise the size limit.
            while (true)
            {
                ++i;
                BusLogger.Instance.Debug("[" + i.ToString() + "] test messages" + testText.Substring(r.Next(0, testText.Length - 1)));
                Thread.Sleep(0);
            }
        }

        #region Private Members
        readonly byte[] UnicodeTxtFileHeader = { 0xFF, 0xFE };
        #endregion
    }
}
