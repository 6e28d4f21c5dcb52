/*
 * Hosts the conflict detector as a bus plugin. If the config file exists in the active profile,
 * the constructor builds the detector with two reporters, engine access and a user context, starts
 * the test receiver and the UI and resume watchers, signals service start and registers the bus
 * handlers. Those static handlers reach the detector through static fields set by the constructor
 * and forward connect, disconnect, reload and UI requests to it. Dispose signals service stop and
 * exits the detector. StartUserProcess splits a command line into an executable and rebuilt
 * arguments and launches it through OsSupport.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ConflictDetection;
using static ConflictDetection.Harness.ConflictTableTriggers;
using ConflictDetectionOsSupport;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.ConflictDetection
{
    /// <summary>
    /// Result codes the bus handlers return; a failed configuration reload returns 1 instead.
    /// </summary>
    public enum MsgReturnConflictDetection
    {
        OK = 0,
        Cancel = 2
    }

    public class ConflictDetectorPlugin : IDisposable
    {
        const string ConfigFilename = "ConflictDetectionConfig.xml";
        /// <summary>
        /// Static so the static bus handlers can reach the config path and detector that the
        /// constructor sets.
        /// </summary>
        private static string _configFileName;

        private static ConflictDetector _conflictDetector;
        private static IConflictTriggers _conflictTriggers;
        private static IAppLog _log;
        private bool _disposed;

        /// <summary>
        /// Initializes the shared log file before any instance is built.
        /// </summary>
        static ConflictDetectorPlugin()
        {
            AppLog.Initialize("BusPlugins.log");
            _log = new AppLog("`Confl: ");
        }

        public ConflictDetectorPlugin()
        {
            var activeProfilePath = ActivePath.GetActiveProfilePath();
            _log.Info("*** ActiveProfilePath={0}", activeProfilePath);
            _configFileName = Path.Combine(activeProfilePath, ConfigFilename);
            // Without the config file, the detector and triggers stay null, no watcher starts and
            // no handler is registered.
            if (!File.Exists(_configFileName))
            {
                _log.Info("Config file is unavailable - ConflictDector is not launched");
                return;
            }
            // Both reporters are handed to the detector, the bus variable reporter first.
            var reporters = new List<IConflictStateReporting>();
            var reporter = new BusConflictStateReporting(_log);
            reporters.Add(reporter);
            reporters.Add(new ConflictStateReporting(_log));
            // EngineAccess starts the network polling thread, and its change callback comes back
            // through OnNetworksUpdate.
            var engine = new EngineAccess(_log, new OnNetworksUpdateDelegate(OnNetworksUpdate));
            var userContext = new UserContext(_log);
            _conflictDetector = new ConflictDetector(_log, _configFileName, reporters, engine, userContext);

            // The detector also serves as the trigger interface that every watcher and handler
            // calls.
            _conflictTriggers = _conflictDetector;

            // The watchers start their own background threads in their constructors, so their
            // references need not be kept.
            var testHarness = new Receiver(_log, _conflictDetector);
            var uiWatcher = new UIWatcher(_log, _conflictTriggers);

            new BusResumeWatcher(_log, _conflictTriggers);

            // OnServiceStart runs before the bus handlers are registered below.
            _conflictTriggers.OnServiceStart();

            RegisterEPCmds();
        }

        /// <summary>
        /// Registers the static handlers by their bus names. Both updater messages go to
        /// OnUpdateReload, which tells them apart by the parameter. Registration results are
        /// ignored.
        /// </summary>
        private static void RegisterEPCmds()
        {
            ConflictDetectorEPCmdProxy.Instance.ExecuteEPCmd("message /register ConnManager.MsgPreConnect sydeTix.ConflictDetector.OnMsgInetPreConnect");
            ConflictDetectorEPCmdProxy.Instance.ExecuteEPCmd("message /register ConnManager.MsgDisconnected sydeTix.ConflictDetector.OnMsgInetDisconnected");
            ConflictDetectorEPCmdProxy.Instance.ExecuteEPCmd("message /register /m Updater.CompleteReload.Profile sydeTix.ConflictDetector.OnUpdateReload");
            ConflictDetectorEPCmdProxy.Instance.ExecuteEPCmd("message /register /m Updater.SpecificReload.Directory sydeTix.ConflictDetector.OnUpdateReload");
        }

        public static int OnMsgInetPreConnect(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("Received Bus Message: InetPreconnect");
            _conflictTriggers.OnPreconnect();
            return (int)MsgReturnConflictDetection.OK;
        }

        public static int OnMsgInetDisconnected(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("Received Bus Message: InetDisconnected");
            _conflictTriggers.OnDisconnect();
            return (int)MsgReturnConflictDetection.OK;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ConflictDetectorPlugin()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only an explicit Dispose stops the detector; the finalizer path just marks the object
        /// disposed. A repeated call logs an error and does nothing else.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _log.Info("Dispose({0})", disposing);

            if (!_disposed)
            {
                if (disposing && _conflictDetector != null)
                {
                    _conflictTriggers.OnServiceStop();
                    _conflictDetector.Exit();
                    // Cleared so that OnUpdateReload afterward reports the detector as not
                    // launched.
                    _conflictDetector = null;
                }

                _disposed = true;
                _log.Info("ConflictDetectorPlugin is disposed.");
            }
            else
            {
                _log.Error("Trying to Dispose ConflictDetectorPlugin after being disposed.");
            }
        }

        /// <summary>
        /// Returns 1 only when applying the configuration fails. Any other path returns OK,
        /// including when no reload is needed or the detector is not running.
        /// </summary>
        public static int OnUpdateReload(string parameter, ref StringBuilder outputstr)
        {
            if (IsReloadRequired(parameter))
            {
                // Copied to a local so the null check and the call use the same reference even if
                // Dispose clears the field meanwhile.
                var detector = _conflictDetector;
                if (detector == null)
                {
                    _log.Info("ConflictDetector is not launched - configuration is not applied");
                    return (int)MsgReturnConflictDetection.OK;
                }
                _log.Info("Applying the updated configuration");
                return detector.SetConfiguration(_configFileName) ? (int)MsgReturnConflictDetection.OK : 1;
            }
            return (int)MsgReturnConflictDetection.OK;
        }

        /// <summary>
        /// The first space-separated token is the updater message. A complete profile reload always
        /// needs a reload; a directory reload needs one only when its comma-separated second token
        /// names the config file, ignoring case. For example, "Updater.SpecificReload.Directory
        /// a.xml,ConflictDetectionConfig.xml" gives true.
        /// </summary>
        private static bool IsReloadRequired(string parameter)
        {
            bool reload = false;

            string[] messageParts = parameter.Split(' ');
            string updaterMsg = messageParts[0];

            if (string.Compare(updaterMsg, "Updater.CompleteReload.Profile", true) == 0)
            {
                reload = true;
            }
            else if (string.Compare(updaterMsg, "Updater.SpecificReload.Directory", true) == 0 && messageParts.Length > 1)
            {
                string parentDirs = messageParts[1];

                string[] dirs = parentDirs.Split(',');
                if (dirs != null)
                {
                    foreach (string dir in dirs)
                    {
                        if (string.Compare(dir, ConfigFilename, true) == 0)
                        {
                            reload = true;
                        }
                    }
                }
            }
            return reload;
        }

        /// <summary>
        /// The whole parameter is passed to the detector as the file path.
        /// </summary>
        public static int TriggerUIResolveRequest(string parameter, ref StringBuilder outputstr)
        {
            var filePath = parameter;
            _log.Info("TriggerUIResolveRequest({0})", filePath);
            _conflictTriggers.OnUIResolveRequest(filePath);
            return (int)MsgReturnConflictDetection.OK;
        }
        
        public static int TriggerUIRestoreRequest(string parameter, ref StringBuilder outputstr)
        {
            var filePath = parameter;
            _log.Info("TriggerUIRestoreRequest({0})", filePath);
            _conflictTriggers.OnUIRestoreRequest(filePath);
            return (int)MsgReturnConflictDetection.OK;
        }

        /// <summary>
        /// Empty input returns 1. Otherwise the first parsed token is the executable and the
        /// remaining tokens become its arguments, and the method returns OK once OsSupport has been
        /// called.
        /// </summary>
        public static int StartUserProcess(string parameter, ref StringBuilder outputstr)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                return 1;   // failure
            }
            // parameter is expected in the form of: quoted path to execute followed by args
            var opts = CommandLineParser.ParseToArray(parameter, false);
            var processPath = opts[0];
            // For example, tokens [app, -x, my file] give the arguments -x "my file".
            var  args = BuildProcessArgs(opts, 1);
            // Using the ConflictDetector OS Support method ensures the output is contextual
            // to its use for conflict detection.  Incase we ever decide to direct stdout, stderr
            // this one location should remain all that's needed to affect both normal profile
            // update as well as conflict detector launched process output.
            var os = new OsSupport(_log);
            os.StartProcess("  + Action: ", processPath, args);

            return (int)MsgReturnConflictDetection.OK;  // success
        }

        /// <summary>
        /// Instance method passed to EngineAccess as the network-change callback; it forwards to
        /// the static triggers.
        /// </summary>
        void OnNetworksUpdate()
        {
            _conflictTriggers.OnNetworksUpdate();
        }

        /// <summary>
        /// Joins tokens from startIndex onward with single spaces and wraps any token that contains
        /// whitespace in quotes; it returns an empty string when startIndex is at or past the end.
        /// </summary>
        static string BuildProcessArgs(string[] args, int startIndex)
        {
            var sb = new StringBuilder();
            for (int i = startIndex; i < args.Length; i++)
            {
                if (sb.Length > 0)
                {
                    sb.Append(' ');
                }
                if (HasWhitespace(args[i]))
                { 
                    sb.Append('"');
                    sb.Append(args[i]);
                    sb.Append('"');
                }
                else
                {
                    sb.Append(args[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Stops at the first char.IsWhiteSpace character; an empty string gives false.
        /// </summary>
        static bool HasWhitespace(string arg)
        {
            bool result = false;
            for (int i = 0; i < arg.Length; i++)
            {
                if (char.IsWhiteSpace(arg[i]))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }
}
