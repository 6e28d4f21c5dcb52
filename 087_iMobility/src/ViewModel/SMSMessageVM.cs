/*
 * Keeps a bindable list of received SMS messages in step with the device's SIM, a per-account
 * cache file and the UI, and also handles the separate list of sent messages. Work is split across
 * two dispatchers: device calls and file I/O run on App.MbDispatcher, while the bound Messages
 * collection and the windows live on App.UiDispatcher, so most methods either verify their
 * dispatcher or re-post themselves to the right one. The first Subscribe call schedules
 * CheckSubscription, which registers for SMS events and starts a retry timer. That timer polls
 * until the device is ready, then CallLoadSMSMessages merges the cached list with the SIM contents
 * and hands a sorted copy to the UI, which replaces Messages and writes the cache back. Deletions
 * go through a queue drained by a timer, and sent messages use their own file loaded and saved
 * around the send and show dialogs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using iMobility.Resources;
using iMobility.Util;
using iMobility.View;
using sydeTix.Logger;
using iMobility.Model;
using sydeTix.ClientDefinitions;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Presentation.Threading;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    public class SMSMessageVM : BaseViewModel
    {
        private static readonly IAppLog _log = new AppLog("`SMS:");
        /// <summary>
        /// One shared helper instance answers all device questions here: configuration, support,
        /// unlock state, account id, and reading and deleting SMS.
        /// </summary>
        private static readonly SMSManagerHelper _helper = SMSManagerHelper.Instance;

        /// <summary>
        /// Driven by UpdateSMSControlState: it ticks first at a zero interval, then switches to 30
        /// seconds while no device is present.
        /// </summary>
        private readonly DispatcherTimer _updateSMSControlTimer = new DispatcherTimer(DispatcherPriority.Background, App.MbDispatcher);
        /// <summary>
        /// Retry timer for the first read from the device; 5 seconds per tick combined with the
        /// countdown of 12 gives it roughly a minute.
        /// </summary>
        private readonly DispatcherTimer _loadSMSMessages = new DispatcherTimer(DispatcherPriority.Background, App.MbDispatcher) { Interval = TimeSpan.FromSeconds(5) };
        /// <summary>
        /// Debounces the save that follows marking a message read; several selections before it
        /// ticks produce one write, because StoreSMSMessages stops the timer.
        /// </summary>
        private readonly DispatcherTimer _delayStoreTimer = new DispatcherTimer(DispatcherPriority.Background, App.MbDispatcher) { Interval = TimeSpan.FromMilliseconds(25) };
        /// <summary>
        /// No interval is set, so the default of zero applies and it ticks as soon as the
        /// MbDispatcher reaches background priority.
        /// </summary>
        private readonly DispatcherTimer _deleteMessageTimer = new DispatcherTimer(DispatcherPriority.Background, App.MbDispatcher);
        /// <summary>
        /// Frozen clones are enqueued by DeleteSMSMessage on the UI side and drained by
        /// DeleteSMSMessageThread when the delete timer ticks.
        /// </summary>
        private readonly Queue<SMSMessage> _deleteMsgQueue = new Queue<SMSMessage>();

        /// <summary>
        /// Folder under the user's roaming application data; CheckSubscription creates it if it is
        /// absent.
        /// </summary>
        private static readonly string _smsCacheFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "sydeTix\\smscache");
        private readonly ObservableCollectionEx<SMSMessage> _messages = new ObservableCollectionEx<SMSMessage>();
        /// <summary>
        /// Treats two messages as the same when their MessageIndex matches, whatever their text or
        /// flags.
        /// </summary>
        private static readonly MessageIndexComparer _comparer = new MessageIndexComparer();
        private SMSMessage _selectedMessage;
        /// <summary>
        /// Ticks left before the load retry timer gives up; reset to 12 by RetryLoadSMSMessages and
        /// to 0 when it stops.
        /// </summary>
        private int _loadSMSMessagesCountDown;

        /// <summary>
        /// Count of outstanding Subscribe calls, changed with Interlocked so callers need not be on
        /// a particular thread.
        /// </summary>
        private int _refCount;
        /// <summary>
        /// Set once by CheckSubscription on the MbDispatcher; Unsubscribe does not reset it.
        /// </summary>
        private bool _isSubscribed;
        private int _unreadMessages;
        private bool _isDeviceSMSSendCapable;

        private string _rssfeedUri = string.Empty;
        private TimeSpan _rssUpdateInterval = TimeSpan.FromMinutes(2);

        private static MainWindowViewModel MainVM
        {
            get { return MainWindowViewModel.Instance; }
        }

        /// <summary>
        /// Returns an empty string when there is no account id or the cache folder is missing, and
        /// callers treat that as "do not read or write". For account id 123 the result is
        /// smscache\messages_123.dat.
        /// </summary>
        private static string SMSMessageStoreFilename
        {
            get
            {
                // Throws unless called on the MbDispatcher, because it queries the device helper.
                App.MbDispatcher.VerifyAccess();

                var name = "";
                var path = _helper.SMSAccountID;
                if (!string.IsNullOrEmpty(path) && Directory.Exists(_smsCacheFolder))                
                {
                    var filename = string.Format("messages_{0}.dat", path);
                    name = Path.Combine(_smsCacheFolder, filename);
                }

                return name;
            }
        }

        // SMS Sent messages save/load
        private string SentSMSMessageStoreFilename
        {
            // Same rules as the received-message file but with a "sent_" prefix, so account 123
            // maps to sent_123.dat; empty means no account or no folder.
            get
            {
                App.MbDispatcher.VerifyAccess();

                string sFilename = string.Empty;
                string accountId = _helper.SMSAccountID;
                if (!string.IsNullOrEmpty(accountId) && Directory.Exists(_smsCacheFolder))
                {
                    string sortFilter = @"sent_" + accountId + @".dat";

                    sFilename = Path.Combine(_smsCacheFolder, sortFilter);
                }
                return sFilename;
            }
        }

        /// <summary>
        /// Private because the single instance comes from the static constructor. Timers are wired
        /// before anything can start them, and INITIALIZING lets StopLoadSMSMessagesTimer show the
        /// ready status only on the first load.
        /// </summary>
        private SMSMessageVM()
        {
            _delayStoreTimer.Tick += StoreSMSMessages;
            _updateSMSControlTimer.Tick += OnUpdateSMSPanelStateTimer_Tick;
            _loadSMSMessages.Tick += OnLoadSMSMessages_Tick;
            _deleteMessageTimer.Tick += DeleteSMSMessageThread;

            InitCommands();
            FormStatus = EnumFormStatus.INITIALIZING;
        }

        /// <summary>
        /// Builds the one Instance when the type is first used.
        /// </summary>
        static SMSMessageVM() { Instance = new SMSMessageVM(); }
        public static SMSMessageVM Instance { get; private set; }

        public ObservableCollectionEx<SMSMessage> Messages { get { return _messages; } }

        public SMSMessage SelectedMessage
        {
            get { return _selectedMessage; }
            // Selecting an unread message marks it read, clears its new flag, schedules the
            // debounced save and lowers the unread count. Selecting null, the same message again,
            // or an already read message changes nothing else.
            set
            {
                if (SetValue(ref _selectedMessage, value, "SelectedMessage"))
                    if (_selectedMessage != null)
                        if (!_selectedMessage.IsReadMessage)
                        {
                            _selectedMessage.IsReadMessage = true;
                            _selectedMessage.IsNewMessage  = false;
                            _delayStoreTimer.Start();
                            
                            //Reduce unread mesages count
                            UnreadMessages--;
                        }
            }
        }

        public int UnreadMessages
        {
            get { return _unreadMessages; }
            // Clamped at zero, so an extra decrement from SelectedMessage cannot push the count
            // negative.
            private set { SetValue(ref _unreadMessages, Math.Max(value, 0), "UnreadMessages"); }
        }

        public bool IsDeviceSMSSendCapable
        {
            get { return _isDeviceSMSSendCapable; }
            // A change posts InvalidateRequerySuggested to the UI thread so WPF re-evaluates the
            // CanExecute lambdas that depend on this flag.
            private set
            {
                if (SetValue(ref _isDeviceSMSSendCapable, value, "IsDeviceSMSSendCapable"))
                    App.UiDispatcher.BeginInvoke(CommandManager.InvalidateRequerySuggested);
            }
        }

        #region Initialize Commands

        private void InitCommands()
        {
            // Create and reply need send capability and flight mode off; reply also needs an
            // SMSMessage as parameter. Delete only needs the message, and showing sent messages
            // only needs send capability.
            CreateSMSMessageCommand = new RelayCommand(OnCreateSMSMessageCommand, (o) => IsDeviceSMSSendCapable && !MainVM.IsFlightModeOn);
            ReplySMSMessageCommand  = new RelayCommand(OnReplySMSMessageCommand,  (o) => IsDeviceSMSSendCapable && !MainVM.IsFlightModeOn && o is SMSMessage);
            DeleteSMSMessageCommand = new RelayCommand(OnDeleteSMSMessageCommand, (o) => o is SMSMessage);
            ShowSentSMSMessagesCommand = new RelayCommand(OnShowSentSMSMessagesCommand, (o) => IsDeviceSMSSendCapable);
        }

        public ICommand CreateSMSMessageCommand { get; private set; }
        public ICommand ReplySMSMessageCommand { get; private set; }
        public ICommand DeleteSMSMessageCommand { get; private set; }
        public ICommand ShowSentSMSMessagesCommand { get; private set; }

        #endregion

        #region Subscribe/Unsubscribe

        /// <summary>
        /// Only the 0 to 1 transition schedules CheckSubscription; later calls just raise the
        /// count.
        /// </summary>
        public void Subscribe()
        {
            int refCount = Interlocked.Increment(ref _refCount);

            if (refCount == 1)
                App.MbDispatcher.BeginInvoke(CheckSubscription);
        }

        public void Unsubscribe()
        {
            // Only lowers the count; it neither unregisters the SMS notifications nor stops any
            // timer.
            int refCount = Interlocked.Decrement(ref _refCount);
            Logic.Assert(refCount >= 0, "refCount ({0}) < 0", refCount);
        }

        /// <summary>
        /// Runs on the MbDispatcher. The count is checked again because Unsubscribe may have
        /// dropped it to zero before this queued call ran, and _isSubscribed keeps the registration
        /// to a single time.
        /// </summary>
        private void CheckSubscription()
        {
            App.MbDispatcher.VerifyAccess();

            if (_refCount <= 0 || _isSubscribed) return;

            _isSubscribed = true;

            // Events arrive in OnSMSEvent, which verifies it is on the MbDispatcher.
            SdkCache.SubscribeSMSNotifications(OnSMSEvent);
            if (!Directory.Exists(_smsCacheFolder))
                Directory.CreateDirectory(_smsCacheFolder);

            // Control state is computed first so LoadSMSMessages sees a current
            // MainVM.IsSMSConfigured when it decides whether to start the retry timer.
            SetSMSControlState();
            LoadSMSMessages();
            FormStatus = EnumFormStatus.CLEAR_MESSAGE;
        }

        #endregion

        #region Event Message handlers

        private void SetSMSControlState()
        {
            // Re-posts itself when called off the MbDispatcher, because every _helper query must
            // run there.
            if (!App.MbDispatcher.CheckAccess())
            {
                App.MbDispatcher.BeginInvoke(SetSMSControlState);
                return;
            }

            var oldSMSConfigured  = MainVM.IsSMSConfigured;
            var oldSMSSupported   = MainVM.IsSMSSupported;
            var oldSMSDeviceReady = MainVM.IsSMSDeviceReady;
            var oldSMSSendCapable = IsDeviceSMSSendCapable;

            var device = SIMStateHelper.GetActiveMDDevice();

            // Each flag requires the one before it. Example: with a device present, configured
            // true and supported false, both supported and unlocked are false, accountId stays
            // null and ready is false without the helper being asked for the later values.
            var isSMSConfigured  = device != null && _helper.IsSMSConfigured;
            var isSMSSupported   = isSMSConfigured && _helper.IsSMSSupported;
            var isDeviceUnlocked = isSMSSupported && _helper.IsDeviceUnlocked;
            var accountId        = isDeviceUnlocked ? _helper.SMSAccountID : null;
            var IsFlightModeOn   = MainVM.IsFlightModeOn;

            var isSMSDeviceReady = isDeviceUnlocked && !string.IsNullOrEmpty(accountId) && !IsFlightModeOn;

            // Send capability stands apart from the configuration chain and needs only an active
            // device.
            var isSMSSendCapable = device != null && _helper.IsDeviceSMSSendCapable;


            bool isSIMDeviceHaveSIM = _helper.IsSIMDeviceHaveSIM;


            // Logging and updating MainVM happen only when one of these four values differs from
            // its old value; a change in IsSIMDeviceHaveSIM alone triggers nothing.
            if (oldSMSConfigured  != isSMSConfigured
             || oldSMSSupported   != isSMSSupported
             || oldSMSDeviceReady != isSMSDeviceReady
             || oldSMSSendCapable != isSMSSendCapable)
            {
                var sb = new StringBuilder("SMS control state changed:\n");
                sb.AppendFormat("  MB Device          : {0}\n", device != null ? device.DeviceName : "<null>");
                sb.AppendFormat("  IsSMSConfigured    : {0}\n", isSMSConfigured);
                sb.AppendFormat("  IsSMSSupported     : {0}\n", isSMSSupported);
                sb.AppendFormat("  IsDeviceUnlocked   : {0}\n", isDeviceUnlocked);
                sb.AppendFormat("  SMSAccountID       : {0}\n", !string.IsNullOrEmpty(accountId) ? accountId : "<null>");
                sb.AppendFormat("  IsFlightModeOn     : {0}\n", IsFlightModeOn);
                sb.AppendFormat("  IsSMSDeviceReady   : {0}\n", isSMSDeviceReady);
                sb.AppendFormat("  IsSMSSendCapable   : {0}\n", isSMSSendCapable);
                 
                sb.AppendFormat("  IsSIMDeviceHaveSIM : {0}\n", isSIMDeviceHaveSIM);
                _log.Info(sb.ToString());

                // Invoke is synchronous, so the MbDispatcher waits until the UI has applied the
                // values. Callers that read MainVM straight afterwards, such as the tick handlers
                // and CallLoadSMSMessages, therefore see the new state.
                App.UiDispatcher.Invoke(new Action(
                    () =>
                    {
                        MainVM.IsSMSConfigured    = isSMSConfigured;
                        // Support and panel visibility also require a SIM, while EnableSMSControl
                        // follows readiness alone.
                        MainVM.IsSMSSupported     = isSMSSupported && isSIMDeviceHaveSIM != false;
                        MainVM.IsSMSDeviceReady   = isSMSDeviceReady;
                        MainVM.EnableSMSControl   = isSMSDeviceReady;
                        MainVM.PanelSMSVisibility = isSMSSupported && isSIMDeviceHaveSIM != false ? Visibility.Visible : Visibility.Collapsed;
                         
                        IsDeviceSMSSendCapable    = isSMSSendCapable;

                        CommandManager.InvalidateRequerySuggested();
                    }));
            }
        }

        public void UpdateSMSControlState()
        {
            // Ignored until CheckSubscription has run; a zero interval makes the first tick come
            // as soon as possible.
            if (!_isSubscribed) return;
            _updateSMSControlTimer.Interval = TimeSpan.Zero;
            _updateSMSControlTimer.Start();
        }

        private void OnUpdateSMSPanelStateTimer_Tick(object sender, EventArgs e)
        {
            App.MbDispatcher.VerifyAccess();
            
            // Traced: on the first tick with no device the interval becomes 30 seconds and the
            // timer keeps running. On the next tick the interval is no longer zero, so it stops.
            // With a device present it stops on the first tick, so each UpdateSMSControlState
            // gives at most two ticks.
            if (SIMStateHelper.GetActiveMDDevice() == null && _updateSMSControlTimer.Interval == TimeSpan.Zero)
                _updateSMSControlTimer.Interval = TimeSpan.FromSeconds(30);
            else _updateSMSControlTimer.Stop();

            var oldEnableControls = MainVM.EnableSMSControl;
            var oldVisibility     = MainVM.PanelSMSVisibility;

            SetSMSControlState();

            // A reload follows only if enablement or visibility changed. When disabled,
            // CallLoadSMSMessages posts an empty list with shouldLoadSMS false, which clears the
            // view but leaves the cache file alone; when enabled, the retry timer waits for
            // readiness.
            if (oldEnableControls != MainVM.EnableSMSControl  ||
                oldVisibility     != MainVM.PanelSMSVisibility)
            {
                if (!MainVM.EnableSMSControl)
                    CallLoadSMSMessages();
                else LoadSMSMessages();
            }
        }
        private void OnSMSEvent(CSMSEventArg eventParam)
        {
            App.MbDispatcher.VerifyAccess();
            try
            {
                if (!string.IsNullOrEmpty(eventParam.SMSEventName))
                {
                    // Compared in lower case and both spellings load messages; other event names
                    // are ignored, and exceptions are logged rather than rethrown into the caller.
                    var evname = eventParam.SMSEventName.ToLower();
                    switch (evname)
                    {
                        case "smsreceived":
                        case "smsrecieved":
                            LoadSMSMessages();
                            break;

                        case "simfull":
                            MessageBoxToast.Show(
                                StringTable.Get(SRID.String_SMSSIMFullMessage, "The SIM is full and no more SMS messages can be received until you delete some."),
                                StringTable.Get(SRID.String_SMSSIMFullTitle,   "SIM Full"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk,
                                MessageBoxResult.OK,
                                TimeSpan.FromSeconds(20));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        #endregion

        #region Load SMS Messages

        /// <summary>
        /// Starting and setting the countdown run on the same dispatcher, so the first tick always
        /// sees the full 12.
        /// </summary>
        private void RetryLoadSMSMessages()
        {
            _loadSMSMessages.Start();
            _loadSMSMessagesCountDown = 12; 
        }

        private void StopLoadSMSMessagesTimer()
        {
            // Also called after a successful load, so the countdown is zeroed in both cases.
            _loadSMSMessages.Stop();
            _loadSMSMessagesCountDown = 0;
            
            // Display ready status only when the app is first loaded
            if (IsInitializing)
                FormStatus = EnumFormStatus.CLEAR_MESSAGE;
        }

        // a timer to give it a few second before reading SMS from device
        private void OnLoadSMSMessages_Tick(object sender, EventArgs e)
        {
            App.MbDispatcher.VerifyAccess();

            // Pre-decrement: starting from 12, ticks 1 to 11 each try a load (about 55 seconds)
            // and tick 12 gives up after refreshing the control state once more.
            if (--_loadSMSMessagesCountDown <= 0)
            {
                StopLoadSMSMessagesTimer();
                SetSMSControlState();
                return;
            }

            SetSMSControlState();
            // Not ready yet, so wait for the next tick without stopping.
            if (!MainVM.IsSMSDeviceReady) return;

            CallLoadSMSMessages();
            StopLoadSMSMessagesTimer();
        }

        public void CallLoadSMSMessages()
        {
            // Re-posts itself onto the MbDispatcher, since it reads the cache file and the SIM.
            if (!App.MbDispatcher.CheckAccess())
            {
                App.MbDispatcher.BeginInvoke(CallLoadSMSMessages);
                return;
            }


            SetSMSControlState();

            List<SMSMessage> messages = null;

            var enableSMSControl = MainVM.EnableSMSControl;
            // When disabled, messages stays null, the UI receives an empty list, and false tells
            // it not to overwrite the cache or recount.
            if (enableSMSControl)
            {
                messages = LoadStoredSMSMessages();

                GetMessagesFromDevice(messages);
                // Items are frozen before they are handed to the UI thread; the negated comparison
                // sorts newest first.
                messages.ForEach(o => o.Freeze());
                messages.Sort((x, y) => -x.DateTime.CompareTo(y.DateTime));
            }
            App.UiDispatcher.BeginInvoke(UpdateSMSMessageList, messages ?? new List<SMSMessage>(), enableSMSControl);
        }

        private void LoadSMSMessages()
        {
            App.MbDispatcher.VerifyAccess();
            
            // Nothing is loaded unless SMS is configured; otherwise the retry timer starts
            // polling.
            if (MainVM.IsSMSConfigured)
                RetryLoadSMSMessages();
        }

        /// <summary>
        /// The optional parameters let it serve both as the debounce timer's Tick handler and as a
        /// direct call from the UI thread, which re-posts it here.
        /// </summary>
        private void StoreSMSMessages(object sender = null, EventArgs e = null)
        {
            if (!App.MbDispatcher.CheckAccess())
            {
                App.MbDispatcher.BeginInvoke(StoreSMSMessages, sender, e);
                return;
            }

            // Stopping the timer cancels a pending debounced save, because this save covers it.
            _delayStoreTimer.Stop();
            try
            {
                var filename  = SMSMessageStoreFilename;
                // Skipped when SMS is unsupported or no filename can be built.
                if (_helper.IsSMSSupported && !string.IsNullOrEmpty(filename))
                {
                    SMSMessages messages = new SMSMessages { Items = new List<SMSMessage>() };
                    // Messages belongs to the UI thread, so the snapshot is taken there
                    // synchronously; each item is cloned and frozen before the list comes back for
                    // writing.
                    App.UiDispatcher.Invoke(o =>
                    {
                        foreach (SMSMessage message in Messages)
                        {
                            SMSMessage copy = (SMSMessage)message.Clone();
                            copy.Freeze();
                            o.Add(copy);
                        }

                    }, messages.Items);
                    
                    messages.SaveProtected(filename);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private List<SMSMessage> LoadStoredSMSMessages()
        {
            // Never returns null: an unsupported device, a missing filename or a failed Load all
            // give an empty list.
            App.MbDispatcher.VerifyAccess();
            List<SMSMessage> messages = null;
            if (_helper.IsSMSSupported && !string.IsNullOrEmpty(SMSMessageStoreFilename))
            {
                var loaded = new SMSMessages();
                if (loaded.Load(SMSMessageStoreFilename))
                    messages = loaded.Items;
            }

            return messages ?? new List<SMSMessage>();
        }

        /// <summary>
        /// Merges the SIM contents into the cached list in place. Example: cached indexes {1,2,3}
        /// and SIM {2,3,4} give 1 removed, 4 added and flagged new, and 2 and 3 kept with their
        /// cached read flags. A null from ReadSMS leaves the list untouched.
        /// </summary>
        private void GetMessagesFromDevice(List<SMSMessage> messages)
        {
            App.MbDispatcher.VerifyAccess();
            List<SMSMessage> onSim = _helper.ReadSMS();

            if (onSim != null)
            {
                var removeFromList = messages.Except(onSim, _comparer).ToList();
                var addToList = onSim.Except(messages, _comparer).ToList();
                removeFromList.ForEach(o => messages.Remove(o));
                addToList.ForEach(o => o.IsNewMessage = true);
                addToList.ForEach(messages.Add);

                foreach (SMSMessage m in onSim)
                    messages.Find(o => o.MessageIndex == m.MessageIndex).Message = m.Message;

            }
        }

        private void CalcUnreadMessages()
        {
            // Recomputed from the list after reloads and removals, not adjusted step by step.
            UnreadMessages = Messages.Count(o => !o.IsReadMessage);
        }

        private void UpdateSMSMessageList(List<SMSMessage> messages, bool shouldLoadSMS)
        {
            // Replaces the bound list with clones of the frozen items. Only a real device load
            // rewrites the cache and recounts unread; a disabled load just empties the view.
            App.UiDispatcher.VerifyAccess();

            Messages.Clear();
            messages.ForEach(o => Messages.Add((SMSMessage) o.Clone()));

            if (shouldLoadSMS)
            {
                StoreSMSMessages();
                CalcUnreadMessages();
            }
        }

        #endregion

        #region Delete SMS Message

        private void DeleteSMSMessage(SMSMessage msg)
        {
            // Called on the UI thread. A frozen clone is queued, and the timer ticks later on the
            // MbDispatcher where the device call is made.
            FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
            msg = (SMSMessage)msg.Clone();
            msg.Freeze();
            _deleteMsgQueue.Enqueue(msg);
            _deleteMessageTimer.Start();
        }

        /// <summary>
        /// Drains every queued message. Each successful device delete posts a removal to the UI; a
        /// failed delete is dropped from the queue without a retry. The status is cleared once the
        /// queue is empty.
        /// </summary>
        private void DeleteSMSMessageThread(object sender, EventArgs e)
        {
            while (_deleteMsgQueue.Count > 0)
            {
                // Stopping inside the loop means the timer only ticks again after a new
                // DeleteSMSMessage call starts it.
                _deleteMessageTimer.Stop();
                SMSMessage msg = _deleteMsgQueue.Dequeue();
                if (_helper.DeleteSMSMessage(msg))
                {
                    App.UiDispatcher.BeginInvoke<SMSMessage>(RemoveSMSMessage, msg);
                }
            }
            FormStatus = EnumFormStatus.CLEAR_MESSAGE;
        }

        /// <summary>
        /// The message is a clone, so it is matched by MessageIndex. The first match is removed,
        /// then the cache is saved and unread is recounted; no match changes nothing.
        /// </summary>
        private void RemoveSMSMessage(SMSMessage msg)
        {
            App.UiDispatcher.VerifyAccess();
            if (msg != null)
            {
                int count = Messages.Count;
                for (int i = 0; i < count; i++)
                {
                    if (Messages[i].MessageIndex == msg.MessageIndex)
                    {
                        Messages.RemoveAt(i);
                        StoreSMSMessages();
                        CalcUnreadMessages();
                        return;
                    }
                }
            }
        }

        #endregion

        #region Sent messages
        private void SaveSentSMSMessages(SMSMessages msgs)
        {
            App.MbDispatcher.VerifyAccess();

            try
            {
                // The list is copied before sorting, so the caller's list keeps its order; nothing
                // is written when no account filename exists.
                var messages = new SMSMessages { Items = new List<SMSMessage>(msgs.Items) };
                messages.Items.Sort((x, y) => -x.DateTime.CompareTo(y.DateTime));

                var filename = SentSMSMessageStoreFilename;
                if (!string.IsNullOrEmpty(filename))
                  messages.SaveProtected(filename);
            }
            catch (Exception ex) { _log.Error(ex); }
        }

        private SMSMessages LoadSentSMSMessages()
        {
            App.MbDispatcher.VerifyAccess();
            var messages = new SMSMessages();
            // The Load result is ignored; a null Items becomes an empty list and every item is
            // frozen for the trip to the UI thread.
            messages.Load(SentSMSMessageStoreFilename);
            messages.Items = messages.Items ?? new List<SMSMessage>();
            messages.Items.ForEach(o => o.Freeze());
            return messages;
        }
        
        #endregion

        #region Create, Reply, Delete and Show Commands

        private void OnCreateSMSMessageCommand(object param)
        {
            App.UiDispatcher.VerifyAccess();
            FormStatus = EnumFormStatus.OPERATION_INPROGRESS;

            // Recipients are semicolon terminated; a new message starts with only the separator,
            // while a reply starts with the sender's number.
            var vm = new SendSMSMessageVM
                     {
                         ParentWindow = App.Current.MainWindow,
                         RecipientNumbers = ";",
                         ValidationMode = EnumPropertyValidationMode.All,
                     };
            // Sent messages must be read on the MbDispatcher, where LoadSentSMSMessages verifies
            // access; the edit window is then opened back on the UI thread with the view model and
            // that list.
            App.MbDispatcher.BeginInvoke(o => App.UiDispatcher.BeginInvoke(ShowEditSMSSendWindow, o, LoadSentSMSMessages()), vm);
        }

        private void OnReplySMSMessageCommand(object param)
        {
            App.UiDispatcher.VerifyAccess();
            // The assertion flags a missing binding. A parameter that is not an SMSMessage skips
            // the rest.
            Logic.Assert(param != null, "Command Parameter cannot be NULL.  Suggest adding to markup: CommandParameter=\"{Binding}\"");

            var msg = param as SMSMessage;
            if (msg != null)
            {
                FormStatus = EnumFormStatus.OPERATION_INPROGRESS;

                var vm = new SendSMSMessageVM
                         {
                             ParentWindow = App.Current.MainWindow, 
                             RecipientNumbers = msg.PhoneNumber + ";", 
                             ValidationMode = EnumPropertyValidationMode.All,
                         };
                App.MbDispatcher.BeginInvoke(o => App.UiDispatcher.BeginInvoke(ShowEditSMSSendWindow, o, LoadSentSMSMessages()), vm);
            }
        }

        private void OnDeleteSMSMessageCommand(object param)
        {
            App.UiDispatcher.VerifyAccess();
            Logic.Assert(param != null, "Command Parameter cannot be NULL.  Suggest adding to markup: CommandParameter=\"{Binding}\"");

            var msg = param as SMSMessage;
            if (msg != null)
            {
                FormStatus = EnumFormStatus.OPERATION_INPROGRESS;

                var caption = StringTable.Get(SRID.String_SMSDeleteMessageTitle, "Delete SMS Message");
                var message = StringTable.Get(SRID.String_SMSDeleteMessageWarning, "The message will be permanently deleted from the SIM.  Do you want to continue?");
                // Modal confirmation that defaults to No and times out after 60 seconds; anything
                // but Yes clears the status.
                MessageBoxResult rslt = MessageBoxToast.ShowDialog(message, caption,
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, TimeSpan.FromSeconds(60));

                if (rslt == MessageBoxResult.Yes)
                {
                    DeleteSMSMessage(msg);
                }
                else
                    FormStatus = EnumFormStatus.CLEAR_MESSAGE;
            }
        }

        private void OnShowSentSMSMessagesCommand(object param)
        {
            App.UiDispatcher.VerifyAccess();
            FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
            // Same two-step hop: load on the MbDispatcher, then show on the UI thread.
            App.MbDispatcher.BeginInvoke(() => App.UiDispatcher.BeginInvoke(ShowSentMessages, LoadSentSMSMessages()));
        }

        private void ShowSentMessages(SMSMessages messages)
        {
            App.UiDispatcher.VerifyAccess();
            // The window gets clones rather than the frozen items LoadSentSMSMessages produced.
            var items = new List<SMSMessage>(messages.Items.Count);
            messages.Items.ForEach(o => items.Add((SMSMessage)o.Clone()));
            messages.Items = items;
            var sentSMSMessagesWindow = new SentSMSMessagesWindow { Owner = App.Current.MainWindow, SentSMSMessages = messages };
            sentSMSMessagesWindow.ShowDialog();
            FormStatus = EnumFormStatus.CLEAR_MESSAGE;
        }

        private void ShowEditSMSSendWindow(SendSMSMessageVM vm, SMSMessages messages)
        {
            App.UiDispatcher.VerifyAccess();

            var w = new EditSMSMessage(vm);
            vm.SentMessages = messages;
            vm.AddWindowToClose(w);
            // Blocks until the dialog closes. Whatever vm.SentMessages holds then is posted to the
            // MbDispatcher and written to the sent file.
            w.ShowDialog();

            App.MbDispatcher.BeginInvoke(SaveSentSMSMessages, vm.SentMessages);
            FormStatus = EnumFormStatus.CLEAR_MESSAGE;
        }

        #endregion

        #region Debug code

        /// <summary>
        /// Calls are compiled only in DEBUG builds; it writes an unprotected copy next to
        /// baseFilename with a ".Debug.xml" suffix, and nothing when the name is empty.
        /// </summary>
        [Conditional("DEBUG")]
        private void SaveDebugCopy(string baseFilename, SMSMessages msgs)
        {
            if (!string.IsNullOrEmpty(baseFilename))
            {
                var filename = baseFilename + ".Debug.xml";
                msgs.SaveUnProtected(filename);
            }
        }

        #endregion

        #region MesasgeIndexComparer

        /// <summary>
        ///   MesasgeIndexComparer helper class that uses the for Equal comparison (Use of LINQ Except PLINQ Except)
        /// </summary>
        private class MessageIndexComparer : IEqualityComparer<SMSMessage>
        {

            public static readonly MessageIndexComparer Instance = new MessageIndexComparer();
            /// <summary>
            /// Matching only by index lets GetMessagesFromDevice keep cached read flags for
            /// messages still on the SIM; the hash is the index itself, so equal items always hash
            /// alike.
            /// </summary>
            public bool Equals(SMSMessage x, SMSMessage y)
            {
                return x.MessageIndex == y.MessageIndex;
            }

            public int GetHashCode(SMSMessage obj)
            {
                return obj.MessageIndex;
            }
        }

        #endregion

    }
}
