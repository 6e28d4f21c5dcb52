using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace sydeTix.Logger
{
    /// <summary>
    /// Levels in rising detail: a line is written when its level is at or below the level set.
    /// </summary>
    public enum LogLevel
    {
        OFF = 0,
        INFO = 1,
        DEBUG = 2,
        VERBOSE = 3
    }

    /// <summary>
    /// Tags of the logs of whole areas.
    /// </summary>
    public static class LogCategory
    {
        public const string TYPE_VENUE = "`Venue: ";
    }

    public interface ILogDirectoryHelper
    {
        string LogDirectory { get; set; }
        string ApplicationDirectory { get; }
        bool CreateLogDirectory();
    }

    /// <summary>
    /// The parameters every log writer of the process works with; kept in LogWriter.config beside
    /// the log files so that all processes share one log level.
    /// </summary>
    [Serializable]
    public class LogWriterParams
    {
        public LogLevel LogLevel = LogLevel.INFO;

        public bool ShowProcessInfo = true;

        public bool EnableThreadsWatcher = true;

        public ThreadWatcherParams ThreadWatcher = new ThreadWatcherParams();

        internal LogWriterParams Clone()
        {
            var copy = (LogWriterParams)MemberwiseClone();
            copy.ThreadWatcher = ThreadWatcher ?? new ThreadWatcherParams();
            return copy;
        }
    }

    /// <summary>
    /// Values a process sets at AppLog.Initialize over those read from the config file; a null
    /// member leaves the config value.
    /// </summary>
    public class LogWriterParamOverrides
    {
        public bool? ShowProcessInfo { get; set; }

        public bool? EnableThreadsWatcher { get; set; }

        internal void ApplyTo(LogWriterParams config)
        {
            if (ShowProcessInfo.HasValue)
            {
                config.ShowProcessInfo = ShowProcessInfo.Value;
            }
            if (EnableThreadsWatcher.HasValue)
            {
                config.EnableThreadsWatcher = EnableThreadsWatcher.Value;
            }
        }
    }

    public static class LogWriterConfig
    {
        public const string ConfigFileName = "LogWriter.config";

        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(LogWriterParams));

        /// <summary>
        /// The config file of the log folder in use (set by AppLog.Initialize).
        /// </summary>
        internal static string ConfigFilePath { get; set; }

        /// <summary>
        /// Reads the config file; a missing or unreadable file gives the defaults.
        /// </summary>
        internal static LogWriterParams LoadConfig()
        {
            try
            {
                if (ConfigFilePath != null && File.Exists(ConfigFilePath))
                {
                    using (var stream = new FileStream(ConfigFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        return ((LogWriterParams)_serializer.Deserialize(stream)).Clone();
                    }
                }
            }
            catch (Exception)
            {
                // Do not log here: the logger itself is reading its config.
            }
            return new LogWriterParams();
        }

        /// <summary>
        /// Writes the config file and applies it to this process at once; other processes pick
        /// it up through their config watcher.
        /// </summary>
        public static void SaveConfig(LogWriterParams config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            if (ConfigFilePath != null)
            {
                try
                {
                    // The per-process switches (set by overrides) keep the values the file has.
                    var onDisk = LoadConfig();
                    var toSave = config.Clone();
                    toSave.ShowProcessInfo = onDisk.ShowProcessInfo;
                    toSave.EnableThreadsWatcher = onDisk.EnableThreadsWatcher;
                    Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
                    using (var stream = new FileStream(ConfigFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        _serializer.Serialize(stream, toSave);
                    }
                }
                catch (Exception ex)
                {
                    new AppLog("LogWriterConfig: ").Error("Could not save {0}: {1}", ConfigFilePath, ex.Message);
                }
            }
            AppLog.ApplyConfig(config);
        }
    }

    /// <summary>
    /// One log file, shared by every writer of the process and opened for appending by other
    /// processes too. UTF-16 with its byte-order mark, as the bus logger writes.
    /// </summary>
    internal sealed class LogFileWriter
    {
        private static readonly Dictionary<string, LogFileWriter> _writers = new Dictionary<string, LogFileWriter>(StringComparer.OrdinalIgnoreCase);
        private static readonly byte[] UnicodeTxtFileHeader = { 0xFF, 0xFE };

        private readonly object _sync = new object();
        private FileStream _stream;

        public string FilePath { get; private set; }

        private LogFileWriter(string filePath)
        {
            FilePath = filePath;
        }

        public static LogFileWriter Get(string filePath)
        {
            string fullPath = Path.GetFullPath(filePath);
            lock (_writers)
            {
                LogFileWriter writer;
                if (!_writers.TryGetValue(fullPath, out writer))
                {
                    writer = new LogFileWriter(fullPath);
                    _writers.Add(fullPath, writer);
                }
                return writer;
            }
        }

        public static void FlushAll()
        {
            LogFileWriter[] writers;
            lock (_writers)
            {
                writers = new List<LogFileWriter>(_writers.Values).ToArray();
            }
            foreach (var writer in writers)
            {
                writer.Flush();
            }
        }

        public static void CloseAll()
        {
            LogFileWriter[] writers;
            lock (_writers)
            {
                writers = new List<LogFileWriter>(_writers.Values).ToArray();
            }
            foreach (var writer in writers)
            {
                writer.Close();
            }
        }

        private bool Open()
        {
            if (_stream != null)
            {
                return true;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                _stream = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                return true;
            }
            catch (Exception)
            {
                // Do not log here: this is the logger. The line is lost, the next one tries again.
                return false;
            }
        }

        public void WriteLine(string line)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(line + "\r\n");
            lock (_sync)
            {
                if (!Open())
                {
                    return;
                }
                try
                {
                    // Other processes may have appended since the last write.
                    _stream.Seek(0, SeekOrigin.End);
                    if (_stream.Length == 0)
                    {
                        _stream.Write(UnicodeTxtFileHeader, 0, UnicodeTxtFileHeader.Length);
                    }
                    _stream.Write(bytes, 0, bytes.Length);
                    _stream.Flush();
                }
                catch (IOException) { }
                // At process exit the file may be finalized before a finalizer that logs.
                catch (ObjectDisposedException) { }
            }
        }

        public void Flush()
        {
            lock (_sync)
            {
                try
                {
                    if (_stream != null)
                    {
                        _stream.Flush(true);
                    }
                }
                catch (IOException) { }
            }
        }

        public void Close()
        {
            lock (_sync)
            {
                if (_stream != null)
                {
                    try
                    {
                        _stream.Flush(true);
                    }
                    catch (IOException) { }
                    _stream.Dispose();
                    _stream = null;
                }
            }
        }
    }
}
