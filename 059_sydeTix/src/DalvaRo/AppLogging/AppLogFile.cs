using System;
using System.IO;


namespace sydeTix.DalvaRo.AppLogging
{
    /// <summary>
    /// This implementation of the IAppLog interface writes to a file.
    /// </summary>
    public sealed class AppLogFile : IAppLog
    {
        /// <summary>
        /// Object instance used to protect this classes critical section.
        /// </summary>
        private static readonly object _syncRoot = new Object();

        /// <summary>
        /// This objects StreamWriter.
        /// </summary>
        private static StreamWriter _logWriter = null;

        /// <summary>
        /// Open the application log as output, using the default log file path.
        /// </summary>
        public static void Open()
        {
            // Default log lives in the temp folder, named after the running executable
            // (FriendlyName already includes its extension), and is truncated on every Open.
            var logPath = Path.Combine(Path.GetTempPath(),
                AppDomain.CurrentDomain.FriendlyName + ".log");
            Open(logPath, false);
        }

        /// <summary>
        /// Open the application log as output, truncating or appending 
        ///  depending on the append argument.
        /// </summary>
        /// <param name="logPath">path to the log file</param>
        /// <param name="append">if true, log file contents are appended</param>
        public static void Open(string logPath, bool append)
        {
            // Replacing the writer under the same lock as Write keeps a concurrent Write from
            // seeing a half-swapped writer; the previous writer is not disposed here, so call
            // Close before reopening.
            lock (_syncRoot)
            {
                _logWriter = new StreamWriter(logPath, append);
                // AutoFlush makes each line reach disk immediately, so the log survives if the
                // process is killed or exits early via return.
                _logWriter.AutoFlush = true;
            }
        }

        /// <summary>
        /// Close the logfile.
        /// </summary>
        public static void Close()
        {
            lock (_syncRoot)
            {
                // Close is safe to call repeatedly or before Open because of the null check.
                if (_logWriter != null)
                {
                    _logWriter.Dispose();
                    _logWriter = null;
                }
            }
        }

        /// <summary>
        /// Write a message to the log file.
        /// </summary>
        /// <param name="logLevel">The log level of this msg.</param>
        /// <param name="msg">The msg to write to the log file.</param>
        public void Write(LogLevel logLevel, string msg)
        {
            // Level is left-padded to 7 characters ("Warning" is the longest name), so messages
            // line up in columns.
            var logData = String.Format("[{0:yyyy-MM-dd HH:mm:ss.fff}] [{1,-7}] {2}",
                DateTime.Now, logLevel, msg);
            lock (_syncRoot)
            {
                // Write has no null guard: calling it before Open or after Close throws
                // NullReferenceException.
                _logWriter.WriteLine(logData);
            }
        }

        /// <summary>
        /// Write a message to the log file.
        /// </summary>
        /// <param name="logLevel">The log level of this msg.</param>
        /// <param name="strFormat">
        /// A string containing zero or more format items.
        /// </param>
        /// <param name="args">
        /// An array containing zero or more objects to format.
        /// </param>
        public void Write(LogLevel logLevel, string strFormat, params object[] args)
        {
            // Format items in strFormat must match args; a stray brace in a message throws
            // FormatException.
            Write(logLevel, String.Format(strFormat, args));
        }

        /// <summary>
        /// Write an object to the log file.
        /// </summary>
        /// <param name="logLevel">The log level of this msg.</param>
        /// <param name="obj">The object to write to the log file.</param>
        public void Write(LogLevel logLevel, object obj)
        {
            // A null obj throws here rather than logging an empty line.
            Write(logLevel, obj.ToString());
        }
    }
}
