/*
 * Backs a general settings page. It loads the stored UI preferences, the user's locale rights, the
 * startup policy and the skin list, lets bindings edit a pending set of values, and writes them
 * back on Save. Construction runs in three stages: commands and skins on the creating thread,
 * settings and language data on App.SdkDispatcher, then FinishInit on BaseViewModel.Dispatcher,
 * which publishes the loaded values. Edits go into _dirtySettings through SetValue, while
 * _savedSettings keeps the last loaded or saved values for comparison. Opacity edits and skin
 * choices take effect at once; everything else waits for SaveCommand.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

using System.Windows;
using System.Windows.Threading;

using iMobility.Model;
using iMobility.Resources;
using iMobility.Util;
using iMobility.View;

using sydeTix.ClientUtilitySDK;
using sydeTix.Logger;
using sydeTix.galroLor;
using sydeTix.ConnectivitySDK;
using sydeTix.Constants;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

#endregion

namespace iMobility.ViewModel
{
    internal partial class GeneralSettingsPageVM : BaseWindowViewModel
    {
        #region Member Variables

        /// <summary>
        /// Sentinel key for the extra skin entry that means no skin; SelectedSkin tests for it to
        /// clear the stored skin and turn skin selection off.
        /// </summary>
        private const string DISABLE_SKIN_SELECTION = @"<turn off skin selection>";

        /// <summary>
        /// Locale name to localized display name, resolved once when the type is first used; only
        /// these nine locales get a readable name in the language list.
        /// </summary>
        private static readonly Dictionary<string, string> _localeToDisplayLanguage = new Dictionary<string, string>
        {
            { @"en-US", StringTable.Get(SRID.Language_EnglishUnitedStates, @"English (United States)") },
            { @"fr-FR", StringTable.Get(SRID.Language_FrenchFrance,        @"French (France)")         },
            { @"de-DE", StringTable.Get(SRID.Language_GermanGermany,       @"German (Germany)")        },
            { @"ja-JP", StringTable.Get(SRID.Language_JapaneseJapan,       @"Japanese (Japan)")        },
            { @"es-ES", StringTable.Get(SRID.Language_SpanishSpain,        @"Spanish (Spain)")         },
            { @"ko-KR", StringTable.Get(SRID.Language_KoreanKorea,         @"Korean (Korea)")          },
            { @"th-TH", StringTable.Get(SRID.Language_ThaiThailand,        @"Thai (Thailand)")         },

            { @"zh-CN", StringTable.Get(SRID.Language_ChineseSimplifiedPRC,   @"Chinese (Simplified, PRC)") },
            { @"zh-TW", StringTable.Get(SRID.Language_ChineseTraditionalTaiwan, @"Chinese (Traditional, Taiwan)") },
        };

        /// <summary>
        /// Reverse of the table above, filled by the static constructor so a display name picked in
        /// the UI can be turned back into a locale on save.
        /// </summary>
        private static readonly Dictionary<string, string> _displayLanguageToLocale = new Dictionary<string, string>();

        private readonly IAppLog                _log = new AppLog(@"", true);

        private readonly IClientUtilityMgr      _clientUtilSDK = new ClientUtilityMgr();
        private readonly IConnectivityManager   _connectivitySDK = new ConnectivityManager();

        /// <summary>
        /// Pending values edited through the bound properties; FinishInit, OnDefaultCommand and
        /// OnSaveCommand each assign it from or to _savedSettings.
        /// </summary>
        private GeneralSettings                 _dirtySettings;
        /// <summary>
        /// Values as last read from UISettings or last saved; OnSaveCommand compares the startup
        /// flag against it to decide whether the SDK must be called.
        /// </summary>
        private GeneralSettings                 _savedSettings;

        /// <summary>
        /// False when App.HideWindowCompletely is set, because minimizing makes no sense for a
        /// window that is hidden entirely.
        /// </summary>
        private bool                            _isMinimizeOnConnectEnabled;

        private bool                            _isClientStartupManagedByUserEnabled;
        private bool                            _isLanguageSelectionEnabled;

        private List<string>                    _langList;
        private List<CultureInfo>               _supportedCultures;

        /// <summary>
        /// Cached on first use by ResetBackgroundOpacity so the window list is searched only until
        /// an options panel is found.
        /// </summary>
        private OptionsPanelWindow              _optionsPanelWindow;

		private List<EnumMediaType>				_supportedMediaTypes;


        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Builds the reverse language map from the forward one; the indexer is used, so a repeated
        /// display name keeps the last locale instead of throwing.
        /// </summary>
        static GeneralSettingsPageVM()
        {
            foreach (var pair in _localeToDisplayLanguage)
            {
                _displayLanguageToLocale[pair.Value] = pair.Key;
            }
        }

        /// <summary>
        /// Status stays INITIALIZING until the base FinishInit runs after the SDK-thread work has
        /// finished.
        /// </summary>
        public GeneralSettingsPageVM()
        {
            FormStatus = EnumFormStatus.INITIALIZING;

            this.InitCommands();

            this.InitSkins();

            // Settings and SDK queries run on the SDK dispatcher so the constructor returns
            // without waiting on them.
            App.SdkDispatcher.BeginInvoke( new Action( () => this.Init() ) );
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs on the SDK dispatcher; FinishInit is posted back to the UI dispatcher only after
        /// both loads are done, so bindings never see half-loaded data.
        /// </summary>
        private void Init()
        {
            this.InitGeneralSettings();
            this.InitOtherData();

            BaseViewModel.Dispatcher.BeginInvoke( new Action( () => this.FinishInit() ) );
        }

        protected override void FinishInit()
        {
            // Pending edits start equal to the loaded values, so no change is pending when the
            // page first appears.
            _dirtySettings = _savedSettings;

            // One notification for every property, because the values changed off the UI thread
            // without individual notifications.
            OnAllPropertiesChanged();

            base.FinishInit();
        }

        /// <summary>
        /// Reads stored preferences into _savedSettings only; callers must copy them into
        /// _dirtySettings and raise change notifications afterwards.
        /// </summary>
        private void InitGeneralSettings()
        {
            UISettings uiSettings       = UISettings.Instance;
            this._isMinimizeOnConnectEnabled
                                        = !App.HideWindowCompletely;
            _savedSettings.IsMinimizeOnConnect
                                        = uiSettings.MinimizeOnConnect;

            _savedSettings.IsDisplayToast
                                        = uiSettings.DisplayMessageBoxToast;

            _savedSettings.SelectedLanguage
                                        = this.GetLanguageDisplayName(uiSettings.Language);

            _savedSettings.BackgroundOpacity
                                        = uiSettings.BackgroundOpacity;

            _savedSettings.UseBackgroundTransparency
                                        = uiSettings.UseBackgroundTransparency;

            // The launchpad option can be edited only when the app has a toolbar and configuration
            // lets the user hide it.
            _savedSettings.IsShowAppLaunchpadEnabled
                                        = UIConfig.Instance.HasAppToolbar && UIConfig.Instance.IsAppToolbarEnabled.UserCanHide;

            // When not editable, the launchpad is shown exactly when a toolbar exists; e.g.
            // HasAppToolbar true with UserCanHide false gives true whatever was stored.
            _savedSettings.IsShowAppLaunchPad
                                        = _savedSettings.IsShowAppLaunchpadEnabled ? uiSettings.ShowAppLaunchPad : UIConfig.Instance.HasAppToolbar;

            // Unsubscribing first keeps a single handler even though OnDefaultCommand calls this
            // method again.
            GlassHelper.IsAeroGlassEnabledChanged -= OnIsAeroGlassEnableChanged;
            GlassHelper.IsAeroGlassEnabledChanged += OnIsAeroGlassEnableChanged;
        }

        private void InitOtherData()
        {
            if (_clientUtilSDK != null)
            {
                // Both language editing and startup editing are disabled in prelogon mode,
                // whatever policy says.
                this._isLanguageSelectionEnabled
                                        = !App.PrelogonMode && CurrentUserUtils.GetAllowUserModifyLocale();
                this._supportedCultures = CurrentUserUtils.GetSupportedCultures();

                _isClientStartupManagedByUserEnabled
                                        = !App.PrelogonMode && _clientUtilSDK.IsClientStartupManagedByUser();
                // The stored run-on-startup choice is read only when the user may change it;
                // otherwise the field keeps its existing value.
                if (_isClientStartupManagedByUserEnabled)
                {
                    _savedSettings.IsClientStartupManagedByUser
                                        = _clientUtilSDK.HasUserEnabledClientRunOnStartup();
                }

                if (_supportedCultures != null)
                {
                    // A culture is offered only if its satellite assembly exists: for an
                    // executable named iMobility.exe and culture fr-FR the check is
                    // AssemblyDir\fr-FR\iMobility.resources.dll.
                    Assembly executingAssembly  = Assembly.GetExecutingAssembly();
                    string executingAssemblyShortName
                                                = Path.GetFileNameWithoutExtension(executingAssembly.Location);
                    string resourcesDllName     = String.Format(@"{0}.resources.dll", executingAssemblyShortName);
                    // When no supported cultures are returned, _langList stays unset and
                    // LanguageList returns null.
                    _langList                   = new List<string>();

                    foreach (var culInfo in _supportedCultures)
                    {
                        string cultureFolder    = Path.Combine(App.AssemblyDir, culInfo.Name);
                        string resourcesDllPath = Path.Combine(cultureFolder, resourcesDllName);
                        if (File.Exists(resourcesDllPath))
                        {
                            // Cultures missing from the locale table appear as "Unsupported
                            // Language: <name>", which GetLanguageLocale cannot map back.
                            _langList.Add( GetLanguageDisplayName(culInfo.Name) );
                        }
                    }
                }
            }
        }

        #endregion

        #region General Settings Properties

        #region IsMinimizeOnConnect Property

        public bool IsMinimizeOnConnect
        {
            get { return _dirtySettings.IsMinimizeOnConnect; }
            // SetValue writes straight into the pending settings and raises the named change;
            // nothing reaches UISettings until Save.
            set { SetValue(ref _dirtySettings.IsMinimizeOnConnect, value, @"IsMinimizeOnConnect"); }
        }

        public bool IsMinimizeOnConnectEnabled
        {
            get { return _isMinimizeOnConnectEnabled; }
            set { SetValue(ref _isMinimizeOnConnectEnabled, value, @"IsShowMinimizeOnConnect"); }
        }

        #endregion

        #region IsShowAppLaunchPad Property

        public bool IsShowAppLaunchPad
        {
            get { return _dirtySettings.IsShowAppLaunchPad; }
            // Ignored on save unless IsShowAppLaunchpadEnabled is true.
            set { SetValue(ref _dirtySettings.IsShowAppLaunchPad, value, @"IsShowAppLaunchPad"); }
        }

        public bool IsShowAppLaunchpadEnabled
        {
            get { return _dirtySettings.IsShowAppLaunchpadEnabled; }
            set { SetValue(ref _dirtySettings.IsShowAppLaunchpadEnabled, value, @"IsShowAppLaunchpadEnabled"); }
        }

        #endregion

        #region IsDisplayToast Property

        public bool IsDisplayToast
        {
            get { return _dirtySettings.IsDisplayToast; }
            set { SetValue(ref _dirtySettings.IsDisplayToast, value, @"IsDisplayToast"); }
        }
        #endregion

        #region IsClientStartupManagedByUser Property

        public bool IsClientStartupManagedByUser
        {
            get { return _dirtySettings.IsClientStartupManagedByUser; }
            // Sent to the SDK on save only when editing is enabled and the value differs from the
            // saved one.
            set { SetValue(ref _dirtySettings.IsClientStartupManagedByUser, value, @"IsClientStartupManagedByUser"); }
        }

        public bool IsClientStartupManagedByUserEnabled
        {
            get { return _isClientStartupManagedByUserEnabled; }
            set { SetValue(ref _isClientStartupManagedByUserEnabled, value, @"IsClientStartupManagedByUserEnabled"); }
        }

        #endregion

        #region UseBackgroundTransparency property

        public bool UseBackgroundTransparency {
            get { return _dirtySettings.UseBackgroundTransparency; }
            set
            {
                // Previewed at once: the application background is updated as soon as the flag
                // actually changes, before Save.
                bool isChanged = SetValue(ref _dirtySettings.UseBackgroundTransparency, value, @"UseBackgroundTransparency");
                if (isChanged) 
                    ResetBackgroundOpacity();
            }
        }

        #endregion

        #region BackgroundOpacity property

        public double BackgroundOpacity
        {
            get { return _dirtySettings.BackgroundOpacity; }
            set
            {
                // Both names are raised because BackgroundTransparency is derived from this value.
                bool isChanged = SetValue( ref _dirtySettings.BackgroundOpacity, value, 
                                            @"BackgroundOpacity", @"BackgroundTransparency");
                // An unchanged value skips the preview, so repeated identical slider values do not
                // touch the windows.
                if( isChanged )
                    ResetBackgroundOpacity();
            }
        }
        
        /// <summary>
        /// Complement of opacity for the transparency slider; e.g. setting 0.25 stores opacity 0.75
        /// and so also triggers the preview.
        /// </summary>
        public double BackgroundTransparency
        {
            get { return 1 - BackgroundOpacity; }
            set { BackgroundOpacity = 1 - value; }
        }
        
        public bool AllowBackgroundTransparency
        {
            get { return App.AllowBackgroundTransparency; }
        }
        #endregion

        #region Language Property

        public bool IsLanguageSelectionEnabled
        {
            get {return this._isLanguageSelectionEnabled; }
        }

        public IList<string> LanguageList
        {
            get { return this._langList; }
        }

        public string SelectedLanguage
        {
            // Holds a display name, not a locale; OnSaveCommand converts it back through
            // _displayLanguageToLocale.
            get { return this._dirtySettings.SelectedLanguage; }
            set
            {
                SetValue( ref this._dirtySettings.SelectedLanguage, value, @"SelectedLanguage");
            }
        }
        #endregion

        #endregion

        #region Skin Properties

        private readonly List<UISkinMap> _skins = new List<UISkinMap>();

        private UISkinMap _selectedSkin;

        /// <summary>
        /// Builds the skin list from the app's skin mapping, then appends the sentinel entry so it
        /// is always present, last, even when no mapping exists.
        /// </summary>
        private void InitSkins()
        {
            UISkinDictionary skins = App.AppSkin.SkinMapping;
            UISkinMap noSkin = new UISkinMap { Key=DISABLE_SKIN_SELECTION };
            
            if (skins != null)
            {
                _skins.AddRange( skins.Items );

                // Find the selected Skin
                string selectedSkin = UISettings.Instance.Skin;
                if (!string.IsNullOrEmpty(selectedSkin))
                {
                    // Stored skin is matched against Key ignoring case; with no match or no stored
                    // skin the sentinel becomes the selection.
                    _selectedSkin = _skins.Find( o => selectedSkin.Equals(o.Key, StringComparison.OrdinalIgnoreCase) );
                }
            }
            _skins.Add( noSkin );

            _selectedSkin = _selectedSkin ?? noSkin;
        }

        public List<UISkinMap> Skins
        {
            get { return _skins; }
        }

        public UISkinMap SelectedSkin
        {
            get
            {
                // This getter reads the live UISettings rather than the cached selection. The
                // comparison is made on Value, and a stored skin matching no entry falls back to
                // the sentinel.
                return this._skins.Find(o => o.Key != DISABLE_SKIN_SELECTION && String.Equals(o.Value, UISettings.Instance.Skin, StringComparison.OrdinalIgnoreCase))
                       ?? this._skins.Find(o => o.Key == DISABLE_SKIN_SELECTION);
            }
            // The choice is written to UISettings at once, outside the pending settings, then the
            // user is asked whether to apply it.
            set
            {
                if (value.Key == DISABLE_SKIN_SELECTION)
                {
                    UISettings.Instance.Skin = null;
                    
                    // Disable the skin selection capability
                    UISettings.Instance.IsSkinSelectionEnabled = false;
                }
                else
                {
                    UISettings.Instance.Skin = value.Value;

                    // Enable the skin selection capability
                    UISettings.Instance.IsSkinSelectionEnabled = true;
                }

                // Answering Yes saves all pending settings and reloads the main window so the new
                // skin is used; No leaves the choice in UISettings for later.
                Action<MessageBoxResult> queryRestartWindow = (o) =>
                    {
                        if (o == MessageBoxResult.Yes)
                        {
                            this.OnSaveCommand();
                            BaseViewModel.Dispatcher.BeginInvoke(new Action(App.Current.ReloadMainWindow));
                        }
                    };

                MessageBoxToast.Show( @"Would you like to apply the skin change now?", 
                                      @"Skin updated", 
                                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, null, false, queryRestartWindow);
            }
        }

        public bool IsSkinSelectionEnabled
        {
            get { return UISettings.Instance.IsSkinSelectionEnabled; }
        }
        #endregion

        #region Button Commands

        private void InitCommands()
        {
            this.DefaultCommand = new RelayCommand( o => this.OnDefaultCommand());
            this.SaveCommand    = new RelayCommand( o => this.OnSaveCommand());
        }

        public RelayCommand DefaultCommand       { get; private set; }
        public RelayCommand SaveCommand          { get; private set; }

        /// <summary>
        /// Stores the pending settings: the display preferences in UISettings (the language too
        /// when it changed) and, where the user manages it, run-on-startup through the SDK.
        /// </summary>
        private void OnSaveCommand()
        {
            // Saves the values pending in this page; a language that does not map back to a locale
            // leaves the stored language unchanged.
            UISettings uiSettings = UISettings.Instance;
            string locale = GetLanguageLocale(_dirtySettings.SelectedLanguage);
            // Example: a pending "Unsupported Language: it-IT" yields a null locale, so
            // languageChanged is false and Save is told no language change occurred.
            bool languageChanged = !string.IsNullOrEmpty(locale) && locale != uiSettings.Language;

            uiSettings.MinimizeOnConnect = _dirtySettings.IsMinimizeOnConnect;
            uiSettings.DisplayMessageBoxToast = _dirtySettings.IsDisplayToast;
            uiSettings.UseBackgroundTransparency = _dirtySettings.UseBackgroundTransparency;
            uiSettings.BackgroundOpacity = _dirtySettings.BackgroundOpacity;
            // The stored launchpad preference is changed only when the user is allowed to hide the
            // toolbar.
            if (_dirtySettings.IsShowAppLaunchpadEnabled)
            {
                uiSettings.ShowAppLaunchPad = _dirtySettings.IsShowAppLaunchPad;
            }
            if (languageChanged)
            {
                uiSettings.Language = locale;
            }
            // Every display value is assigned before this single Save, which is told whether the
            // language changed.
            uiSettings.Save(languageChanged);

            if (_isClientStartupManagedByUserEnabled && _dirtySettings.IsClientStartupManagedByUser != _savedSettings.IsClientStartupManagedByUser)
            {
                // The value is taken into a local so the queued SDK call uses the choice made at
                // save time.
                bool runOnStartup = _dirtySettings.IsClientStartupManagedByUser;
                App.SdkDispatcher.BeginInvoke(() => _clientUtilSDK.SaveUserPrefClientRunOnStartup(runOnStartup));
            }
            // Later saves compare against these values, so an unchanged startup flag is not sent
            // again.
            _savedSettings = _dirtySettings;
        }

        /// <summary>
        /// To restore the default values
        /// </summary>
        private void OnDefaultCommand()
        {
            // Reloads stored values rather than fixed defaults, discarding any pending edits.
            this.InitGeneralSettings();
            _dirtySettings = _savedSettings;
            OnAllPropertiesChanged();
        }
        #endregion

        #region Component Methods

        protected override void CleanUp()
        {
            Dispose();
        }

        /// <summary>
        /// Removes the handler from the static GlassHelper event, which would otherwise keep this
        /// instance reachable after disposal.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            GlassHelper.IsAeroGlassEnabledChanged -= OnIsAeroGlassEnableChanged;
        }

        /// <summary>
        /// ResetAeroGlassIndex may change the stored opacity settings, so they are re-read and
        /// pushed through the setters, which raise notifications and refresh the previewed
        /// background.
        /// </summary>
        private void OnIsAeroGlassEnableChanged(bool isEnabled)
        {
            UISettings uiSettings = UISettings.Instance;
            uiSettings.ResetAeroGlassIndex();

            // Update the UI bindings associated with the background opacity and transparency
            this._savedSettings.BackgroundOpacity       = uiSettings.BackgroundOpacity;
            this._savedSettings.UseBackgroundTransparency
                                                        = uiSettings.UseBackgroundTransparency;

            this.BackgroundOpacity                      = this._savedSettings.BackgroundOpacity;
            this.UseBackgroundTransparency              = this._savedSettings.UseBackgroundTransparency;
        }
        #endregion

        #region Misc Methods
        
        /// <summary>
        /// Unknown locales produce a visible placeholder rather than failing, so the list still
        /// shows every culture whose resources exist.
        /// </summary>
        private string GetLanguageDisplayName(string culInfo)
        {
            string displayName;

            if (!_localeToDisplayLanguage.TryGetValue(culInfo, out displayName))
            {
                return "Unsupported Language: " + culInfo;
            }

            return displayName;
        }

        /// <summary>
        /// Returns null when the name is not in the table, which OnSaveCommand treats as no
        /// language change.
        /// </summary>
        private string GetLanguageLocale(string selLangDisplayName)
        {
            string locale;
            return !_displayLanguageToLocale.TryGetValue(selLangDisplayName, out locale) ? null : locale;
        }

        /// <summary>
        /// Applies the current background opacity to the application and
        /// to the open options panel window.
        /// </summary>
        private void ResetBackgroundOpacity()
        {
            // Applies the pending values, not the saved ones, so the preview follows the sliders
            // before Save.
            App.SetBackgroundOpacity( _dirtySettings.UseBackgroundTransparency, _dirtySettings.BackgroundOpacity );

            if( null == this._optionsPanelWindow )
            {
                WindowCollection windowCollecton 
                                        = App.Current.Windows;
                if( null != windowCollecton )
                {
                    // Takes the first open OptionsPanelWindow; if none is open, the cache stays
                    // null and the search repeats on the next call.
                    foreach( Window window in windowCollecton )
                    {
                        this._optionsPanelWindow = window as OptionsPanelWindow;
                        if( null != this._optionsPanelWindow )
                            break;
                    }
                }
            }

            if (null != this._optionsPanelWindow)
            {
                this._optionsPanelWindow.ResetBackgroundOpacity(App.MainWindowBackgroundOpacity);
            }
        }
        #endregion

        #region Additional Methods
        /// <summary>
        /// Asks the device cache for the supported media list only while no list is held, then
        /// answers from it; a failed query leaves the list null and gives false.
        /// </summary>
        bool IsSupportedMediaType( sydeTix.Constants.EnumMediaType media )
        {
			bool result = false;

			// ------------------------------------------
			// Query the supported media list
			// ------------------------------------------
			if (_supportedMediaTypes == null)
				SdkCache.Device.GetSupportedMediaList( out _supportedMediaTypes );
			
			// Did we succeed?
			if (_supportedMediaTypes != null && _supportedMediaTypes.Contains(media))
				result = true;			

            return result;

        }
        #endregion

        #region restart window query helper

        /// <summary>
        /// Dispatch another message to startQuery after OptionsPanelWindow is closed
        /// </summary>
        private static void QueryRestartWindowOnLanguageChange(object sender, EventArgs e)
        {
            // Unsubscribes itself first so the prompt is scheduled only once per subscription.
            MainWindowViewModel.Instance.IsOptionsPanelOpenChanged -= QueryRestartWindowOnLanguageChange;

            // A zero-interval timer at Background priority runs the prompt after the UI dispatcher
            // has finished its pending higher-priority work.
            new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.Background, OnQueryRestartWindowOnLanguageChange_Tick, App.UiDispatcher).Start();
        }

        /// <summary>
        /// respond to the dispatched message to startQuery.
        /// <param name="sender">the dispatcher timer instance.</param>
        /// </summary>
        private static void OnQueryRestartWindowOnLanguageChange_Tick(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();

            // Stopping the timer first makes the tick run once; Yes queues App.RestartApp on the
            // UI dispatcher so the restart happens after the toast callback returns.
            Action<MessageBoxResult> queryRestartWindow = (o) =>
                {
                    if (o == MessageBoxResult.Yes)
                    {
                        BaseViewModel.Dispatcher.BeginInvoke(new Action(App.RestartApp));
                    }
                };

            MessageBoxToast.Show(StringTable.Get(SRID.Language_ChangedMessage, @"Would you like to apply the language now? \nThis window will close and the application will restart."),
                                 StringTable.Get(SRID.Language_ChangedTitle, @"Language updated"),
                                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, null, false, queryRestartWindow);
        }
        #endregion
    }
}
