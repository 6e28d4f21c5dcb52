/*
 * Keeps the user's UI preferences in the current user's registry hive and exposes them through one
 * shared instance. Most properties go straight to the registry on every get or set, through typed
 * helpers that store each value as a string and fall back to a default when the value is missing
 * or cannot be parsed. A few settings, including background transparency and opacity, are held in
 * memory instead: Load fills them, callers change them, and Save writes them back. Transparency
 * and opacity keep one slot per glass state, and the active slot follows GlassHelper's current
 * state. The constructor moves an older single opacity value into that per-state layout before any
 * Load can run.
 */
using System;
using System.Globalization;
using System.ServiceModel;
using System.Windows;
using sydeTix;
using sydeTix.ClientUtilitySDK;
using sydeTix.Constants;
using sydeTix.Logger;
using galroLor = sydeTix.galroLor;
using Microsoft.Win32;
using System.Windows.Threading;
using sydeTix.ConfigMgr;
using System.Diagnostics;

namespace iMobility.Util
{
    /// <summary>
    /// The base class supplies OnPropertyChanged. Only IsSkinSelectionEnabled raises it, so
    /// bindings to the other properties here are not refreshed when they change.
    /// </summary>
    class UISettings : sydeTix.Presentation.ComponentModel.BaseNotifyPropertyChanged
    {
        /// <summary>
        /// Static initializers run in textual order, so _log exists before _instance's constructor
        /// runs MigrateOpacitySetting, which can log. Moving this field below _instance would leave
        /// it null during that call.
        /// </summary>
        private static readonly AppLog _log = new AppLog(String.Empty, true);
        /// <summary>
        /// Created once when the type is first used. The constructor is private, so every caller
        /// shares this object and its in-memory values.
        /// </summary>
        private static readonly UISettings _instance = new UISettings();
        private static readonly IClientUtilityMgr _utilityMgr = new ClientUtilityMgr();

        public const string DEF_LANGUAGE = "en-US";

        #region registry

        /// <summary>
        /// These are subkeys under HKEY_CURRENT_USER. The Preferences key holds most values, while
        /// each glass-state key holds its own transparency and opacity pair.
        /// </summary>
        private const string CurrentUser_iMobilityRegistryPath = @"Software\OM\iMobility";
        private const string CurrentUser_iMobilityPreferences = @"Software\OM\iMobility\Preferences";
        private const string CurrentUser_AeroGlassEnabledPref = @"Software\OM\iMobility\Preferences\AeroGlassEnabled";
        private const string CurrentUser_AeroGlassDisabledPref = @"Software\OM\iMobility\Preferences\AeroGlassDisabled@";
        private const string CurrentUser_BrowserWindowPrefs = @"Software\OM\iMobility\Preferences\BrowserWindow";
        private const string CurrentUser_DialPrefs = @"Software\OM\iMobility\Preferences\Dial";
        private const string CurrentUser_DebugPrefs = @"Software\OM\iMobility\Preferences\Debug";

        private const string KEY_MINIMIZE_ON_CONNECT = "MinimizeOnConnect";
        private const string KEY_DISPLAY_MESSAGEBOX_TOAST = "DisplayMessageBoxToast";
        private const string KEY_USE_BACKGROUND_TRANSPARENCY = "UseBackgroundTransparency";
        /// <summary>
        /// A single legacy opacity value was stored under Preferences with this name. The same name
        /// is now used under each glass-state key.
        /// </summary>
        private const string KEY_BACKGROUND_OPACITY = "BackgroundOpacity";
        private const string KEY_LANGUAGE = "Language";
        private const string KEY_DEFAULT_LANGUAGE = "DefaultLanguage";
        private const string KEY_GATEWAY = "Gateway";
        private const string KEY_SELECTEDVIEW = "SelectedView";
        private const string KEY_ISRSSEXPANDED = "IsRSSExpanded";
        private const string KEY_ISSEARCHEXPANDED = "IsSearchExpanded";
        private const string KEY_ISSMSEXPANDED = "IsSMSExpanded";
        /// <summary>
        /// This key and the restart-flags, launch-once and minimize-once keys are removed together
        /// by ClearShutdownForUpdateValues.
        /// </summary>
        private const string KEY_SHUTDOWN_FOR_UPDATE = "ShutdownForUpdate";
        private const string KEY_RESTART_FLAGS = "RestartFlags";

        private const string KEY_LAUNCH_UI_ONCE_ON_STARTUP = "LaunchUIOnceOnStartup";
        private const string KEY_MINIMIZE_ONCE_ON_STARTUP = "MinimizeOnceOnStartup";

        private const string KEY_SHOW_APP_LAUNCHPAD = "ShowAppLaunchPad";

        private const string KEY_CONNECTIONHISTORY_COLUMNS = "ConnectionHistoryColumns";

        private const string KEY_SELECTED_USAGELIMIT = "SelectedUsageLimit";

        private const string KEY_TUTORIAL_SHOWN = "TutorialShown";

        private const string KEY_SELECTED_COUNTRY = "SelectedCountry";
        private const string KEY_SELECTED_REGION = "SelectedRegion";
        private const string KEY_SELECTED_CITY = "SelectedCity";

        private const string KEY_WINDOW_HEIGHT = "WindowHeight";
        private const string KEY_WINDOW_WIDTH = "WindowWidth";
        private const string KEY_WINDOW_STATE = "WindowState";

        private const string KEY_ScriptErrorsSuppressed = "ScriptErrorsSuppressed";
        private const string KEY_GoGoScriptErrorsSuppressed = "GoGoScriptErrorsSuppressed";

        #endregion registry

        /// <summary>
        /// Selects the slot in the two arrays below: 1 while glass is enabled, 0 otherwise. Only
        /// ResetAeroGlassIndex changes it.
        /// </summary>
        private int _aeroGlassIndex;

        // Index: 0 = AeroGlassDisabled, 1 = AeroGlassEnabled
        private readonly bool[] _useBackgroundTransparency = new bool[2];
        private readonly double[] _backgroundOpacity = new double[2];

        /// <summary>
        /// The order matters. The index is set first so the accessors pick the right slot, and
        /// migration runs before any Load so Load reads the moved value. The handler ignores its
        /// argument and re-reads GlassHelper, keeping the index in step with later changes.
        /// </summary>
        private UISettings()
        {
            ResetAeroGlassIndex();
            MigrateOpacitySetting();
            GlassHelper.IsAeroGlassEnabledChanged += new System.Action<bool>(isEnabled => ResetAeroGlassIndex());
        }

        public static UISettings Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// This property and the next three are plain in-memory values that reach the registry only
        /// through Save. Load fills the others from the registry, while Language comes from the
        /// user locale.
        /// </summary>
        public bool MinimizeOnConnect { get; set; }

        public bool DisplayMessageBoxToast { get; set; }

        public string Language { get; set; }

        public bool ShowAppLaunchPad { get; set; }

        /// <summary>
        /// Reads and writes only the slot for the current glass state. For example, with glass
        /// enabled a set changes index 1; after a switch to disabled the getter returns index 0's
        /// value. Nothing is stored until Save.
        /// </summary>
        public bool UseBackgroundTransparency
        {
            get
            {
                return _useBackgroundTransparency[_aeroGlassIndex];
            }
            set
            {
                _useBackgroundTransparency[_aeroGlassIndex] = value;
            }
        }

        /// <summary>
        /// Per-state like UseBackgroundTransparency. Load defaults both slots to 1 when no value is
        /// stored.
        /// </summary>
        public double BackgroundOpacity
        {
            get
            {
                return _backgroundOpacity[_aeroGlassIndex];
            }
            set
            {
                _backgroundOpacity[_aeroGlassIndex] = value;
            }
        }

        /// <summary>
        /// From here on, each property opens the registry key afresh on every access, so these need
        /// no Load or Save.
        /// </summary>
        public string Gateway
        {
            get { return GetString(CurrentUser_iMobilityPreferences, KEY_GATEWAY, String.Empty); }
            set { SetString(CurrentUser_iMobilityPreferences, KEY_GATEWAY, value); }
        }

        public EnumClientView SelectedView
        {
            // A missing or unparseable stored name yields EnumClientView.Networks.
            get { return GetEnum(CurrentUser_iMobilityPreferences, KEY_SELECTEDVIEW, EnumClientView.Networks); }
            set { SetEnum(CurrentUser_iMobilityPreferences, KEY_SELECTEDVIEW, value); }
        }

        public bool IsRSSExpanded
        {
            get { return GetBool(CurrentUser_iMobilityPreferences, KEY_ISRSSEXPANDED); }
            set { SetBool(CurrentUser_iMobilityPreferences, KEY_ISRSSEXPANDED, value); }
        }

        public bool IsSearchExpanded
        {
            get { return GetBool(CurrentUser_iMobilityPreferences, KEY_ISSEARCHEXPANDED); }
            set { SetBool(CurrentUser_iMobilityPreferences, KEY_ISSEARCHEXPANDED, value); }
        }

        public bool IsSMSExpanded
        {
            get { return GetBool(CurrentUser_iMobilityPreferences, KEY_ISSMSEXPANDED); }
            set { SetBool(CurrentUser_iMobilityPreferences, KEY_ISSMSEXPANDED, value); }
        }

        public bool ShutdownForUpdate
        {
            get { return GetBool(CurrentUser_iMobilityPreferences, KEY_SHUTDOWN_FOR_UPDATE); }
            set { SetBool(CurrentUser_iMobilityPreferences, KEY_SHUTDOWN_FOR_UPDATE, value); }
        }

        /// <summary>
        /// Returns null when absent. Assigning null leaves the old value in place:
        /// RegistryKey.SetValue throws ArgumentNullException, which SetValue below swallows as an
        /// ArgumentException. ClearShutdownForUpdateValues removes it instead.
        /// </summary>
        public string RestartFlags
        {
            get { return GetString(CurrentUser_iMobilityPreferences, KEY_RESTART_FLAGS, null); }
            set { SetString(CurrentUser_iMobilityPreferences, KEY_RESTART_FLAGS, value); }
        }

        public bool LaunchUIOnceOnStartup
        {
            get { return GetBool(CurrentUser_iMobilityPreferences, KEY_LAUNCH_UI_ONCE_ON_STARTUP); }
            set { SetBool(CurrentUser_iMobilityPreferences, KEY_LAUNCH_UI_ONCE_ON_STARTUP, value); }
        }

        public bool MinimizeOnceOnStartup
        {
            get { return GetBool(CurrentUser_iMobilityPreferences, KEY_MINIMIZE_ONCE_ON_STARTUP); }
            set { SetBool(CurrentUser_iMobilityPreferences, KEY_MINIMIZE_ONCE_ON_STARTUP, value); }
        }

        public string TutorialShown
        {
            get { return GetString(CurrentUser_iMobilityPreferences, KEY_TUTORIAL_SHOWN, null); } 
            set { SetString(CurrentUser_iMobilityPreferences, KEY_TUTORIAL_SHOWN, value); }
        }

        public string ConnectionHistoryColumns
        {
            get { return GetString(CurrentUser_iMobilityPreferences, KEY_CONNECTIONHISTORY_COLUMNS, null); }
            set { SetString(CurrentUser_iMobilityPreferences, KEY_CONNECTIONHISTORY_COLUMNS, value); }
        }

        public EnumUsageDataSource SelectedUsageLimit
        {
            get { return GetEnum(CurrentUser_iMobilityPreferences, KEY_SELECTED_USAGELIMIT, EnumUsageDataSource.Unknown); }
            set { SetEnum(CurrentUser_iMobilityPreferences, KEY_SELECTED_USAGELIMIT, value); }
        }

        /// <summary>
        /// The 600 by 800 defaults apply only when the value is missing or cannot be parsed.
        /// </summary>
        public double BrowserWindowHeight
        {
            get { return GetDouble(CurrentUser_BrowserWindowPrefs, KEY_WINDOW_HEIGHT, 600); }
            set { SetDouble(CurrentUser_BrowserWindowPrefs, KEY_WINDOW_HEIGHT, value); }
        }

        public double BrowserWindowWidth
        {
            get { return GetDouble(CurrentUser_BrowserWindowPrefs, KEY_WINDOW_WIDTH, 800); }
            set { SetDouble(CurrentUser_BrowserWindowPrefs, KEY_WINDOW_WIDTH, value); }
        }

        public WindowState BrowserWindowState
        {
            get { return GetEnum(CurrentUser_BrowserWindowPrefs, KEY_WINDOW_STATE, WindowState.Normal); }
            set { SetEnum(CurrentUser_BrowserWindowPrefs, KEY_WINDOW_STATE, value); }
        }

        public bool ScriptErrorsSuppressed
        {
            get { return GetBool(CurrentUser_BrowserWindowPrefs, KEY_ScriptErrorsSuppressed, false); }
            set { SetBool(CurrentUser_BrowserWindowPrefs, KEY_ScriptErrorsSuppressed, value); }
        }

        /// <summary>
        /// Unlike ScriptErrorsSuppressed, this one defaults to true when unset.
        /// </summary>
        public bool GoGoScriptErrorsSuppressed
        {
            get { return GetBool(CurrentUser_BrowserWindowPrefs, KEY_GoGoScriptErrorsSuppressed, true); }
            set { SetBool(CurrentUser_BrowserWindowPrefs, KEY_GoGoScriptErrorsSuppressed, value); }
        }

        public string SelectedCountry
        {
            get { return GetString(CurrentUser_DialPrefs, KEY_SELECTED_COUNTRY, null); }
            set { SetString(CurrentUser_DialPrefs, KEY_SELECTED_COUNTRY, value); }
        }

        public string SelectedRegion
        {
            get { return GetString(CurrentUser_DialPrefs, KEY_SELECTED_REGION, null); }
            set { SetString(CurrentUser_DialPrefs, KEY_SELECTED_REGION, value); }
        }

        public string SelectedCity
        {
            get { return GetString(CurrentUser_DialPrefs, KEY_SELECTED_CITY, null); }
            set { SetString(CurrentUser_DialPrefs, KEY_SELECTED_CITY, value); }
        }

        public string Skin
        {
            get { return GetString(CurrentUser_iMobilityPreferences, "Skin", null); }
            set { SetString(CurrentUser_iMobilityPreferences, "Skin", value); }
        }

        public bool IsSkinSelectionEnabled
        {
            get { return GetBool(CurrentUser_iMobilityPreferences, "IsSkinSelectionEnabled"); }
            set { SetBool(CurrentUser_iMobilityPreferences, "IsSkinSelectionEnabled", value); OnPropertyChanged("IsSkinSelectionEnabled"); }
        }

        /// <summary>
        /// Properties from here down live under the Debug subkey.
        /// </summary>
        public bool NoRestart
        {
            get { return GetBool(CurrentUser_DebugPrefs, "NoRestart"); }
            set { SetBool(CurrentUser_DebugPrefs, "NoRestart", value); }
        }

        public string BrowserLoginURL
        {
            get {return GetString(CurrentUser_DebugPrefs, "BrowserLoginURL", null);}
            set {SetString(CurrentUser_DebugPrefs, "BrowserLoginURL", value);}
        }

        public ViewModel.EnumTest TestMode
        {
            // Falls back to MBSimulator when nothing, or an unparseable name, is stored.
            get { return GetEnum(CurrentUser_DebugPrefs, "TestMode", ViewModel.EnumTest.MBSimulator); }
            set { SetEnum(CurrentUser_DebugPrefs, "TestMode", value); }
        }

        public string TestAccount
        {
            get { return GetString(CurrentUser_DebugPrefs, "Account", null); }
            set { SetString(CurrentUser_DebugPrefs, "Account", value); }
        }

        public string TestEPCmd
        {
            get { return GetString(CurrentUser_DebugPrefs, "EPCmd", null); }
            set { SetString(CurrentUser_DebugPrefs, "EPCmd", value); }
        }

        public string TestConfigUpdate
        {
            // When unset, the getter returns both file names as one space-separated string.
            get { return GetString(CurrentUser_DebugPrefs, "ConfigUpdate", "UIConfig.xml Profile.xml"); }
            set { SetString(CurrentUser_DebugPrefs, "ConfigUpdate", value); }
        }

        public string TestHelp
        {
            get { return GetString(CurrentUser_DebugPrefs, "Help", null); }
            set { SetString(CurrentUser_DebugPrefs, "Help", value); }
        }

        /// <summary>
        /// Public so callers can resync by hand. It is also wired to GlassHelper's change event in
        /// the constructor.
        /// </summary>
        public void ResetAeroGlassIndex()
        {
            _aeroGlassIndex = GlassHelper.IsAeroGlassEnabled ? 1 : 0;
        }

        #region CurrentUser — Utility functions

        /// <summary>
        /// Turns commas into dots, then parses with invariant rules where the dot is the decimal
        /// point, so "0,75" becomes "0.75" and yields 0.75. This lets values written by SetDouble
        /// under a culture with a comma decimal separator read back correctly. A null input throws
        /// from Replace, which GetDouble catches.
        /// </summary>
        private static bool Str2Double(string stringValue, out double doubleValue)
        {
            stringValue = stringValue.Replace(',', '.');
            return double.TryParse(stringValue,
                                    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                    NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
                                    NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                                    NumberFormatInfo.InvariantInfo,
                                    out doubleValue);
        }

        /// <summary>
        /// Opens the subkey read-only, with the root defaulting to HKEY_CURRENT_USER. A missing
        /// subkey or value yields defaultValue, and so does an ArgumentException from the read. Any
        /// other exception is logged and the default is returned.
        /// </summary>
        private static object GetValue(string subKey, string name, object defaultValue, RegistryKey rootRegistry)
        {
            object retVal = defaultValue;
            rootRegistry = rootRegistry ?? Registry.CurrentUser;

            try
            {
                RegistryKey subRegKey = rootRegistry.OpenSubKey(subKey);
                if (subRegKey != null)
                {
                    try
                    {
                        retVal = subRegKey.GetValue(name, defaultValue);
                    }
                    catch (ArgumentException)
                    {
                        retVal = defaultValue;
                    }
                    subRegKey.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Opens the subkey for writing and creates it, along with missing parents, when absent. An
        /// ArgumentException from the write, including ArgumentNullException for a null value, is
        /// dropped without logging. Other failures are logged and never thrown to the caller.
        /// </summary>
        private static void SetValue(string subKey, string name, object value, RegistryKey rootRegistry)
        {
            rootRegistry = rootRegistry ?? Registry.CurrentUser;

            try
            {
                RegistryKey subRegKey = rootRegistry.OpenSubKey(subKey, true);
                if (subRegKey == null)
                {
                    subRegKey = rootRegistry.CreateSubKey(subKey);
                }
                if (subRegKey != null)
                {
                    try
                    {
                        subRegKey.SetValue(name, value);
                    }
                    catch (ArgumentException)
                    { }
                    subRegKey.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// RegistryKey.DeleteValue(name) throws ArgumentException when the value does not exist, so
        /// deleting an absent value logs an error but changes nothing. A missing subkey is skipped
        /// silently.
        /// </summary>
        private static void DeleteValue(string subKey, string name, RegistryKey rootRegistry = null)
        {
            rootRegistry = rootRegistry ?? Registry.CurrentUser;

            try
            {
                RegistryKey subRegKey = rootRegistry.OpenSubKey(subKey, true);
                if (subRegKey != null)
                {
                    try
                    {
                        subRegKey.DeleteValue(name);
                    }
                    catch (ArgumentException ex)
                    {
                        _log.Error(ex);
                    }
                    subRegKey.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Passes the default as a string so that a missing value goes through the same parse path.
        /// For example, a missing height returns "600", which parses to 600. A non-string registry
        /// value fails the cast; the failure is logged and the default returned.
        /// </summary>
        private static double GetDouble(string subKey, string name, double defaultValue, RegistryKey rootRegistry = null)
        {
            double retVal;
            try
            {
                string strVal = (string)GetValue(subKey, name, defaultValue.ToString(), rootRegistry);
                if (!Str2Double(strVal, out retVal))
                {
                    retVal = defaultValue;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                retVal = defaultValue;
            }
            return retVal;
        }

        /// <summary>
        /// SetBool stores "True" or "False". Boolean.TryParse accepts these in any case and with
        /// surrounding whitespace, and anything else gives the default.
        /// </summary>
        private static bool GetBool(string subKey, string name, bool defaultValue = false, RegistryKey rootRegistry = null)
        {
            bool retVal;
            try
            {
                string strVal = (string)GetValue(subKey, name, defaultValue.ToString(), rootRegistry);
                if (!Boolean.TryParse(strVal, out retVal))
                {
                    retVal = defaultValue;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                retVal = defaultValue;
            }
            return retVal;
        }

        /// <summary>
        /// Same pattern as GetDouble but uses Int32.TryParse under the current culture, so "12"
        /// gives 12 while "12.5" falls back to the default.
        /// </summary>
        private static int GetInt(string subKey, string name, int defaultValue, RegistryKey rootRegistry = null)
        {
            int retVal;
            try
            {
                string strVal = (string)GetValue(subKey, name, defaultValue.ToString(), rootRegistry);
                if (!Int32.TryParse(strVal, out retVal))
                {
                    retVal = defaultValue;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                retVal = defaultValue;
            }
            return retVal;
        }

        /// <summary>
        /// The enum is stored by name. A missing value, or a name that galroLor.EnumUtil.TryParse
        /// rejects, yields defaultValue.
        /// </summary>
        private static T GetEnum<T>(string subKey, string name, T defaultValue, RegistryKey rootRegistry = null) where T : struct
        {
            T retVal;
            try
            {
                string strVal = (string)GetValue(subKey, name, defaultValue.ToString(), rootRegistry);
                if (!galroLor.EnumUtil.TryParse(strVal, true, out retVal))
                {
                    retVal = defaultValue;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                retVal = defaultValue;
            }
            return retVal;
        }

        /// <summary>
        /// This method has no catch of its own. The cast needs a string-typed registry value, and
        /// only GetValue's internal failures are handled.
        /// </summary>
        private static string GetString(string subKey, string name, string defaultValue, RegistryKey rootRegistry = null)
        {
            return (string)GetValue(subKey, name, defaultValue, rootRegistry);
        }

        /// <summary>
        /// Written with the current culture's ToString, which is why Str2Double normalizes commas
        /// when reading back.
        /// </summary>
        private static void SetDouble(string subKey, string name, double value, RegistryKey rootRegistry = null)
        {
            SetValue(subKey, name, value.ToString(), rootRegistry);
        }

        private static void SetBool(string subKey, string name, bool value, RegistryKey rootRegistry = null)
        {
            SetValue(subKey, name, value.ToString(), rootRegistry);
        }

        private static void SetInt(string subKey, string name, int value, RegistryKey rootRegistry = null)
        {
            SetValue(subKey, name, value.ToString(), rootRegistry);
        }

        /// <summary>
        /// Writes the enum's name, e.g. WindowState.Maximized as "Maximized", which is the form
        /// GetEnum parses.
        /// </summary>
        private static void SetEnum<T>(string subKey, string name, T value, RegistryKey rootRegistry = null) where T : struct
        {
            SetValue(subKey, name, value.ToString(), rootRegistry);
        }

        private static void SetString(string subKey, string name, string value, RegistryKey rootRegistry = null)
        {
            SetValue(subKey, name, value, rootRegistry);
        }

        #endregion

        #region MigrateOpacitySetting

        /// <summary>
        /// Moves a legacy opacity value from the Preferences key into the glass-state key for the
        /// current state. It then deletes the legacy value, so later starts skip this step. An
        /// unparseable legacy value becomes 1.0. Only the active state's key receives it; any value
        /// already there is overwritten, and the other key keeps its own value or Load's default.
        /// </summary>
        private static void MigrateOpacitySetting()
        {
            // We pass RegistryKey as null meaning that it assumes CurrentUser

            string strVal = GetString(CurrentUser_iMobilityPreferences, KEY_BACKGROUND_OPACITY, String.Empty);
            if (!String.IsNullOrEmpty(strVal))
            {
                double value;
                if (!Str2Double(strVal, out value))
                {
                    value = 1.0;
                }
                DeleteValue(CurrentUser_iMobilityPreferences, KEY_BACKGROUND_OPACITY);
                string subKey = CurrentUser_AeroGlassDisabledPref;
                if (GlassHelper.IsAeroGlassEnabled)
                {
                    subKey = CurrentUser_AeroGlassEnabledPref;
                }
                SetDouble(subKey, KEY_BACKGROUND_OPACITY, value);
            }
        }

        #endregion

        #region Load and Save Preferences
        /// <summary>
        /// Fills the in-memory settings. Call it before reading them, since until then they hold
        /// type defaults (false, null, 0). When nothing is stored, toast and launch pad are on,
        /// transparency is off without glass and on with it, and opacity is 1 for both. An
        /// exception partway through is logged, and fields already assigned keep their values.
        /// </summary>
        public void Load()
        {
            try
            {
                string userLocale = galroLor.CurrentUserUtils.GetUserLocale();
                Language = userLocale;
                MinimizeOnConnect = GetBool(CurrentUser_iMobilityPreferences, KEY_MINIMIZE_ON_CONNECT);

                DisplayMessageBoxToast = GetBool(CurrentUser_iMobilityPreferences, KEY_DISPLAY_MESSAGEBOX_TOAST, true);
                ShowAppLaunchPad = GetBool(CurrentUser_iMobilityPreferences, KEY_SHOW_APP_LAUNCHPAD, true);

                // Index: 0 = AeroGlassDisabled, 1 = AeroGlassEnabled

                _useBackgroundTransparency[0] = GetBool(CurrentUser_AeroGlassDisabledPref, KEY_USE_BACKGROUND_TRANSPARENCY, false);
                _useBackgroundTransparency[1] = GetBool(CurrentUser_AeroGlassEnabledPref, KEY_USE_BACKGROUND_TRANSPARENCY, true);

                _backgroundOpacity[0] = GetDouble(CurrentUser_AeroGlassDisabledPref, KEY_BACKGROUND_OPACITY, 1);
                _backgroundOpacity[1] = GetDouble(CurrentUser_AeroGlassEnabledPref, KEY_BACKGROUND_OPACITY, 1);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Writes both glass slots whatever the current state, so a value changed under one state
        /// survives a switch. The language update is queued on the dispatcher rather than run
        /// inline, so it may execute after the registry writes below.
        /// </summary>
        public void Save(bool shouldSaveLanguage)
        {
            if (shouldSaveLanguage)
            {
                App.EpDispatcher.BeginInvoke(DispatcherPriority.Send, new System.Action(SaveLanguage));
            }

            SetBool(CurrentUser_iMobilityPreferences, KEY_MINIMIZE_ON_CONNECT, MinimizeOnConnect);
            SetBool(CurrentUser_iMobilityPreferences, KEY_DISPLAY_MESSAGEBOX_TOAST, DisplayMessageBoxToast);
            SetBool(CurrentUser_iMobilityPreferences, KEY_SHOW_APP_LAUNCHPAD, ShowAppLaunchPad);

            // Index: 0 = AeroGlassDisabled, 1 = AeroGlassEnabled

            SetBool(CurrentUser_AeroGlassDisabledPref, KEY_USE_BACKGROUND_TRANSPARENCY, _useBackgroundTransparency[0]);
            SetBool(CurrentUser_AeroGlassEnabledPref, KEY_USE_BACKGROUND_TRANSPARENCY, _useBackgroundTransparency[1]);

            SetDouble(CurrentUser_AeroGlassDisabledPref, KEY_BACKGROUND_OPACITY, _backgroundOpacity[0]);
            SetDouble(CurrentUser_AeroGlassEnabledPref, KEY_BACKGROUND_OPACITY, _backgroundOpacity[1]);
        }

        /// <summary>
        /// Appends the current Language after a space, e.g. "sydeTix.UI.SetUserLocale de-DE". A
        /// null Language leaves only the trailing space.
        /// </summary>
        private void SaveLanguage()
        {
            Utils.ExecuteEPCmd("sydeTix.UI.SetUserLocale " + Language);
        }
        #endregion

        /// <summary>
        /// Removes the four update-restart values. An absent value makes DeleteValue log an
        /// ArgumentException, but the remaining deletes still run.
        /// </summary>
        public void ClearShutdownForUpdateValues()
        {
            DeleteValue(CurrentUser_iMobilityPreferences, KEY_LAUNCH_UI_ONCE_ON_STARTUP);
            DeleteValue(CurrentUser_iMobilityPreferences, KEY_SHUTDOWN_FOR_UPDATE);
            DeleteValue(CurrentUser_iMobilityPreferences, KEY_RESTART_FLAGS);
            DeleteValue(CurrentUser_iMobilityPreferences, KEY_MINIMIZE_ONCE_ON_STARTUP);
        }

        /// <summary>
        /// Returns true only when no locale is stored in the registry, the profile's default locale
        /// is not "OS" in any case, and a non-empty OS locale differs from that default. For
        /// example, an empty registry, default "en-US" and OS "de-DE" give true, while OS "EN-us"
        /// gives false. Any exception, such as a null along
        /// profileConfig.TargetBundle.DefaultLocale, is logged and yields false.
        /// </summary>
        public static bool ShouldRestartAfterActivation()
        {
            bool retVal = false;
            try
            {
                string userLocale = galroLor.CurrentUserUtils.GetLocaleFromRegistry();
                if (String.IsNullOrEmpty(userLocale))
                {
                    Profile profileConfig = galroLor.CurrentUserUtils.GetProfileConfig();
                    string defaultLocale = profileConfig.TargetBundle.DefaultLocale.Locale;
                    // Check if default locale 'OS'
                    if (!defaultLocale.Equals("OS", StringComparison.OrdinalIgnoreCase))
                    {
                        string osUserLocale = galroLor.CurrentUserUtils.GetOSLocale();
                        if (!String.IsNullOrEmpty(osUserLocale) && !defaultLocale.Equals(osUserLocale, StringComparison.OrdinalIgnoreCase))
                        {
                            retVal = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return retVal;
        }
    }
}
