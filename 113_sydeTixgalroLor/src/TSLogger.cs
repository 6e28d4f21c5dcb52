using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Levels of troubleshoot entries: OFF is never written, ERROR and INFO when the log level is
    /// INFO or above, VERBOSE only at VERBOSE.
    /// </summary>
    public enum TROUBLESHOOT_LOGLEVEL
    {
        OFF = 0,
        ERROR = 1,
        INFO = 2,
        VERBOSE = 3
    }

    /// <summary>
    /// Writes single troubleshoot entries (see TroubleshootLog) from the plug-ins and tools.
    /// </summary>
    public class TSLogger
    {
        public void Log(TROUBLESHOOT_LOGLEVEL level, string category, string id, params object[] args)
        {
            LogLevel rank;
            switch (level)
            {
                case TROUBLESHOOT_LOGLEVEL.ERROR:
                case TROUBLESHOOT_LOGLEVEL.INFO:
                    rank = LogLevel.INFO;
                    break;
                case TROUBLESHOOT_LOGLEVEL.VERBOSE:
                    rank = LogLevel.VERBOSE;
                    break;
                default:
                    return;
            }
            TroubleshootLogFile.Write(rank, level.ToString(), 0, null, category, null, id, args);
        }
    }

    /// <summary>
    /// Writes the troubleshoot entries the UI sends (through the client utility service) into
    /// the troubleshoot log.
    /// </summary>
    public class TroubleShootLogHelper
    {
        public void WriteLogToDisk(string xmlLogStr)
        {
            TroubleshootLogFile.WriteRaw(xmlLogStr);
        }
    }
}
