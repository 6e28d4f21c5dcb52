/*
 * Reads and writes per-user UI settings in the Windows registry through one shared instance.
 * Gateway is stored as a string under the Preferences key. GetValue and SetValue default to
 * HKEY_CURRENT_USER when no root is given, open the subkey and close it after use. Reads return
 * the supplied default when the key or value is missing or an error occurs, writes create the
 * subkey if needed, and exceptions are logged rather than thrown.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Xml.Serialization;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.UIPluginApp.Util
{
    internal class UISettings
    {
        static readonly UISettings _instance = new UISettings();
        
        public const string DEF_LANGUAGE = "en-US";

        /// <summary>
        /// Nested key paths: Preferences, and its Dial and Debug subkeys, all sit under this base
        /// path.
        /// </summary>
        const string CurrentUser_iMobilityRegistryPath = @"Software\OM\iMobility";
        const string CurrentUser_iMobilityPreferences = CurrentUser_iMobilityRegistryPath + @"\Preferences";
        const string CurrentUser_DialPrefs = CurrentUser_iMobilityPreferences + @"\Dial";
        const string CurrentUser_DebugPrefs = CurrentUser_iMobilityPreferences + @"\Debug";
        static readonly sydeTix.Logger.AppLog _log = new AppLog("", true);

        UISettings()
        {
        }

        public static UISettings Instance
        {
            get { return _instance; }
        }

        const string KEY_GATEWAY = "Gateway";
        /// <summary>
        /// An empty string is returned when the value has never been written.
        /// </summary>
        public string Gateway
        {
            get { return GetString(CurrentUser_iMobilityPreferences, KEY_GATEWAY, string.Empty); }
            set { SetString(CurrentUser_iMobilityPreferences, KEY_GATEWAY, value); }
        }

        /// <summary>
        /// Treats a comma as the decimal point and parses with the invariant culture, so 3,25 and
        /// 3.25 both give 3.25; returns false when the text still does not parse.
        /// </summary>
        private static bool Str2Double(string stringValue, out double doubleValue)
        {
            stringValue = stringValue.Replace(',', '.');
            return Double.TryParse(stringValue,
                                   NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                   NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
                                   NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                NumberFormatInfo.InvariantInfo, out doubleValue);
        }

        static object GetValue(string subKey, string name, object defaultValue, RegistryKey rootRegistry)
        {
            object result = defaultValue;
            rootRegistry = rootRegistry ?? Registry.CurrentUser;

            try
            {
                // OpenSubKey opens the key read-only and returns null when it does not exist,
                // which leaves the default in place.
                var readKey = rootRegistry.OpenSubKey(subKey);
                if (readKey != null)
                {
                    try
                    {
                        result = readKey.GetValue(name, defaultValue);
                    }
                    catch (ArgumentException)
                    {
                        // Not enough memory to continue: Possibly too long
                        result = defaultValue;
                    }

                    readKey.Close();
                }
            }
            catch (Exception e)
            {
                // Errors such as denied access are logged, and the default is returned.
                _log.Error(e);
            }
            return result;
        }

        static void SetValue(string subKey, string name, object value, RegistryKey rootRegistry)
        {
            rootRegistry = rootRegistry ?? Registry.CurrentUser;

            try
            {
                // Opened writable so the value can be stored; a missing key is created below.
                var writeKey = rootRegistry.OpenSubKey(subKey, true);
                if (writeKey == null)
                {
                    writeKey = rootRegistry.CreateSubKey(subKey);
                }

                if (writeKey != null)
                {
                    try
                    {
                        // The value's type sets the registry kind; for example, a string is stored
                        // as a string value.
                        writeKey.SetValue(name, value);
                    }
                    catch (ArgumentException)
                    {
                        // Not enough memory to continue: Possibly too long
                    }
                    writeKey.Close();
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        static string GetString(string subKey, string name, string defaultValue, RegistryKey rootRegistry = null)
        {
            // Returns defaultValue unchanged when the value is missing.
            return (string)GetValue(subKey, name, defaultValue, rootRegistry);
        }

        static void SetString(string subKey, string name, string value, RegistryKey rootRegistry = null)
        {
            SetValue(subKey, name, value, rootRegistry);
        }
    }
}
