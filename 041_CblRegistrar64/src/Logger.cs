/*
 * Appends timestamped lines to a fixed log file under the common application data folder. The
 * constructor creates the file if it is missing, and each write opens, appends to and closes it
 * again.
 */
using System;
using System.IO;


namespace CblRegistrar64
{
    class Logger
    {
        /// <summary>
        /// Relative to CommonApplicationData (typically C:\ProgramData), so the full path becomes
        /// e.g. C:\ProgramData\NGC\Logs\CblRegistrar64.log.
        /// </summary>
        private const string PARTIAL_LOG_PATH = "NGC\\Logs\\CblRegistrar64.log";

        string _logFilePath = String.Empty;

        public Logger()
        {
            _logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).ToString(), PARTIAL_LOG_PATH);
            if (!File.Exists(_logFilePath))
            {
                FileStream fStr = File.Create(_logFilePath);
                fStr.Close();
            }
        }

        public void WriteLog(string msg)
        {
            try
            {
                using (StreamWriter w = File.AppendText(_logFilePath))
                {
                    // Each line holds the short date, then the full local date-time, then the
                    // message; DateTime.Now is read separately for each of the first two fields.
                    w.WriteLine("{0} {1} : {2}",
                        DateTime.Now.ToShortDateString(),
                        DateTime.Now.ToLocalTime(),
                        msg);
                    w.Flush();
                    w.Close();
                }
            }
            catch
            {
                ;
            }
        }
    }
}
