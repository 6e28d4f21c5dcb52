using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace sydeTix.Logger
{
    public delegate void LogConfigWatcher(LogWriterParams config);

    public interface IAppLog
    {
        string Tag { get; set; }

        void Info(string message);
        void Info(string format, params object[] args);
        void Info(Exception ex);
        void InfoStackIx(int stackIx, string format, params object[] args);

        void Error(string message);
        void Error(string format, params object[] args);
        void Error(Exception ex);
        void Error(Exception ex, string format, params object[] args);

        void Warning(string format, params object[] args);

        void Debug(string format, params object[] args);

        void Verbose(string message);
        void Verbose(string format, params object[] args);
        void VerboseStackIx(int stackIx, string format, params object[] args);

        void TraceEnter();
        void TraceEnter(string format, params object[] args);
        void TraceExit();
        void TraceExit(string format, params object[] args);

        void Flush();
        void Finish();
    }

    /// <summary>
    /// The process log. Every AppLog writes to the file set by AppLog.Initialize (by default
    /// &lt;process&gt;.log in the log folder of LogDirectoryHelper), one line each:
    /// "yyyy-MM-dd HH:mm:ss.fff [thread] LEVEL: tag[Class.Method: ]message".
    /// Errors, warnings and info reach the file at level INFO and above, Debug at DEBUG,
    /// Verbose and the trace lines only at VERBOSE.
    /// </summary>
    public class AppLog : IAppLog
    {
        private static readonly object _sync = new object();
        private static LogWriterParams _config;
        private static LogFileWriter _writer;
        private static FileSystemWatcher _configFileWatcher;
        private static Timer _threadsWatcher;
        private static event LogConfigWatcher _configWatchers;

        private readonly bool _logWithCallerInfo;
        private readonly int _stackIx;

        public string Tag { get; set; }

        /// <summary>
        /// The tag is the name of the class that creates the log.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AppLog()
            : this(CallerTypeTag(), false)
        {
        }

        /// <param name="tag">Written before every message ("" for none).</param>
        /// <param name="logWithCallerInfo">true writes the calling Class.Method before each message.</param>
        /// <param name="stackIx">How many frames above the caller the named method is (0: the caller).</param>
        public AppLog(string tag, bool logWithCallerInfo = false, int stackIx = 0)
        {
            Tag = tag ?? string.Empty;
            _logWithCallerInfo = logWithCallerInfo;
            _stackIx = stackIx;
        }

        #region Static members

        /// <summary>
        /// The parameters in force in this process (level, process info, threads watcher).
        /// </summary>
        public static LogWriterParams Config
        {
            get
            {
                EnsureInitialized();
                return _config;
            }
        }

        /// <summary>
        /// The folder of the log file in use.
        /// </summary>
        internal static string LogDirectory
        {
            get
            {
                EnsureInitialized();
                return Path.GetDirectoryName(_writer.FilePath);
            }
        }

        public static void Initialize(string logFile)
        {
            Initialize(logFile, null);
        }

        /// <summary>
        /// Directs the log of this process to logFile: a bare name goes in the log folder of
        /// LogDirectoryHelper, a full path is taken as given. The config (LogWriter.config in
        /// the same folder) is read and watched, then overrides are applied over it.
        /// </summary>
        public static void Initialize(string logFile, LogWriterParamOverrides overrides)
        {
            if (string.IsNullOrEmpty(logFile))
            {
                throw new ArgumentNullException("logFile");
            }
            lock (_sync)
            {
                string path = logFile;
                if (!Path.IsPathRooted(path))
                {
                    var directoryHelper = new LogDirectoryHelper();
                    directoryHelper.CreateLogDirectory();
                    path = Path.Combine(directoryHelper.LogDirectory, logFile);
                }
                var writer = LogFileWriter.Get(path);
                LogWriterConfig.ConfigFilePath = Path.Combine(Path.GetDirectoryName(writer.FilePath), LogWriterConfig.ConfigFileName);
                var config = LogWriterConfig.LoadConfig();
                if (overrides != null)
                {
                    overrides.ApplyTo(config);
                }
                if (_writer != null && _writer != writer)
                {
                    _writer.Close();
                }
                // The config is in place before the writer, which marks the log as initialized.
                _config = config;
                _writer = writer;
                WatchConfigFile();
                UpdateThreadsWatcher();
            }
            if (_config.ShowProcessInfo)
            {
                WriteProcessInfo();
            }
        }

        public static void RegisterConfigWatcher(LogConfigWatcher watcher)
        {
            _configWatchers += watcher;
        }

        public static void UnregisterConfigWather(LogConfigWatcher watcher)
        {
            _configWatchers -= watcher;
        }

        private static void EnsureInitialized()
        {
            if (_writer == null)
            {
                lock (_sync)
                {
                    if (_writer == null)
                    {
                        Initialize(Process.GetCurrentProcess().ProcessName + ".log", null);
                    }
                }
            }
        }

        /// <summary>
        /// Puts a changed config in force and tells the watchers.
        /// </summary>
        internal static void ApplyConfig(LogWriterParams config)
        {
            EnsureInitialized();
            lock (_sync)
            {
                if (!ReferenceEquals(config, _config))
                {
                    // The per-process switches stay as Initialize set them.
                    config.ShowProcessInfo = _config.ShowProcessInfo;
                    config.EnableThreadsWatcher = _config.EnableThreadsWatcher;
                    _config = config;
                }
                UpdateThreadsWatcher();
            }
            var watchers = _configWatchers;
            if (watchers != null)
            {
                watchers(_config);
            }
        }

        private static void WatchConfigFile()
        {
            if (_configFileWatcher != null)
            {
                _configFileWatcher.Dispose();
                _configFileWatcher = null;
            }
            try
            {
                string configFile = LogWriterConfig.ConfigFilePath;
                var watcher = new FileSystemWatcher(Path.GetDirectoryName(configFile), Path.GetFileName(configFile));
                watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.CreationTime | NotifyFilters.Size | NotifyFilters.FileName;
                FileSystemEventHandler onChanged = (sender, e) =>
                {
                    var loaded = LogWriterConfig.LoadConfig();
                    if (loaded.LogLevel != _config.LogLevel)
                    {
                        ApplyConfig(loaded);
                    }
                };
                watcher.Changed += onChanged;
                watcher.Created += onChanged;
                watcher.EnableRaisingEvents = true;
                _configFileWatcher = watcher;
            }
            catch (Exception)
            {
                // No folder to watch: the config stays as read.
            }
        }

        private static void WriteProcessInfo()
        {
            try
            {
                var process = Process.GetCurrentProcess();
                new AppLog("").Info("Process {0} (pid {1}) started {2} by {3}\\{4}; {5}; CLR {6}; log level {7}; command line: {8}",
                    process.ProcessName, process.Id, process.StartTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    Environment.UserDomainName, Environment.UserName, Environment.OSVersion, Environment.Version,
                    _config.LogLevel, Environment.CommandLine);
            }
            catch (Exception ex)
            {
                new AppLog("").Error(ex);
            }
        }

        #endregion

        #region Threads watcher

        private static TimeSpan _lastCpuTime;
        private static DateTime _lastCheck;

        private static void UpdateThreadsWatcher()
        {
            bool enable = _config.EnableThreadsWatcher && _config.LogLevel != LogLevel.OFF;
            if (!enable)
            {
                if (_threadsWatcher != null)
                {
                    _threadsWatcher.Dispose();
                    _threadsWatcher = null;
                }
                return;
            }
            int interval = Math.Max(1000, _config.ThreadWatcher.CheckInterval);
            if (_threadsWatcher == null)
            {
                _lastCpuTime = Process.GetCurrentProcess().TotalProcessorTime;
                _lastCheck = DateTime.UtcNow;
                _threadsWatcher = new Timer(CheckThreads, null, interval, interval);
            }
            else
            {
                _threadsWatcher.Change(interval, interval);
            }
        }

        /// <summary>
        /// Reports the process when its share of the machine's CPU since the last check reaches
        /// ReportableCpuRatio (as info) or MaxCpuRatio (as error), with the managed threads alive.
        /// </summary>
        private static void CheckThreads(object state)
        {
            try
            {
                var now = DateTime.UtcNow;
                var cpu = Process.GetCurrentProcess().TotalProcessorTime;
                double wall = (now - _lastCheck).TotalMilliseconds * Environment.ProcessorCount;
                double ratio = wall > 0 ? (cpu - _lastCpuTime).TotalMilliseconds / wall : 0;
                _lastCheck = now;
                _lastCpuTime = cpu;

                var watcherParams = _config.ThreadWatcher;
                if (ratio >= watcherParams.ReportableCpuRatio)
                {
                    var log = new AppLog("`ThreadsWatcher: ");
                    string threads = string.Join(", ", ManagedThread.GetThreadNames());
                    if (ratio >= watcherParams.MaxCpuRatio)
                    {
                        log.Error("CPU usage {0:P0} is above the maximum {1:P0}; threads: {2}", ratio, watcherParams.MaxCpuRatio, threads);
                    }
                    else
                    {
                        log.Info("CPU usage {0:P0}; threads: {1}", ratio, threads);
                    }
                }
            }
            catch (Exception)
            {
                // Process figures not available: nothing to report this time.
            }
        }

        #endregion

        #region Writing

        internal static bool IsEnabled(LogLevel level)
        {
            EnsureInitialized();
            return _config.LogLevel != LogLevel.OFF && level <= _config.LogLevel;
        }

        internal static string Format(string format, object[] args)
        {
            if (format == null)
            {
                return string.Empty;
            }
            if (args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                // A message that does not match its arguments is still written, arguments after.
                var sb = new StringBuilder(format);
                foreach (var arg in args)
                {
                    sb.Append(' ').Append(arg);
                }
                return sb.ToString();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string MethodName(int frame)
        {
            var method = new StackFrame(frame + 1, false).GetMethod();
            if (method == null)
            {
                return string.Empty;
            }
            return (method.DeclaringType != null ? method.DeclaringType.Name + "." : string.Empty) + method.Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string CallerTypeTag()
        {
            var method = new StackFrame(2, false).GetMethod();
            return method != null && method.DeclaringType != null ? method.DeclaringType.Name + ": " : string.Empty;
        }

        /// <param name="frame">The frame of the method to name, counted from the caller of this method.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Write(LogLevel level, string label, int frame, bool withMethod, string message)
        {
            if (!IsEnabled(level))
            {
                return;
            }
            var thread = Thread.CurrentThread;
            string method = withMethod ? MethodName(frame + 1) + ": " : string.Empty;
            string line = string.Format("{0} [{1}] {2}: {3}{4}{5}",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                thread.Name ?? thread.ManagedThreadId.ToString(),
                label, Tag, method, message);
            _writer.WriteLine(line);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Write(LogLevel level, string label, string message)
        {
            // Frames: Write(5 args) <- this <- the public method <- its caller.
            Write(level, label, 2 + _stackIx, _logWithCallerInfo, message);
        }

        #endregion

        #region Public methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Info(string message)
        {
            Write(LogLevel.INFO, "INFO", message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Info(string format, params object[] args)
        {
            Write(LogLevel.INFO, "INFO", Format(format, args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Info(Exception ex)
        {
            Write(LogLevel.INFO, "INFO", Convert.ToString(ex));
        }

        /// <summary>
        /// Info naming the method stackIx frames above the caller (0 names the caller).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InfoStackIx(int stackIx, string format, params object[] args)
        {
            Write(LogLevel.INFO, "INFO", 1 + stackIx, true, Format(format, args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Error(string message)
        {
            Write(LogLevel.INFO, "**ERROR**", message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Error(string format, params object[] args)
        {
            Write(LogLevel.INFO, "**ERROR**", Format(format, args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Error(Exception ex)
        {
            Write(LogLevel.INFO, "**ERROR**", Convert.ToString(ex));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Error(Exception ex, string format, params object[] args)
        {
            Write(LogLevel.INFO, "**ERROR**", Format(format, args) + ": " + ex);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Warning(string format, params object[] args)
        {
            Write(LogLevel.INFO, "WARNING", Format(format, args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Debug(string format, params object[] args)
        {
            Write(LogLevel.DEBUG, "DEBUG", Format(format, args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Verbose(string message)
        {
            Write(LogLevel.VERBOSE, "VERBOSE", message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Verbose(string format, params object[] args)
        {
            Write(LogLevel.VERBOSE, "VERBOSE", Format(format, args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void VerboseStackIx(int stackIx, string format, params object[] args)
        {
            Write(LogLevel.VERBOSE, "VERBOSE", 1 + stackIx, true, Format(format, args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TraceEnter()
        {
            Write(LogLevel.VERBOSE, "VERBOSE", 1, true, "Enter");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TraceEnter(string format, params object[] args)
        {
            Write(LogLevel.VERBOSE, "VERBOSE", 1, true, "Enter: " + Format(format, args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TraceExit()
        {
            Write(LogLevel.VERBOSE, "VERBOSE", 1, true, "Exit");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TraceExit(string format, params object[] args)
        {
            Write(LogLevel.VERBOSE, "VERBOSE", 1, true, "Exit: " + Format(format, args));
        }

        /// <summary>
        /// Puts every line written so far on disk.
        /// </summary>
        public void Flush()
        {
            LogFileWriter.FlushAll();
        }

        /// <summary>
        /// Called as the process ends: writes the closing line and closes the log files (a later
        /// line opens them again).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Finish()
        {
            Write(LogLevel.INFO, "INFO", "Log finished");
            LogFileWriter.CloseAll();
        }

        #endregion
    }
}
