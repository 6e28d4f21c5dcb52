/*
 * Reads from a bus variable whether the CBL plugin reports itself initialized and, in prelogon
 * mode, asks it to run its pre-connect action. The shared instance is read through Instance. The
 * read happens on a background-priority timer tick on the app's EP dispatcher, once
 * InvalidateCache has started that timer. The tick stops the timer, stores the flag in static
 * state, posts FinishInit to the view-model dispatcher so bound properties refresh, and then sends
 * the command.
 */
namespace iMobility.Util {
    using System;
    using System.IO.Pipes;
    using System.Security.Principal;
    using System.Windows;
    using System.Xml.Serialization;
    using System.Windows.Threading;
    using iMobility.Model;
    using iMobility.Resources;
    using iMobility.ViewModel;
    using sydeTix.ClientDefinitions;
    using sydeTix.ConnectivitySDK;
    using sydeTix.Logger;
    using sydeTix.Presentation.Threading;
    
    /// <summary>Provides central access to the CBL status and actions</summary>
    internal class CBLHelper : BaseViewModel
    {
        private const string PIPE_NAME = "CBL_COMMUNICATION_CHANNEL";

        private const string PreconnectCommand = "sydeTix.CBLManager.PreConnectAction";

        private static readonly IAppLog _log = new AppLog("`CBL:", true);

        private static readonly CBLHelper _instance = new CBLHelper();

        // initialize behind the scenes once
        private static readonly DispatcherTimer _initTimer = new DispatcherTimer(
            TimeSpan.FromSeconds(0.1),
            DispatcherPriority.Background,
            OnInitTimer_Tick,
            App.EpDispatcher);

       
        /// <summary>Private Constructor</summary>
        private CBLHelper() {
        }

        public static CBLHelper Instance {
            get { return _instance; }
        }

        /// <summary>
        /// Stays false until a timer tick has read the bus; IsPluginInitialized only exposes it.
        /// </summary>
        private static bool _isPluginInitialized;

        public bool IsPluginInitialized {
            get { return _isPluginInitialized; }
        }

        /// <summary>Trigger the one-time initialization</summary>
        public static void InvalidateCache() {
            // The tick stops the timer, so calling this several times before it fires still
            // produces a single read about 0.1 s later.
            _initTimer.Start();
        }

        public static bool GetBusBool(string varName, bool ignoreNotFound = false) {
            // Only a value equal to "True" ignoring case counts as true: "true" or "TRUE" give
            // true, while "1" or "yes" give false.
            return Utils.GetBusVariableValue(varName, ignoreNotFound).Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>One-time initialization of static properties</summary>
        private static void OnInitTimer_Tick(object sender, EventArgs e) {
            // Stopping first makes each Start lead to exactly one read of the bus.
            _initTimer.Stop();

            _isPluginInitialized = GetBusBool("CBLPluginInitialized", true);

            _log.Info("Status: IsPluginInitialized={0}", _isPluginInitialized);

            // sync latest VM properties back to the UI
            BaseViewModel.Dispatcher.BeginInvoke(new Action(_instance.FinishInit));

            // The command is sent only when prelogon mode is on and the plugin also reported
            // itself initialized.
            if (App.PrelogonMode && _isPluginInitialized) {
                ExecuteCBLConnection();
            }
        }
      
        private static void ExecuteCBLConnection() {
            _log.Info("ExecuteCBLConnection ***** start *****");

            _log.Info("Sending PreConnectAction command to CBLPlugin");
            Utils.ExecuteEPCmd(PreconnectCommand);

            _log.Info("ExecuteCBLConnection ***** end *****");
        }
    }
}
