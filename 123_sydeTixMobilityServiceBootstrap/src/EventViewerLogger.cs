using System.Diagnostics;

namespace sydeTix.MobilityServiceBootstrap
{
    /// <summary>
    /// EventViewerLogger
    /// </summary>
    public abstract class EventViewerLogger
    {
        /// <summary>
        /// Shared by every caller. It stays null until InitializeEventLogger runs, so LogMessage
        /// must not be called before that.
        /// </summary>
        private static EventLog serviceLog;

        /// <summary>
        /// Initialize
        /// </summary>
        public static void InitializeEventLogger()
        {
            //Create because we are going to write
            if (serviceLog == null)
            {
                serviceLog = new EventLog();
            }

            // Creating a source needs rights to write the event log registry. It is done once, and
            // later runs find the source already there.
            if (!EventLog.SourceExists("iMobilityService"))
            {
                EventLog.CreateEventSource("iMobilityService", "Application");
            }                 

        }

        /// <summary>
        /// Log message to event viewer
        /// </summary>
        /// <param name="message"></param>
        /// <param name="entryType"></param>
        public static void LogMessage(string message, EventLogEntryType entryType)
        {
            // The source is set again on every write because the shared instance is created
            // without one.
            serviceLog.Source = "iMobilityService";
            serviceLog.WriteEntry(message, entryType);
        }

        /// <summary>
        /// Log message to event viewer - debug build only
        /// </summary>
        /// <param name="message"></param>
        /// <param name="entryType"></param>
        [Conditional("DEBUG")]
        public static void LogMessageDebug(string message, EventLogEntryType entryType)
        {
            serviceLog.Source = "iMobilityService";
            serviceLog.WriteEntry(message, entryType);
        }

    }
}
