/*
 * Presents the shared SMS message view model as a control by mirroring its state into read-only
 * dependency properties that the style's template binds to. Each read-only property has a coerce
 * callback that ignores the incoming value and recomputes from the view model, so the control
 * refreshes by calling CoerceValue rather than by setting values. View model property and
 * collection changes only start a short background timer. Its tick stops the timer and re-coerces
 * the mirrored properties on the dispatcher thread. Loaded subscribes to the view model and starts
 * a first sync, and Unloaded undoes each of those steps.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using iMobility.Util;
using iMobility.ViewModel;
using System.Windows.Data;
using System.Windows.Input;
using iMobility.Model;
using System.ComponentModel;
using sydeTix.Logger;
using iMobility.Resources;

namespace iMobility.UserControls
{
    /// <summary>
    /// Interaction logic for SMSClientControl.xaml
    /// </summary>
    public class SMSClientControl : UserControl
    {
        #region Fields

        #region Private Readonly

        private static readonly IAppLog _log = new AppLog("`SMS:", true);

        private static readonly SMSManagerHelper _helper = SMSManagerHelper.Instance;

        private static readonly SMSMessageVM _vm = SMSMessageVM.Instance;

        #endregion Private Readonly

        #region Dependency Properties

        /// <summary>
        /// Created only outside design mode. It fires 0.1 seconds after being started, at
        /// background priority, and its tick handler stops it, so changes that arrive before the
        /// tick are folded into a single refresh.
        /// </summary>
        private readonly DispatcherTimer _syncToVMTimer;

        /// <summary>
        /// The default value is the view model's collection instance, read when the type's static
        /// fields are initialized, so every instance of the control starts out showing that same
        /// collection.
        /// </summary>
        private static readonly DependencyPropertyKey MessagesPropertyKey =
            DependencyProperty.RegisterReadOnly("Messages", typeof(ObservableCollection<SMSMessage>),
            typeof(SMSClientControl), new UIPropertyMetadata(_vm.Messages));
        public static readonly DependencyProperty MessagesProperty = MessagesPropertyKey.DependencyProperty;

        /// <summary>
        /// The default is an empty string, but the coerce callback replaces whatever value WPF
        /// passes in, so the displayed title follows the view model once CoerceValue runs for it in
        /// OnSyncToVM.
        /// </summary>
        private static readonly DependencyPropertyKey SMSMessageTitlePropertyKey =
            DependencyProperty.RegisterReadOnly("SMSMessageTitle", typeof(string), typeof(SMSClientControl),
            new UIPropertyMetadata(string.Empty, null, CoerceSMSMessageTitle));
        public static readonly DependencyProperty SMSMessageTitleProperty = SMSMessageTitlePropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey HasUnreadSMSMessagesPropertyKey =
            DependencyProperty.RegisterReadOnly("HasUnreadSMSMessages", typeof(bool), typeof(SMSClientControl),
            new UIPropertyMetadata(false, null, CoerceHasUnreadSMSMessages));
        public static readonly DependencyProperty HasUnreadSMSMessagesProperty = HasUnreadSMSMessagesPropertyKey.DependencyProperty;

        /// <summary>
        /// The only one of these properties registered as writable. Its changes reach the view
        /// model through OnSelectedMessageChanged and, while the control is loaded, also through
        /// the two-way binding set up in OnLoaded.
        /// </summary>
        public static readonly DependencyProperty SelectedMessageProperty =
            DependencyProperty.Register("SelectedMessage", typeof(SMSMessage), typeof(SMSClientControl),
            new UIPropertyMetadata(null, new PropertyChangedCallback(OnSelectedMessageChanged)));

        private static readonly DependencyPropertyKey HasNoMessagesPropertyKey =
            DependencyProperty.RegisterReadOnly("HasNoMessages", typeof(bool), typeof(SMSClientControl),
            new UIPropertyMetadata(false, null, CoerceHasNoMessages));
        public static readonly DependencyProperty HasNoMessagesProperty = HasNoMessagesPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey IsListEnabledPropertyKey =
            DependencyProperty.RegisterReadOnly("IsListEnabled", typeof(bool), typeof(SMSClientControl),
            new UIPropertyMetadata(true, null, CoerceIsListEnabled));
        public static readonly DependencyProperty IsListEnabledProperty = IsListEnabledPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey IsDeviceSMSSendCapablePropertyKey =
            DependencyProperty.RegisterReadOnly("IsDeviceSMSSendCapable", typeof(bool), typeof(SMSClientControl),
            new UIPropertyMetadata(false, null, CoerceIsDeviceSMSSendCapable));
        public static readonly DependencyProperty IsDeviceSMSSendCapableProperty = IsDeviceSMSSendCapablePropertyKey.DependencyProperty;

        #endregion Dependency Properties
        #endregion Fields

        #region Constructor
        public SMSClientControl()
        {
            // In the designer nothing is set up, so the timer stays null and the Loaded and
            // Unloaded handlers that use it are never attached.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                InitializeComponent();
                _syncToVMTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.1), DispatcherPriority.Background, OnSyncToVM, this.Dispatcher);
                this.Loaded += OnLoaded;
                this.Unloaded += OnUnloaded;
            }
        }
        #endregion Constructor

        #region Methods
        #region Private
        /// <summary>
        /// This is not generated from markup. It only assigns placeholder content and looks up the
        /// style by key; if the key is not found, TryFindResource gives null and the control is
        /// left without that style.
        /// </summary>
        private void InitializeComponent()
        {
            // We have to do this here as well.  WPF looks for the named template that is defined
            // in the VM namespace as soon as the type is referenced (like this in the constructor) and then
            // it seems to never look again.
            this.Content = new FrameworkElement();

            // Now we can set the style
            this.Style = (Style)TryFindResource("SMSClientControlStyle");
        }
        #endregion Private

        #region SMSClientControl

        #region Public

        #region Messages
        public ObservableCollection<SMSMessage> Messages
        {
            get { return (ObservableCollection<SMSMessage>)GetValue(MessagesProperty); }
            private set { SetValue(MessagesPropertyKey, value); }
        }
        #endregion Messages

        #region SMSMessageTitle
        public string SMSMessageTitle
        {
            get { return (string)GetValue(SMSMessageTitleProperty); }
        }

        /// <summary>
        /// Ignores the base value. Once the view model is initialized, the title carries the unread
        /// and total counts: for example, 2 unread of 5 messages gives "SMS Messages (2/5)" with
        /// the fallback format. Before that, it is the plain title without counts.
        /// </summary>
        private static object CoerceSMSMessageTitle(DependencyObject d, object baseValue)
        {
            var c = (SMSClientControl)d;
            if (_vm.IsInitialized)
            {
                baseValue = string.Format(StringTable.Get(SRID.String_SMSMessageFormatTitle, "SMS Messages ({0}/{1})"),
                    _vm.UnreadMessages, _vm.Messages.Count);
            }
            else
            {
                baseValue = StringTable.Get(SRID.String_SMSMessageTitle, "SMS Messages");
            }

            return baseValue;
        }
        #endregion SMSMessageTitle

        #region HasUnreadSMSMessages
        public bool HasUnreadSMSMessages
        {
            get { return (bool)GetValue(HasUnreadSMSMessagesProperty); }
            private set { SetValue(HasUnreadSMSMessagesPropertyKey, value); }
        }

        /// <summary>
        /// Recomputed from the view model's unread count, so a count of 0 gives false and any
        /// positive count gives true.
        /// </summary>
        private static object CoerceHasUnreadSMSMessages(DependencyObject d, object baseValue)
        {
            baseValue = _vm.UnreadMessages > 0;
            return baseValue;
        }
        #endregion HasUnreadSMSMessages

        #region Selected Message
        public SMSMessage SelectedMessage
        {
            get { return (SMSMessage)GetValue(SelectedMessageProperty); }
            set { SetValue(SelectedMessageProperty, value); }
        }

        /// <summary>
        /// Static callback shared by all instances. Whichever control's SelectedMessage changes,
        /// the new value, including null, is written to the one shared view model.
        /// </summary>
        static void OnSelectedMessageChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _vm.SelectedMessage = (SMSMessage)e.NewValue;
        }
        #endregion Selected Message

        #region HasNoMessages
        public bool HasNoMessages
        {
            get { return (bool)GetValue(HasNoMessagesProperty); }
            private set { SetValue(HasNoMessagesPropertyKey, value); }
        }

        /// <summary>
        /// True only when the view model is initialized and holds no messages, so a list that has
        /// not been loaded yet does not count as having no messages.
        /// </summary>
        private static object CoerceHasNoMessages(DependencyObject d, object baseValue)
        {
            baseValue = _vm.Messages.Count <= 0 && _vm.IsInitialized;
            return baseValue;
        }
        #endregion HasNoMessages

        #region IsListEnabled
        public bool IsListEnabled
        {
            get { return (bool)GetValue(IsListEnabledProperty); }
            private set { SetValue(IsListEnabledPropertyKey, value); }
        }

        /// <summary>
        /// The list is disabled for as long as the view model reports an operation in progress.
        /// </summary>
        private static object CoerceIsListEnabled(DependencyObject d, object baseValue)
        {
            baseValue = !_vm.IsOperationInProgress;
            return baseValue;
        }
        #endregion IsListEnabled

        #region Is Device SMS Capable
        public bool IsDeviceSMSSendCapable
        {
            get { return (bool)GetValue(IsDeviceSMSSendCapableProperty); }
            private set { SetValue(IsDeviceSMSSendCapablePropertyKey, value); }
        }

        private static object CoerceIsDeviceSMSSendCapable(DependencyObject d, object baseValue)
        {
            baseValue = _vm.IsDeviceSMSSendCapable;
            return baseValue;
        }
        #endregion Is Device SMS Capable

        #region Commands (Command handler for control xaml)
        /// <summary>
        /// The command properties are static and hand back the shared view model's command objects,
        /// so markup can reference them without an instance of the control.
        /// </summary>
        public static ICommand CreateSMSMessageCommand
        {
            get { return _vm.CreateSMSMessageCommand; }
        }

        public static ICommand ReplySMSMessageCommand
        {
            get { return _vm.ReplySMSMessageCommand; }
        }

        public static ICommand DeleteSMSMessageCommand
        {
            get { return _vm.DeleteSMSMessageCommand; }
        }

        public static ICommand ShowSentSMSMessagesCommand
        {
            get { return _vm.ShowSentSMSMessagesCommand; }
        }
        #endregion Commands
        #endregion Public

        #region Event handlers (for the control)
        /// <summary>
        /// Calls Subscribe on the view model and routes both its property change and collection
        /// change events to one handler. That handler takes EventArgs so it can serve both events.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            _vm.Subscribe();

            _vm.PropertyChanged += OnVMPropertyChanged;
            _vm.Messages.CollectionChanged += OnVMPropertyChanged;

            // Since we didn't transition to the VM right away, force a first sync since we don't
            // care about the initial values of the VM when we start up.
            _syncToVMTimer.Start();

            //
            // Create simple two way bindings so we can see property changes ASAP
            //
            BindingOperations.SetBinding(this, SelectedMessageProperty, new Binding("SelectedMessage")
            {
                Source = _vm,
                Mode = BindingMode.TwoWay
            });

        }

        /// <summary>
        /// Reverses OnLoaded. Because the view model is a static shared instance, leaving these
        /// handlers attached would keep this control referenced and refreshing after it leaves the
        /// tree.
        /// </summary>
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            //Unsubscribe from VM events
            _vm.Unsubscribe();

            _vm.PropertyChanged -= OnVMPropertyChanged;
            _vm.Messages.CollectionChanged -= OnVMPropertyChanged;

            _syncToVMTimer.Stop();

            // Clear bindings
            BindingOperations.ClearBinding(this, SelectedMessageProperty);

        }

        void OnVMPropertyChanged(object sender, EventArgs e)
        {
            // Since we're getting this async event, we can incur a race condition that causes us to loop through 
            // this repeatedly somewhere by not being able to coerce the control while it's being coerced.  To
            // ensure we don't access the control at a bad time, we'll set up a timer and use it instead.
            _syncToVMTimer.Start();
        }

        /// <summary>
        /// Timer tick. Stopping the timer first makes it fire once per start; then each mirrored
        /// property is re-coerced. Messages is not re-coerced because it has no coerce callback.
        /// </summary>
        void OnSyncToVM(object sender, EventArgs e)
        {
            _syncToVMTimer.Stop();

            // Coerce all properties - the coerce method will provide the correct value
            CoerceValue(HasNoMessagesProperty);
            CoerceValue(HasUnreadSMSMessagesProperty);
            CoerceValue(IsDeviceSMSSendCapableProperty);
            CoerceValue(IsListEnabledProperty);
            CoerceValue(SMSMessageTitleProperty);
        }
        #endregion Event handlers (for the control)

        #endregion SMSClientControl
        #endregion Methods
    }
}
