/*
 * Keeps the latest conflict-detection state, read as XML from the ConflictState bus variable, and
 * lets the UI toggle single items by sending resolve or restore commands. Creating the single
 * instance starts a timer on the EP dispatcher. Its tick stops the timer, parses the bus XML into
 * the static state, and posts FinishInit to the view-model dispatcher, which raises Updated.
 * InvalidateCache restarts the timer to read again. UserItems returns the items of whatever state
 * the last tick stored.
 */
namespace iMobility.Util {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using System.Windows.Threading;
    using ConflictDetection;
    using iMobility.ViewModel;
    using sydeTix.Logger;
    
    /// <summary>Provides central access to the conflict detection events</summary>
    public class ConflictMonitoring : BaseViewModel {
        private static readonly IAppLog _log = new AppLog("`Confl: ", true);

        // initialize behind the scenes once
        private static readonly DispatcherTimer _initTimer = new DispatcherTimer(
            TimeSpan.FromSeconds(0.1),
            DispatcherPriority.Background,
            OnInitTimer_Tick,
            App.EpDispatcher);

        /// <summary>
        /// Must stay after _initTimer, because static initializers run in text order and the
        /// constructor calls _initTimer.Start(); declared first, it would find the timer still
        /// null.
        /// </summary>
        private static readonly ConflictMonitoring _instance = new ConflictMonitoring();

        /// <summary>
        /// Last XML text that parsed successfully. It is null when the variable was empty or the
        /// last parse failed, so the next read parses again.
        /// </summary>
        private static string _conflictStateXml;

        private static ConflictState _conflictState;

        /// <summary>Private Constructor</summary>
        private ConflictMonitoring() {
            _initTimer.Start();
        }

        public event EventHandler Updated;

        public static ConflictMonitoring Instance {
            get { return _instance; }
        }

        /// <summary>Get the current list of items that the user can control</summary>
        public IList<ConflictItem> UserItems {
            get {
                if(_conflictState != null) {
                    return _conflictState.Items;
                }
                return null;
            }
        }

        /// <summary>Toggles the items state</summary>
        public static void ToggleConflictItem(string id) {
            _log.Info("Toggling ConflictItem '{0}'", id);
            if(!string.IsNullOrEmpty(id)) {
                // ConflictItem is used as a nullable value, so null here only means there are no
                // items; with no match FirstOrDefault returns a default item, which the Id
                // comparison below rejects.
                var conflictItem = _instance.UserItems?.FirstOrDefault(o => o.Id == id);
                if(conflictItem != null && conflictItem.Value.Id == id) {
                    string cmd;
                    // An item with a conflict present gets a resolve request and one without gets
                    // a restore request, with the id appended after a space.
                    if(conflictItem.Value.IsConflictPresent) {
                        cmd = "sydeTix.ConflictDetector.TriggerUIResolveRequest " + id;
                    } else {
                        cmd = "sydeTix.ConflictDetector.TriggerUIRestoreRequest " + id;
                    }
                    _log.Info("Executing '{0}'", cmd);
                    Utils.ExecuteEPCmd(cmd);
                } else {
                    _log.Info("ConflictItem with id '{0}' not found", id);
                }
            }
        }

        /// <summary>Trigger the one-time initialization</summary>
        public static void InvalidateCache() {
            _initTimer.Start();
        }

        /// <summary>Obtains the <see cref="ConflictState"/> from the bus</summary>
        private static ConflictState GetConflictState() {
            ConflictState conflictState = null;

            var xml = Utils.GetBusVariableValue("ConflictState", ignoreNotFound: true);

            if (!string.IsNullOrEmpty(xml)) {
                // Unchanged XML keeps the state already parsed from it.
                if (!string.Equals(xml, _conflictStateXml, StringComparison.Ordinal)) {
                    _log.Info("ConflictState: {0}", xml);

                    try {
                        var serializer = new XmlSerializer(typeof(ConflictState));
                        using (var reader = new StringReader(xml)) {
                            conflictState = (ConflictState)serializer.Deserialize(reader);
                        }
                        _conflictStateXml = xml;
                    } catch (Exception ex) {
                        _log.Error(ex);
                        Logic.Fail(ex.Message);
                        _conflictStateXml = null;
                    }
                } else {
                    conflictState = _conflictState;
                }
            } else {
                // An empty or missing variable also yields null state after the tick.
                _conflictStateXml = null;
            }

            return conflictState;
        }

        /// <summary>One-time initialization of static properties</summary>
        private static void OnInitTimer_Tick(object sender, EventArgs e) {
            _initTimer.Stop();

            _conflictState = GetConflictState();

            // sync latest VM properties back to the UI
            BaseViewModel.Dispatcher.BeginInvoke(new Action(_instance.FinishInit));
        }

        protected override void FinishInit() {
            base.FinishInit();

            // Updated is raised only after base.FinishInit has run, on the dispatcher that
            // FinishInit was posted to.
            if (Updated != null) {
                Updated(this, EventArgs.Empty);
            }
        }
    }
}
