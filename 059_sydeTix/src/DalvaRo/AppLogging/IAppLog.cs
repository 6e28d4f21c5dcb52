namespace sydeTix.DalvaRo.AppLogging
{
    /// <summary>
    /// This interface allows an implementer to write a log message at a specific
    /// log level.
    /// </summary>
    public interface IAppLog
    {
        /// <summary>
        /// Write a message to the log file.
        /// </summary>
        /// <param name="logLevel">The log level of this msg.</param>
        /// <param name="msg">The msg to write to the log file.</param>
        void Write(LogLevel logLevel, string msg);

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
        void Write(LogLevel logLevel, string strFormat, params object[] args);

        /// <summary>
        /// Write an object to the log file.
        /// </summary>
        /// <param name="logLevel">The log level of this msg.</param>
        /// <param name="obj">The object to write to the log file.</param>
        void Write(LogLevel logLevel, object obj);
    }

    /// <summary>
    /// Identifies the severity level of a log message. 
    /// </summary>
    public enum LogLevel
    {
        /// <summary>Results in no application logging</summary>
        Off = 0,
        /// <summary>Identifies an error level message</summary>
        Error = 1,
        /// <summary>Identifies a warning level message</summary>
        Warning = 2,
        /// <summary>Identifies an informational level message</summary>
        Info = 3,
        /// <summary>Identifies a debug level message</summary>
        Debug = 4
    }
}
