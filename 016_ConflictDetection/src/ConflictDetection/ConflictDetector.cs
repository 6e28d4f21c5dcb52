/*
 * Detects and resolves configured conflicts on one background thread, driven by a queue of events
 * and by a poll timeout. Callers on any thread post triggers or notifications through the
 * IConflictTriggers methods. The watcher thread takes them one at a time. On each pass it checks
 * whether the config file changed, evaluates the resolve and restore triggers of every applicable
 * conflict, and reports the resulting conflict list to the registered reporters. A resolved
 * conflict moves into an enforced set that survives configuration reloads until its restore
 * actions run or it no longer applies. Conflict processing runs under one config lock, and
 * preconnect and disconnect callers block until their event has been handled.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using sydeTix.Logger;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.NetworkSupport;
using sydeTix.EPcmdHelper;

#pragma warning disable 659

namespace ConflictDetection
{
    public class ConflictDetector : IConflictTriggers, IUserInteraction
    {
        readonly IAppLog _log;
        readonly string _configFilename;
        /// <summary>
        /// Receivers of every conflict list the watcher decides to report.
        /// </summary>
        readonly IList<IConflictStateReporting> _stateReporting;
        readonly IEngineAccess _engineAccess;
        readonly IUserContext _userContext;
        readonly Configurator _configurator;
        readonly NetworkSupport _networkSupport;

        /// <summary>
        /// Guards the configuration fields and both record dictionaries; the watcher holds it for a
        /// whole pass and ProcessConfiguration takes it for reloads.
        /// </summary>
        private object _syncConfig = new object();
        /// <summary>
        /// Pending events shared with caller threads; the queue object is also the monitor the
        /// watcher waits on.
        /// </summary>
        private Queue<QueueElem> _q = new Queue<QueueElem>();

        /// <summary>
        /// Conflicts of the current configuration keyed by id, cleared and rebuilt on each reload.
        /// </summary>
        readonly Dictionary<string, ConflictRecord> _conflictRecords = new Dictionary<string, ConflictRecord>();
        /// <summary>
        /// Conflicts whose resolve actions succeeded, keyed by id; this set is not cleared on
        /// reload, so an entry can outlive its conflict in the configuration and is then reported
        /// as a zombie.
        /// </summary>
        readonly Dictionary<string, ConflictRecord> _enforcedRecords = new Dictionary<string, ConflictRecord>();
        /// <summary>
        /// Last list sent to the reporters, kept so an unchanged list is not reported again.
        /// </summary>
        List<ConflictItem> _conflictState = new List<ConflictItem>();
        public readonly Thread _conflictWatcherThread;

        /// <summary>
        /// Set from the configuration's debug section; together with AllowMonitorConfigFile it
        /// enables write-time checks of the config file on every pass.
        /// </summary>
        bool _watchConfigFile;
        /// <summary>
        /// Last seen write time of the config file; it starts at its default value, so the first
        /// check of an existing watched file reloads it once.
        /// </summary>
        DateTime _configTimeStamp;
        /// <summary>
        /// Longest wait in milliseconds for a queued event before a periodic pass runs.
        /// </summary>
        int _pollInterval;
        /// <summary>
        /// Set only on the watcher thread by the Exit notification; the loop ends after the pass
        /// that set it.
        /// </summary>
        bool _exit;


        public bool AllowMonitorConfigFile { get; set; }

        #region Watcher

        /// <summary>
        /// Internal events the watcher handles itself; None only wakes the loop and PingState
        /// forces a report.
        /// </summary>
        enum WatcherNotification
        {
            None, 
            PingState,
            NetworksUpdate, 
            Exit 
        }

        /// <summary>
        /// Runtime state of one conflict; Ix is the conflict's position in the configuration's
        /// conflict array and orders the reported list.
        /// </summary>
        class ConflictRecord
        {
            public readonly int Ix;
            public readonly ModuleConfig.Conflict Conflict;
            public readonly ConfigurationRecord Cfg;

            /// <summary>
            /// IsInitialized makes the initialize actions run once per record; IsFailed marks
            /// resolve actions that ran while the conflict stayed present.
            /// </summary>
            public bool IsInitialized;
            public bool IsConflictPresent;
            public bool IsFailed;

            public ConflictRecord(int ix, ModuleConfig.Conflict conflict, ConfigurationRecord cfg)
            {
                // A missing restore section is replaced on the shared configuration object with
                // empty triggers and actions, so later code can read RestoreState.Triggers without
                // null checks; with no triggers such a conflict is never restored by a trigger and
                // leaves the enforced set only when it stops applying or reappears.
                if (conflict.RestoreState == null)
                {
                    conflict.RestoreState = new ModuleConfig.ConflictRestoreState();
                    conflict.RestoreState.Triggers = new object[] {};
                    conflict.RestoreState.Actions = new ModuleConfig.Action[] { };
                }

                Ix = ix;
                Conflict = conflict;
                Cfg = cfg;
                IsInitialized = false;
                IsConflictPresent = false;
                IsFailed = false;
            }
        }

        /// <summary>
        /// Bundles one parsed configuration with the evaluator, dump helper and action runner built
        /// for it; each ConflictRecord keeps its own bundle, so enforced records from an earlier
        /// load keep evaluating with that load's objects.
        /// </summary>
        class ConfigurationRecord
        {
            public readonly ModuleConfig.ConflictDetectionConfig XmlCfg;
            public readonly XmlExpressions.XmlVocabulary XmlVocabulary;
            public readonly XmlExpressions.XmlExpression XmlExpr;
            public readonly XmlExpressions.DumpXmlExpression DumpXmlExpr;
            public readonly XmlActions XmlActions;

            public ConfigurationRecord(ModuleConfig.ConflictDetectionConfig cfg, XmlExpressions.XmlExpression xmlExpr, XmlExpressions.DumpXmlExpression dumpXmlExpr, XmlExpressions.XmlVocabulary xmlVocabulary, XmlActions xmlActions)
            {
                XmlCfg = cfg;
                XmlExpr = xmlExpr;
                DumpXmlExpr = dumpXmlExpr;
                XmlVocabulary = xmlVocabulary;
                XmlActions = xmlActions;
            }
        }

        class QueueElem
        {
            /// <summary>
            /// Counter shared by all elements, used only to tag log output as object#number.
            /// </summary>
            static uint _ix;

            public readonly object Object;
            public readonly uint Ix;

            public QueueElem(object obj)
            {
                Object = obj;
                Ix = _ix++;
            }

            public override string ToString()
            {
                return string.Format("{0}#{1}", Object, Ix);
            }
        }
        #endregion


        #region Constructor & Destructor

        /// <summary>
        /// Loads the configuration before starting the watcher, so the poll interval and the
        /// records are set when the thread first reads them.
        /// </summary>
        public ConflictDetector(IAppLog log, string configFilename, IList<IConflictStateReporting> reportState, IEngineAccess engineAccess, IUserContext userContext)
        {
            _log = log;
            _configFilename = configFilename;
            _stateReporting = reportState;
            _engineAccess = engineAccess;
            _userContext = userContext;
            AllowMonitorConfigFile = true;

            _networkSupport = new NetworkSupport(log);
            _configurator = new Configurator(log);
            SetConfiguration(configFilename);

            _conflictWatcherThread = ManagedThread.CreateThread("ConflictWatcher", ConflictWatcher);
            // A background thread does not keep the process alive.
            _conflictWatcherThread.IsBackground = true;
            _conflictWatcherThread.Start();

            // Queues a no-op so the watcher's first pass, after its start-up delay, finds an
            // element and runs at once instead of waiting a poll interval.
            Enqueue(WatcherNotification.None);
        }

        /// <summary>
        /// Returns as soon as the event is queued; the watcher stops after handling it and
        /// refreshing state once more.
        /// </summary>
        public void Exit()
        {
            Enqueue(WatcherNotification.Exit);
        }
        #endregion

        #region IUserInteraction

        void IUserInteraction.Inform(string msg)
        {
            UpdateConflictMessage(msg);
        }
        #endregion

        #region IConflictTriggers

        /// <summary>
        /// Forces a report on the next pass even if the list is unchanged.
        /// </summary>
        void IConflictTriggers.PingState()
        {
            Enqueue(WatcherNotification.PingState);
        }

        void IConflictTriggers.OnServiceStart()
        {
            Enqueue(new ServiceStartTrigger());
        }

        void IConflictTriggers.OnServiceStop()
        {
            Enqueue(new ServiceStopTrigger());
        }

        void IConflictTriggers.OnWakeup()
        {
            Enqueue(new WakeupTrigger());
        }

        void IConflictTriggers.OnUILaunch()
        {
            Enqueue(new UILunchTrigger());
        }

        void IConflictTriggers.OnUIExit()
        {
            Enqueue(new UIExitTrigger());
        }

        /// <summary>
        /// The id limits the request to one conflict; only OnUserRequest trigger points among its
        /// resolve triggers react to it.
        /// </summary>
        void IConflictTriggers.OnUIResolveRequest(string id)
        {
            Enqueue(new UIResolveTrigger(id));
        }

        void IConflictTriggers.OnUIRestoreRequest(string id)
        {
            Enqueue(new UIRestoreTrigger(id));
        }

        /// <summary>
        /// Blocks the caller for up to 30 seconds until the watcher has processed the trigger, so
        /// actions tied to the preconnect event have run before the caller continues.
        /// </summary>
        void IConflictTriggers.OnPreconnect()
        {
            _log.Info("OnPreconnect");
            var block = true;
            Enqueue(new PreconnectTrigger(), block);
        }

        void IConflictTriggers.OnDisconnect()
        {
            _log.Info("OnDisconnect");
            var block = true;
            Enqueue(new DisconnectTrigger(), block);
        }

        /// <summary>
        /// Runs an untriggered check of all conflicts, the same as a poll timeout.
        /// </summary>
        void IConflictTriggers.OnNetworksUpdate()
        {
            Enqueue(WatcherNotification.NetworksUpdate);
        }
        #endregion

        #region Enqueue and Watcher

        /// <summary>
        /// The element is locked before it is queued and stays locked until Monitor.Wait releases
        /// it, so the watcher's Pulse in ProcessQueueElem cannot come before a blocking caller is
        /// waiting; for a non-blocking caller the pulse finds no waiter and has no effect.
        /// </summary>
        void Enqueue(object obj, bool block = false)
        {
            var elem = new QueueElem(obj);
            lock (elem)
            {
                lock (_q)
                {
                    _q.Enqueue(elem);
                    var postfix = block ? " blocked..." : "";
                    _log.Info("Enqueue({0}){1} QueueLength={2}", elem, postfix, _q.Count);
                    // Wakes the watcher if it is waiting on an empty queue.
                    Monitor.Pulse(_q);
                }

                if (block)
                {
                    // After 30 seconds the caller gives up and only logs; the event stays queued
                    // and is still processed later.
                    var success = Monitor.Wait(elem, 30 * 1000);
                    if (success)
                        _log.Info("{0} unblocked. QueueLength={1}", obj, _q.Count);
                    else
                        _log.Error("{0} was not unblocked on time. QueueLength={1}", obj, _q.Count);
                }
            }
        }

        void ConflictWatcher()
        {
            _log.Info("Starting ConflictWatcher Thread");

            _log.Info("Allow UserContext to Iniitalize ...");
            // Fixed start-up delay of eight seconds before any event is handled; queued events,
            // including blocking ones, wait through it.
            Thread.Sleep(8000);
            _log.Info(" ... Done");

            while (!_exit)
            {
                QueueElem elem = null;
                int queueLength = 0;

                lock (_q)
                {
                    // Wait returns on a pulse from Enqueue or after the poll interval; a timeout
                    // leaves elem null and makes this a periodic pass.
                    if (_q.Count == 0)
                        Monitor.Wait(_q, _pollInterval); // wait for event or timeout

                    if (_q.Count > 0)
                        elem = _q.Dequeue();

                    queueLength = _q.Count; // this count excludes the currently processing element
                }

                // Runs outside the config lock; a reload takes that lock itself in
                // ProcessConfiguration.
                CheckConfigFile();

                lock (_syncConfig)
                {
                    bool forceState = false;

                    if (elem == null)
                        ProcessPeriodicEvents();
                    else
                    {
                        ProcessQueueElem(elem, queueLength);
                        // UI resolve and restore requests always produce a report, so the UI gets
                        // an answer even when nothing changed.
                        if (elem.Object is UITriger)
                            forceState = true;
                    }
                    // refresh conflict state
                    RefreshConflictState(forceState);
                }
            }

            _log.Info("Exiting ConflictWatcher Thread");
        }

        /// <summary>
        /// Dispatches the element, then pulses it under its lock to release a caller blocked in
        /// Enqueue; the pulse also happens for an unhandled type.
        /// </summary>
        void ProcessQueueElem(QueueElem elem, int queueLength)
        {
            var obj = elem.Object;
            _log.Info("Processing : {0}. QueueLength={1}", elem, queueLength);
            if (obj is WatcherNotification)
                ProcessWatcherNotification((WatcherNotification) obj);
            else if (obj is AbstractTrigger)
                ProcessTrigger((AbstractTrigger) obj);
            else
                Logic.Assert(false, "Unhandled Watcher event {0}", obj.GetType());
            lock (elem)
            {
                _log.Info("{0} Pulse...", obj);
                Monitor.Pulse(elem);
            }
        }

        void ProcessWatcherNotification(WatcherNotification notification)
        {
            switch (notification)
            {

                case WatcherNotification.PingState:
                    // Reports unconditionally; the loop's own refresh after this finds no change
                    // and stays silent.
                    RefreshConflictState(true);
                    break;

                case WatcherNotification.NetworksUpdate:
                    ProcessPeriodicEvents();
                    break;

                case WatcherNotification.Exit:
                    _exit = true;
                    break;


                case WatcherNotification.None:
                    break;

                default:
                    Logic.Assert(false, "Unhandled WatcherNotification {0}", notification);
                    break;

            }
        }

        /// <summary>
        /// Evaluates every applicable conflict from both dictionaries; trigger is null on periodic
        /// passes, so only condition and poll-interval trigger points can fire then.
        /// </summary>
        void CheckConflicts(AbstractTrigger trigger)
        {
            if (trigger != null)
                _log.Info("CheckConflicts({0})", trigger);

            // A copy is iterated because TryResolveConflict and TryRestoreState add entries to
            // _enforcedRecords and remove them.
            var records = CombineRecords();
            foreach (var kvp in records)
            {
                var id = kvp.Key;
                var rec = kvp.Value;
                var conflict = rec.Conflict;
                var cond = conflict.IsApplicable.Item;
                var isApplicable = rec.Cfg.XmlExpr.Process(cond);
                if (!isApplicable)
                    continue;

                // Resolve runs before restore for each id, so a conflict enforced here is checked
                // against its restore triggers in the same pass; an id found only in
                // _enforcedRecords skips initialize and resolve, since both return early for
                // enforced ids.
                TryInitializeConflict(id);
                TryResolveConflict(id, trigger);
                TryRestoreState(id, trigger);
            }
        }

        /// <summary>
        /// Starts from the current configuration's records and then overwrites them with enforced
        /// ones, so for a shared id the enforced record wins with its own configuration, and
        /// enforced ids missing from the configuration are included.
        /// </summary>
        Dictionary<string, ConflictRecord> CombineRecords()
        {
            var records = new Dictionary<string, ConflictRecord>(_conflictRecords);
            foreach (var kvp in _enforcedRecords)
                records[kvp.Key] = kvp.Value;
            return records;
        }

        void ProcessTrigger(AbstractTrigger trigger)
        {
            CheckConflicts(trigger);
        }

        void ProcessPeriodicEvents()
        {
            CheckConflicts(null);
        }

        void RefreshConflictState(bool force)
        {
            UpdateState(force);
        }

        void UpdateState(bool force)
        {
            var conflictState = GetConflictState();
            // The lists are compared element by element with ConflictItem's equality; a changed or
            // forced list goes to every reporter and becomes the new baseline.
            if (force || !conflictState.SequenceEqual(_conflictState))
            {
                var state = new ConflictState();
                state.Items = conflictState.ToArray();
                LogConflictState(state);

                foreach (var reporting in _stateReporting)
                    reporting.UpdateState(state);

                _conflictState = conflictState;
            }
        }

        void UpdateConflictMessage(string message)
        {
            LogConflictMessage(message);

            // Show a toast message from the UI
            const EPCmdProxy.ToastUIIcon Informational = EPCmdProxy.ToastUIIcon.Information;
            if (!string.IsNullOrEmpty(message)) {
                string output;
                // Double quotes in the message become single quotes so the text stays inside its
                // quoted argument; the lifetime is written in TimeSpan's default format for 30
                // seconds.
                string cmd = string.Format(@"sydeTix.UI.MessageToastEx ""{0}"" /icon ""{1}"" /lifetime ""{2}""",
                    message.Replace("\"", "'"), Informational, TimeSpan.FromSeconds(30));
                EPCmdProxy.Instance.ExecuteEPCmd(cmd, out output);
            }

            // Pauses the calling thread for one second even when the message is empty and no toast
            // is shown.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// With no condition the caller's default decides: resolve paths pass true, so a conflict
        /// without a condition counts as present, and enforced-record paths pass false, so it stays
        /// enforced.
        /// </summary>
        bool IsConflictPresent(ConfigurationRecord cfg, ModuleConfig.ConflictResolveConflictCondition condition, bool defaultValue)
        {
            if (condition == null)
                return defaultValue;

            return cfg.XmlExpr.Process(condition.Item);
        }

        /// <summary>
        /// Builds the reported list and also prunes _enforcedRecords: an enforced conflict that no
        /// longer applies, or whose condition holds again, is dropped and can then be resolved anew
        /// from the configuration.
        /// </summary>
        List<ConflictItem> GetConflictState()
        {
            var items = new List<ConflictItem>();

            // Enforced items whose conflict is no longer applicable or is present again.
            var itemsToRemove = new List<string>();

            // Enforced items that are still in effect (Zombie items when their conflict is gone).
            var zombieItems = new List<ConflictRecord>(); 

            foreach (var kvp in _enforcedRecords)
            {
                var id = kvp.Key;
                var rec = kvp.Value;
                var conflict = rec.Conflict;
                var cfg = rec.Cfg;

                var cond = conflict.IsApplicable.Item;
                var isApplicable = cfg.XmlExpr.Process(cond);
                if (!isApplicable)
                {
                    itemsToRemove.Add(id);
                    continue;
                }

                // Default false: an enforced conflict without a condition is never seen as present
                // again here.
                var isConflictPresent = IsConflictPresent(cfg, conflict.ResolveConflict.Condition, false);
                if (isConflictPresent)
                    itemsToRemove.Add(id);
                else
                    zombieItems.Add(rec);
            }

            foreach (var id in itemsToRemove)
                _enforcedRecords.Remove(id);

            // Append Zombie records to items
            foreach (var rec in zombieItems)
            {
                // Enforced entries are listed as not present and enforced, with the restore
                // message; an entry is a zombie when its id is missing from the current
                // configuration, for example after a reload removed it.
                var conflict = rec.Conflict;
                var id = conflict.id;
                var restoreMessage = UserRestoreMessage(conflict);
                var isConflictPresent = false;
                var isEnforced = true;
                var isFailed = false;
                var isZombie = !_conflictRecords.ContainsKey(id);
                var item = new ConflictItem(rec.Ix, conflict.id, conflict.Title, restoreMessage, isConflictPresent, isEnforced, isFailed, isZombie);
                items.Add(item);
            }

            foreach (var kvp in _conflictRecords)
            {
                var id = kvp.Key;

                // Enforced ids were already listed above with their own record.
                if (_enforcedRecords.ContainsKey(id))
                    continue; // already added

                var rec = kvp.Value;
                var conflict = rec.Conflict;
                var cfg = rec.Cfg;

                var cond = conflict.IsApplicable.Item;
                var isApplicable = cfg.XmlExpr.Process(cond);
                if (!isApplicable)
                    continue;

                // Default true: a conflict without a condition is reported as present whenever it
                // applies.
                var isConflictPresent = IsConflictPresent(cfg, conflict.ResolveConflict.Condition, true);

                // For example, a failed record that was present and now evaluates as absent loses
                // its failure mark on this pass.
                if (rec.IsFailed && isConflictPresent != rec.IsConflictPresent)
                    rec.IsFailed = false; // It is conceivable that failed conditions become resolved.

                rec.IsConflictPresent = isConflictPresent;
                var message = isConflictPresent ? UserResolveMessage(conflict) : null;
                var isEnforced = _enforcedRecords.ContainsKey(id);
                var item = new ConflictItem(rec.Ix, conflict.id, conflict.Title, message, isConflictPresent, isEnforced, rec.IsFailed, false);
                items.Add(item);
            }

            // Ix values are small non-negative array positions, so subtraction gives a valid
            // ordering and the items follow configuration order.
            items.Sort((rec1, rec2) => rec1.Ix - rec2.Ix);
            return items;
        }

        string UserResolveMessage(ModuleConfig.Conflict conflict)
        {
            return TryGetUserMessage(conflict.ResolveConflict.Triggers);
        }

        string UserRestoreMessage(ModuleConfig.Conflict conflict)
        {
            return TryGetUserMessage(conflict.RestoreState.Triggers);
        }

        /// <summary>
        /// Returns the message of the first OnUserRequest trigger point, or null when none is
        /// configured.
        /// </summary>
        string TryGetUserMessage(object[] triggers)
        {
            if (triggers == null)
            {
                Logic.Assert(false, "Invalid empty triggers.");
                return null;
            }

            var ur = triggers.FirstOrDefault(t => t is ModuleConfig.OnUserRequest);
            if (ur == null)
                return null;

            var message = (ur as ModuleConfig.OnUserRequest).Message;
            return message;
        }

        /// <summary>
        /// Runs the initialize actions at most once per record, on the first pass where the
        /// conflict applies; a reload creates new records, so the actions run again.
        /// </summary>
        void TryInitializeConflict(string id)
        {
            if (_enforcedRecords.ContainsKey(id))
                return;

            var rec = _conflictRecords[id];
            if (rec.IsInitialized)
                return;

            // The record is marked before its actions run, so an action that throws is not
            // retried.
            rec.IsInitialized = true;

            var conflict = rec.Conflict;
            var initialize = conflict.Initialize;
            if (initialize == null)
                return;

            _log.Info("Initializing conflict '{0}'", id);
            var cfg = rec.Cfg;
            cfg.XmlActions.ProcessActions(initialize.Actions, cfg.XmlExpr);
        }

        /// <summary>
        /// Acts only when a resolve trigger fires and the conflict is present; after the actions
        /// run, the condition is evaluated again to decide whether the resolve succeeded.
        /// </summary>
        void TryResolveConflict(string id, AbstractTrigger trigger)
        {
            if (_enforcedRecords.ContainsKey(id))
                return;

            var rec = _conflictRecords[id];
            var conflict = rec.Conflict;
            var resolveConflict = conflict.ResolveConflict;

            object triggerPoint;
            var triggered = IsTriggered(id, true, trigger, rec, out triggerPoint);
            if (!triggered)
                return;

            var cfg = rec.Cfg;
            var condition = resolveConflict.Condition;
            var isConflictPresent = IsConflictPresent(cfg, condition, true);
            if (!isConflictPresent)
                return;

            LogTransition(triggerPoint, true, id);
            cfg.XmlActions.ProcessActions(resolveConflict.Actions, cfg.XmlExpr);

            // Determine if the conflict is resolved
            isConflictPresent = false;
            // With no condition the actions count as successful and the conflict is enforced.
            if (condition != null)
                isConflictPresent = cfg.XmlExpr.Process(condition.Item);

            if (isConflictPresent)
            {
                _log.Info("Failed to resolve conflict '{0}'", id);
                // The record stays in _conflictRecords, and resolving is tried again on the next
                // matching trigger.
                rec.IsFailed = true;
            }
            else
            {
                _enforcedRecords[id] = rec;
                rec.IsFailed = false;
            }

            rec.IsConflictPresent = isConflictPresent;
        }

        /// <summary>
        /// Runs the restore actions of an enforced conflict once a restore trigger fires, unless
        /// the conflict has reappeared; in that case GetConflictState drops the record instead.
        /// </summary>
        void TryRestoreState(string id, AbstractTrigger trigger)
        {
            if (!_enforcedRecords.ContainsKey(id))
                return;

            var rec = _enforcedRecords[id];
            var conflict = rec.Conflict;
            var restoreState = conflict.RestoreState;
            if (restoreState == null)
                return;

            object triggerPoint;
            var triggered = IsTriggered(id, false, trigger, rec, out triggerPoint);
            if (!triggered)
                return;

            var cfg = rec.Cfg;
            var condition = conflict.ResolveConflict.Condition;
            var isConflictPresent = IsConflictPresent(cfg, condition, false);
            if (isConflictPresent)
                return;

            LogTransition(triggerPoint, false, id);
            cfg.XmlActions.ProcessActions(restoreState.Actions, cfg.XmlExpr);
            _enforcedRecords.Remove(id);

            // If the id is still configured, its record's presence is reset for reporting: true
            // without a condition, otherwise evaluated with the enforced record's configuration.
            if (_conflictRecords.ContainsKey(id))
            {
                var cr = _conflictRecords[id];
                cr.IsConflictPresent = true; // default Value
                if (condition != null)
                    cr.IsConflictPresent = cfg.XmlExpr.Process(condition.Item);
            }
        }

        /// <summary>
        /// Scans the triggers in order and stops at the first that fires; triggerPoint then holds
        /// that entry for logging, or the last one inspected when none fired.
        /// </summary>
        bool IsTriggered(string id, bool isResolving, AbstractTrigger trigger, ConflictRecord rec, out object triggerPoint)
        {
            triggerPoint = null;

            var triggers = isResolving ? rec.Conflict.ResolveConflict.Triggers : rec.Conflict.RestoreState.Triggers;
            if (triggers == null)
            {
                Logic.Assert(false, "Invalid empty triggers. Id={0} IsResolving={1}", id, isResolving);
                return false;
            }

            var n = triggers.Length;
            var triggered = false;
            for (int i = 0; i<n && !triggered; ++i)
            {
                triggerPoint = triggers[i];

                if (triggerPoint is ModuleConfig.OnCondition)
                {
                    var onCondition = (ModuleConfig.OnCondition) triggerPoint;
                    // The OnCondition is used in its BoolUnaryOperatorType form, and its operand
                    // is evaluated directly.
                    ModuleConfig.BoolUnaryOperatorType boolUnaryOperator = onCondition;
                    triggered = rec.Cfg.XmlExpr.Process(boolUnaryOperator.Item);
                }
                else if (triggerPoint is ModuleConfig.TriggerPoint)
                {
                    // Event trigger points fire only when the current trigger has the matching
                    // type; OnPollInterval fires on every pass, periodic or event-driven.
                    if (triggerPoint is ModuleConfig.OnConditionRef)
                    {
                        var onConditionRef = (ModuleConfig.OnConditionRef) triggerPoint;
                        if (onConditionRef.idref != null)
                            triggered = EvaluateIdref(onConditionRef.idref, rec.Cfg.XmlExpr);
                    }
                    else if (triggerPoint is ModuleConfig.OnPollInterval)
                        triggered = true;

                    else if (triggerPoint is ModuleConfig.OnUserRequest)
                    {
                        // A UI request matches only the same conflict id and the same direction.
                        if (trigger is UITriger && MatchUITrigger(id, isResolving, (UITriger)trigger))
                            triggered = true;
                    }

                    else if (triggerPoint is ModuleConfig.OnServiceStart)
                    {
                        if (trigger is ServiceStartTrigger)
                            triggered = true;
                    }
                    else if (triggerPoint is ModuleConfig.OnServiceStop)
                    {
                        if (trigger is ServiceStopTrigger)
                            triggered = true;
                    }
                    else if (triggerPoint is ModuleConfig.OnWakeup)
                    {
                        if (trigger is WakeupTrigger)
                            triggered = true;
                    }
                    else if (triggerPoint is ModuleConfig.OnLaunchingUI)
                    {
                        if (trigger is UILunchTrigger)
                            triggered = true;
                    }
                    else if (triggerPoint is ModuleConfig.OnExitingUI)
                    {
                        if (trigger is UIExitTrigger)
                            triggered = true;
                    }
                    else if (triggerPoint is ModuleConfig.OnInternetPreconnect)
                    {
                        if (trigger is PreconnectTrigger)
                            triggered = true;
                    }
                    else if (triggerPoint is ModuleConfig.OnInternetDisconnected)
                    {
                        if (trigger is DisconnectTrigger)
                            triggered = true;
                    }
                    else
                        _log.Error("Unhandled TriggerPoint: {0}", triggerPoint);
                }
                else
                    _log.Error("Unhandled type for TriggerPoint: {0}", triggerPoint);
            }

            return triggered;
        }

        /// <summary>
        /// Resolve requests match only when resolving, and restore requests only when restoring,
        /// both for the given id.
        /// </summary>
        bool MatchUITrigger(string id, bool isResolving, UITriger trigger)
        {
            if (trigger.Id != id)
                return false;

            if (isResolving && trigger is UIResolveTrigger)
                return true;

            if (!isResolving && trigger is UIRestoreTrigger)
                return true;

            return false;
        }

        /// <summary>
        /// Wraps the id in a boolref so the evaluator resolves the named bool definition registered
        /// in ProcessConfiguration.
        /// </summary>
        bool EvaluateIdref(string idref, XmlExpressions.XmlExpression xmlExpr)
        {
            var c = new ModuleConfig.boolref();
            c.idref = idref;
            return xmlExpr.Process(c);
        }

        /// <summary>
        /// Reads the current network list and passes each optional attribute as null when its
        /// Specified flag is unset.
        /// </summary>
        bool IsNetworkPresent(ModuleConfig.NetworkPresence net)
        {
            var networks = _engineAccess.GetNetworks();

            EnumMediaType? mediaType =
                !net.MediaTypeSpecified ? (EnumMediaType?) null : MediaConverter.Convert(net.MediaType);

            bool? is8021x = net.Is8021xSpecified ? net.Is8021x : (bool?)null;
            bool? isNonBroadcast = net.IsNonBroadcastSpecified ? net.IsNonBroadcast : (bool?)null;
            ModuleConfig.ConnectionState? connectionState = net.ConnectionStateSpecified ? net.ConnectionState : (ModuleConfig.ConnectionState?)null;

            return _networkSupport.IsNetworkPresent(networks, net.NetworkName, mediaType, connectionState, is8021x, isNonBroadcast);
        }

        bool IsProcessRunning(string processName)
        {
            try
            {
                // For example, a path to app.exe in any folder becomes "app", the form
                // GetProcessesByName expects; any exception during the check yields false.
                processName = Path.GetFileNameWithoutExtension(processName);
                var processes = Process.GetProcessesByName(processName);
                foreach (var p in processes)
                    if (!p.HasExited)
                        return true;
            }
            catch
            {
                // Nothing
            }
            return false;
        }

        /// <summary>
        /// Running, start-pending and continue-pending all count as running; a service that cannot
        /// be queried yields false.
        /// </summary>
        bool IsServiceRunning(string serviceName)
        {
            var isRunning = false;
            try
            {
                var sc = new ServiceController(serviceName);
                isRunning = (sc.Status == ServiceControllerStatus.Running
                          || sc.Status == ServiceControllerStatus.StartPending
                          || sc.Status == ServiceControllerStatus.ContinuePending);
            }
            catch (Exception) { isRunning = false; }
            return isRunning;
        }

        /// <summary>
        /// Passed to the vocabulary as a delegate, so network conditions see the engine's list at
        /// the moment they are evaluated.
        /// </summary>
        IEnumerable<CNetwork> GetAvailaleNetworks()
        {
            return _engineAccess.GetNetworks();
        }

        /// <summary>
        /// Returns false when the file is missing, cannot be deserialized or fails to apply; in the
        /// first two cases the default empty configuration is still applied.
        /// </summary>
        public bool SetConfiguration(string configFile)
        {
            var isNewConfigValid = false;
            ModuleConfig.ConflictDetectionConfig xmlCfg = null;
            // For a missing file the timestamp is set to the current time, so a file created later
            // has a different write time and CheckConfigFile loads it when watching is on.
            if (File.Exists(configFile))
            {
                xmlCfg = _configurator.DeserializeConfiguration(configFile);
                isNewConfigValid = xmlCfg != null;
            }
            else
                _configTimeStamp = DateTime.Now;

            if (!isNewConfigValid)
            {
                xmlCfg = DefaultXmlConfig.Create();
                _log.Error("File '{0}' does not exist. Creating the default(empty) configuration.", configFile);
            }

            try
            {
                // Fresh evaluator and action objects are built for each load, so records from the
                // previous load keep their own.
                var vocabulary = new XmlExpressions.XmlVocabulary(_log, _engineAccess, GetAvailaleNetworks);
                var xmlExpr = new XmlExpressions.XmlExpression(_log, vocabulary);
                var dump = new XmlExpressions.DumpXmlExpression(_log, vocabulary);
                var xmlActions = new XmlActions(_log, _engineAccess, _userContext, this);
                var cfg = new ConfigurationRecord(xmlCfg, xmlExpr, dump, vocabulary, xmlActions);
                ProcessConfiguration(cfg);
            }
            catch (Exception e)
            {
                isNewConfigValid = false;
                _log.Error(e);
            }

            return isNewConfigValid;
        }

        /// <summary>
        /// Any difference in write time, earlier or later, triggers a reload; a missing file leaves
        /// the current configuration in place.
        /// </summary>
        void CheckConfigFile()
        {
            if (AllowMonitorConfigFile && _watchConfigFile)
            {
                if (!File.Exists(_configFilename))
                    return;

                var timeStamp = File.GetLastWriteTime(_configFilename);
                if (timeStamp != _configTimeStamp)
                {
                    _configTimeStamp = timeStamp;
                    SetConfiguration(_configFilename);
                }
            }
        }

        /// <summary>
        /// Applies a loaded configuration under the config lock: it sets file watching and the poll
        /// interval, registers variables and action definitions, and then rebuilds the conflict
        /// records.
        /// </summary>
        void ProcessConfiguration(ConfigurationRecord cfg)
        {
            lock (_syncConfig)
            {
                var config = cfg.XmlCfg;
                // Watching requires a Debug section in which WatchConfigFile is both specified and
                // true.
                _watchConfigFile = config.Debug != null && config.Debug.WatchConfigFileSpecified && config.Debug.WatchConfigFile;
                _log.Info("WatchConfigFile={0}", _watchConfigFile);

                var ts = config.PollInterval.TimeInterval;
                // Converts ticks to milliseconds; for example, 30 seconds is 300,000,000 ticks /
                // 10,000 = 30,000 ms.
                _pollInterval = (int)(ts.Ticks / TimeSpan.TicksPerMillisecond);
                _log.Info("PollInterval={0}ms", _pollInterval);

                var variables = config.Resources.Variables;
                // Only booldef and intdef entries are registered with the evaluator; other
                // variable kinds are skipped.
                foreach (var any in variables)
                {
                    if (any is ModuleConfig.booldef)
                        cfg.XmlExpr.Process((ModuleConfig.booldef)any);
                    else if (any is ModuleConfig.intdef)
                        cfg.XmlExpr.Process((ModuleConfig.intdef)any);
                }
                cfg.XmlActions.ProcessDefs(config.Resources.Actions.actiondef);

                // Enforced records are left in place; when ids repeat, the later conflict replaces
                // the earlier one but keeps its own array index.
                _conflictRecords.Clear();
                for (var i = 0; i < config.Conflicts.Conflict.Length; ++i)
                {
                    var conflict = config.Conflicts.Conflict[i];
                    _conflictRecords[conflict.id] = new ConflictRecord(i, conflict, cfg);
                }
            }
        }

        void InitializeConflicts()
        {
            foreach (var conflict in _conflictRecords)
            {
            }
        }
        #endregion

        #region Diagnostics

        /// <summary>
        /// Writes a fixed-width table with the id left-aligned in 24 characters and each flag
        /// right-aligned in 8.
        /// </summary>
        void LogConflictState(ConflictState state)
        {
            var sb = new StringBuilder("ConflictState: \n");
            sb.AppendFormat("  {0, -24} {1, 8} {2, 8} {3, 8} {4, 8}\n", "ConflictId", "Present", "Enforced", "Failed", "Zombie");
            sb.Append("  ");
            sb.Append('-', 60);
            sb.AppendLine();
            foreach (var item in state.Items)
                sb.AppendFormat("  {0, -24} {1, 8} {2, 8} {3, 8} {4, 8}\n", item.Id, CheckMark(item.IsConflictPresent), CheckMark(item.IsEnforced), CheckMark(item.IsFailed), CheckMark(item.IsZombie));

            _log.Info(sb.ToString());
        }

        void LogConflictMessage(string message)
        {
            _log.Info("ConflictMessage: '{0}'", message);
        }

        /// <summary>
        /// IsTriggered sets triggerPoint whenever it returns true, so the assert holds on both
        /// callers' paths.
        /// </summary>
        void LogTransition(object triggerPoint, bool isResolved, string id)
        {
            Logic.Assert(triggerPoint != null);
            var trigger = GetTriggerPointCaption(triggerPoint);
            var dir = isResolved ? "EnforceState" : "RestoreState";
            _log.Info("{0} cd`-> {1}({2})", trigger, dir, id);
        }

        /// <summary>
        /// The trailing spaces shift the right-aligned X to the left within its 8-character column.
        /// </summary>
        string CheckMark(bool value)
        {
            if (!value)
                return "";

            return "X   ";
        }

        /// <summary>
        /// For other trigger points the text after the last dot is kept, so "A.B.OnWakeup" gives
        /// "OnWakeup"; with no dot, LastIndexOf returns -1 and the whole string is kept.
        /// </summary>
        string GetTriggerPointCaption(object triggerPoint)
        {
            
            string caption;
            if (triggerPoint is ModuleConfig.OnConditionRef)
            {
                var onRef = (ModuleConfig.OnConditionRef) triggerPoint;
                caption = string.Format("{0}({1})", "OnConditionRef", onRef.idref);
            }
            else
            {
                caption = triggerPoint.ToString();
                var i = caption.LastIndexOf(".");
                caption = caption.Substring(i + 1);
            }

            return caption;
        }
        #endregion
    }
}
