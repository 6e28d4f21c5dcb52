namespace iMobility.Util
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Resources;
    using System.Windows.Threading;
    using System.Reflection;
    using HTMLConverter;
    using sydeTix.EPcmdHelper;
    using sydeTix.galroLor;
    using sydeTix.Logger;
    using sydeTix.Presentation.Utils;
    using iMobility.Resources;

    internal static class Utils
    {
        private const string DefaultTitle = "Open Mobile";

        private const string DefaultEntity = "Northwind";

        private static readonly IAppLog _log = new AppLog(string.Empty, true);

        private static readonly OperatingSystem _os = Environment.OSVersion;

        /// <summary>
        /// Nullable so that GetOSProductType can tell "not yet queried" apart from a cached result,
        /// including a cached Undefined.
        /// </summary>
        private static NativeMethods.OSProductType? _osProductType;

        private static string _assemblyCopyright;

        private static Version _assemblyFileVersion;

        private static Version _productVersion;

        public static string AssemblyTitle
        {
            get
            {
                // Always the fixed default, unlike ProductTitle, which a rebrand may override.
                return DefaultTitle;
            }
        }

        public static string ProductTitle
        {
            get
            {
                // Falls back to DefaultTitle when there is no rebrand, when the rebrand title text
                // is null or empty, or when reading the config throws; exceptions are swallowed so
                // a title is always returned.
                var titleTest = DefaultTitle;
                try
                {
                    if (UIConfig.Instance.HasRebrand)
                    {
                        if (!string.IsNullOrEmpty(UIConfig.Instance.ReBrand.TitleText))
                        {
                            titleTest = UIConfig.Instance.ReBrand.TitleText;
                        }
                    }
                }
                catch(Exception)
                {
                }

                return titleTest;
            }
        }

        public static Version ProductVersion
        {
            get
            {
                // Computed once; the cached value is reused even if the registry changes later.
                if (_productVersion == null)
                {
                    // Starts from the assembly file version, so the result is never lower than it.
                    _productVersion = AssemblyFileVersion;
                    try
                    {
                        // We may be tunneled into a CMVPN, but a version mismatch with the real installed OM Client version may cause the 
                        // check to mismatch, resulting in "invalid version" action to prompt and/or kill installed OM instance
                        const string regKeyOMClient = @"HKEY_LOCAL_MACHINE\SOFTWARE\OM\MobilityClient"; 
                        const string omClientVersionVar = "CurrentVersion";
                        // GetValue returns null when the key or value is missing, and the "as
                        // string" cast gives null for non-string values, so both cases skip the
                        // override.
                        string omClientVersionString = Microsoft.Win32.Registry.GetValue(regKeyOMClient, omClientVersionVar, null) as string;
                        if (!string.IsNullOrEmpty(omClientVersionString))
                        {
                            Version omClientVersion = new Version(omClientVersionString);
                            if (omClientVersion.CompareTo(_productVersion) > 0)
                            {
                                _productVersion = omClientVersion;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex);
                    }
                }

                return _productVersion;
            }
        }

        public static string EntityName
        {
            get
            {
                // Stays DefaultEntity when the shared registry helper returns null or empty, or
                // when it throws.
                string entityNameText = DefaultEntity;
                try
                {
                    string entityName = SharedRegkeyHelper.GetEntityName();
                    if(!string.IsNullOrEmpty(entityName))
                    {
                        entityNameText = entityName;
                    }
                }
                catch(Exception)
                {
                }

                return entityNameText;
            }
        }

        public static Version AssemblyFileVersion
        {
            get
            {
                if (_assemblyFileVersion == null)
                {
                    // Preset to 0.0 so that a missing attribute or an unparsable value still
                    // yields a non-null cached result.
                    _assemblyFileVersion = new Version();
                    object[] attributes = typeof(Utils).Assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                    if (attributes.Length > 0)
                    {
                        try
                        {
                            // Normalize the value by parsint it to Version object
                            _assemblyFileVersion = new Version(((AssemblyFileVersionAttribute) attributes[0]).Version);
                        }
                        catch (Exception ex)
                        {
                            _log.Error(ex);
                        }
                    }
                }

                return _assemblyFileVersion;
            }
        }

        public static string AssemblyCopyright
        {
            get
            {
                if (_assemblyCopyright == null)
                {
                    // Get all Copyright attributes on this assembly
                    object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

                    // If there aren't any Copyright attributes, return an empty string, otherwise, the title of the first one.
                    _assemblyCopyright = (attributes.Length > 0) ? ((AssemblyCopyrightAttribute) attributes[0]).Copyright : string.Empty;
                }

                return _assemblyCopyright;
            }
        }

        public static string ConvertDurationToShortString(TimeSpan duration)
        {
            // Display duration string 
            return string.Format("{0:00}:{1:00}:{2:00}", Math.Floor(duration.TotalHours), duration.Minutes, duration.Seconds);  
        }

        public static int CoerceDay(DateTime yearMonth, int day)
        {
            return CoerceDay(yearMonth.Year, yearMonth.Month, day);
        }

        /// <summary>
        /// Clamps a day number to the valid range for the month: anything below 1 becomes 1, and
        /// days above 28 are capped at the month's length. For example, (2023, 2, 31) gives 28,
        /// (2024, 2, 31) gives 29, and (2024, 4, 31) gives 30.
        /// </summary>
        public static int CoerceDay(int year, int month, int day)
        {
            if (day < 1)
            {
                day = 1;
            }
            else if (day > 28)
            {
                switch(month)
                {
                    case 4:
                    case 6:
                    case 9:
                    case 11:
                        day = Math.Min(day, 30);
                        break;

                    case 2:
                        day = Math.Min(day, DateTime.IsLeapYear(year) ? 29 : 28);
                        break;

                    // Any other month number, including values outside 1 to 12, is capped at 31.
                    default:
                        day = Math.Min(day, 31);
                        break;
                }
            }
            return day;
        }

        public static string FormatTimeAgo(DateTimeOffset time)
        {
            return FormatTimeAgo(time.UtcDateTime);
        }

        /// <summary>
        /// Returns an empty string for default(DateTime). Otherwise it returns a localized phrase
        /// for the coarsest unit that applies, with the English fallback texts passed to
        /// StringTable.Get.
        /// </summary>
        public static string FormatTimeAgo(DateTime time)
        {
            string timeAgo = string.Empty;
            if (time != default(DateTime))
            {
                DateTime now = DateTime.UtcNow;
                // Both sides are compared in UTC; ToUniversalTime treats a DateTime of unspecified
                // kind as local.
                DateTime lastTime = time.ToUniversalTime();
                TimeSpan diff = now - lastTime;
                // Counts the calendar-day boundaries crossed in UTC, not 24-hour spans: 23:00
                // yesterday to 01:00 today counts as 1 day although only 2 hours have passed.
                int daysBetween = (new DateTime(now.Year, now.Month, now.Day) - new DateTime(lastTime.Year, lastTime.Month, lastTime.Day)).Days;

                if (daysBetween > 1)
                {
                    timeAgo = StringTable.Get(SRID.Time_DaysAgo, "{0} Days ago", daysBetween);
                }
                else if (daysBetween == 1 && diff.TotalHours > 6.5)
                {
                    timeAgo = StringTable.Get(SRID.Time_DayAgo, "Yesterday", daysBetween);
                }
                else if (diff.Hours > 1)
                {
                    timeAgo = StringTable.Get(SRID.Time_HoursAgo, "{0} Hours ago", diff.Hours);
                }
                else if (diff.Hours == 1)
                {
                    timeAgo = StringTable.Get(SRID.Time_HourAgo, "{0} Hour ago", diff.Hours);
                }
                else if (diff.Minutes > 1)
                {
                    timeAgo = StringTable.Get(SRID.Time_MinutesAgo, "{0} Minutes ago", diff.Minutes);
                }
                else if (diff.Minutes == 1)
                {
                    timeAgo = StringTable.Get(SRID.Time_MinuteAgo, "{0} Minute ago", diff.Minutes);
                }
                else if (diff.Seconds > 10)
                {
                    timeAgo = StringTable.Get(SRID.Time_SecondsAgo, "{0} Seconds ago", diff.Seconds);
                }
                else
                {
                    timeAgo = StringTable.Get(SRID.Time_JustNow, "Just Now");
                }
            }

            return timeAgo;
        }

        /// <summary>
        /// Changes the opacity in place on an unfrozen brush. A frozen brush cannot be modified, so
        /// it is cloned, updated and refrozen, and the ref parameter receives the copy. Returns
        /// true only when a clone replaced the caller's brush. A null brush, or one whose opacity
        /// already matches, is left untouched.
        /// </summary>
        public static bool SetBrushOpacity(ref Brush brush, double opacity)
        {
            var cloned = false;
            if (brush != null && brush.Opacity != opacity)
            {
                if (!brush.IsFrozen)
                {
                    brush.Opacity = opacity;
                }
                else
                {
                    brush = brush.Clone();
                    brush.Opacity = opacity;
                    brush.Freeze();
                    cloned = true;
                }
            }

            return cloned;
        }

        public static bool CopyResourceFile(string resourceURI, string destinationFilename)
        {
            bool success = false;
            try
            {
                // Reads the packed resource named by the URI and writes its bytes to the
                // destination, creating or overwriting the file. Any exception along the way is
                // logged and reported as false.
                StreamResourceInfo imageStreamResource = Application.GetResourceStream(new Uri(resourceURI));
                using (BinaryWriter bw = new BinaryWriter(File.Open(destinationFilename, FileMode.Create)))
                {
                    // The stream is sized from its Length and buffered in a single array before
                    // being written.
                    int unsafeLength = (int)imageStreamResource.Stream.Length;
                    byte[] unsafeContents = new byte[unsafeLength];
                    imageStreamResource.Stream.Read(unsafeContents, 0, unsafeLength);
                    bw.Write(unsafeContents, 0, unsafeLength);

                    success = true;
                }
            }
            catch(Exception ex)
            {
                _log.Error(ex);
            }

            return success;
        }

        #region Windows Version Helpers

        /// <summary>
        /// Queries the OS product type once through GetVersionEx and caches it. If the call fails
        /// or throws, Undefined stays cached and the query is not retried.
        /// </summary>
        private static NativeMethods.OSProductType GetOSProductType()
        {
            if (_osProductType == null)
            {
                _osProductType = NativeMethods.OSProductType.Undefined;

                NativeMethods.OSVERSIONINFO osVersionInfo = new NativeMethods.OSVERSIONINFO();
                // GetVersionEx expects the size field to hold the structure's marshalled size
                // before the call.
                osVersionInfo.dwOSVersionInfoSize = (uint)Marshal.SizeOf(typeof(NativeMethods.OSVERSIONINFO));

                try
                {
                    if (NativeMethods.GetVersionEx(ref osVersionInfo))
                    {
                        _osProductType = osVersionInfo.wProductType;
                    }
                }
                catch (Exception ex)
                {
                    // this should not fail
                    _log.Error(ex, "GetVersionEx P/Invoke call failed with exception");
                }
            }

            return _osProductType.Value;
        }

        public static bool IsOSXPOrLower()
        {
            // True for any non-NT platform, or for NT with a major version of 5 or below.
            return _os.Platform != PlatformID.Win32NT || _os.Version.Major <= 5;
        }

        public static bool IsOSWindowsVistaRTM()
        {
            // The service-pack and workstation checks narrow a 6.0 version down to the client
            // release that has no service pack.
            return (_os.Version == new Version(6, 0)) && string.IsNullOrEmpty(_os.ServicePack) && GetOSProductType() == NativeMethods.OSProductType.WorkStation;
        }

        #endregion Windows Version Helpers

        #region string helper

        public static bool IsHex(string value)
        {
            bool isHex = false;
            if (!string.IsNullOrEmpty(value))
            {
                // Accepts only the ASCII characters 0-9, a-f and A-F, so a "0x" prefix or
                // whitespace fails; a null or empty string is not hex.
                isHex = value.All(o => (o >= '0' && o <= '9') ||
                                        (o >= 'a' && o <= 'f') ||
                                        (o >= 'A' && o <= 'F'));
            }
            return isHex;
        }

        #endregion

        #region EPCmdHelper 

        public static string GetActiveProfilePath()
        {
            return AsyncExecute<string>(ActivePath.GetActiveProfilePath);
        }

        public static int ExecuteEPCmd(string commandFormat, params object[] args)
        {
            // commandFormat and args are passed on to the proxy unchanged.
            return AsyncExecute(delegate { return EPCmdProxy.Instance.ExecuteEPCmd(commandFormat, args); });
        }

        public static int ExecuteEPCmd(string fullCommand, out string outputstr)
        {
            string output = null;

            // An out parameter cannot be captured in a lambda, so the result goes through the
            // local output and is copied out after AsyncExecute returns.
            var retVal = AsyncExecute(delegate { return EPCmdProxy.Instance.ExecuteEPCmd(fullCommand, out output); });

            outputstr = output;

            return retVal;
        }

        public static string GetBusVariableValue(string variableName, bool ignoreNotFound = false)
        {
            return AsyncExecute(delegate { return EPCmdProxy.Instance.GetBusVariableValue(variableName, ignoreNotFound); });
        }

        public static bool SetBusVariable(BusVariable busVariable, bool logIntoBus = true)
        {
            return AsyncExecute(delegate { return EPCmdProxy.Instance.SetBusVariable(busVariable, logIntoBus); });
        }

        public static bool SendEPMessage(string message)
        {
            bool success = false;
            if (!string.IsNullOrEmpty(message))
            {
                _log.Info("Sending EPCmd({0})", message);
                string proxyReason;
                // The message is appended to a "message /send" command. A status of 0 counts as
                // success, and the status is logged as a MsgReturnAction value.
                int proxyStatus = ExecuteEPCmd("message /send " + message, out proxyReason);
                _log.Info("Finished EPCmd({0}) proxyStatus={1} proxyReason={2}", message, (EPCmdProxy.MsgReturnAction)proxyStatus, proxyReason);
                success = (proxyStatus == 0);
            }

            return success;
        }

        private static T AsyncExecute<T>(Func<T> callback)
        {
            T retVal = default(T);

            // CheckAccess is true only on the UI dispatcher's thread; on any other thread the
            // callback runs directly and blocks the calling thread.
            if(!App.UiDispatcher.CheckAccess())
            {
                // We can execute directly from this thread.
                retVal = callback();
            }
            else
            {
                // We are on the UI Dispatcher, so we must not call .Invoke().  Instead, we must call BeginInvoke()
                // and wait for execution using a DispatcherFrame.
                DispatcherFrame frame = new DispatcherFrame();

                // The callback runs on the EP dispatcher's thread, and clearing Continue ends the
                // PushFrame below. Meanwhile the UI thread keeps pumping messages, so other UI
                // handlers may run re-entrantly before this call returns.
                App.EpDispatcher.BeginInvoke((Action) delegate
                                                                {
                                                                    retVal = callback();
                                                                    frame.Continue = false;
                                                                });

                Dispatcher.PushFrame(frame);
            }

            // retVal is written by the queued delegate and read only after the frame has exited.
            return retVal;
        }

        #endregion
    }
}
