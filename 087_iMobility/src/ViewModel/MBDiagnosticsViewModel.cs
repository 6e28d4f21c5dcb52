/*
 * Shows live mobile-broadband diagnostics and can save them as text. One DispatcherTimer on the MB
 * dispatcher drives both Tick handlers. The handler passed to the constructor is subscribed first,
 * so each tick it polls the SDK and converts the raw data into DiagnosticsInfo. The second handler
 * then rebuilds the localized label/value list from it. Removal of a mobile-data device closes the
 * window and stops the timer. CleanUp stops the timer and drops the device subscription. Saving
 * writes the current list to a fixed log file and then offers the user a copy.
 */
namespace iMobility.ViewModel
{
    #region Namespace Imports
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Microsoft.Win32;

    using iMobility.Brokers;
    using iMobility.Model;
    using iMobility.Resources;
    using iMobility.Util;
    using iMobility.View;

    using sydeTix.ClientDefinitions;
    using sydeTix.Constants;
    using sydeTix.Logger;
    using sydeTix.Presentation.Threading;
    using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;
    #endregion Namespace Imports

    class MBDiagnosticsViewModel : BaseWindowViewModel
    {
        #region Data Members
        private readonly DispatcherTimer _mbDiagnosticsDataTimer;
        List<MDNameValuePair> _mbDiagnInfoPair = null;
        MBDiagInfo _diagnosticsInfo = new MBDiagInfo();

        CMBDiagnosticsInfo _mbDiagnosticsInfo = new CMBDiagnosticsInfo();
        string _cellID;

        private static readonly IAppLog _log = new AppLog("", true);
        #endregion

        #region Constructor
        public MBDiagnosticsViewModel()
        {
            // The status stays INITIALIZING until the first rebuilt list posts FinishInit.
            FormStatus = EnumFormStatus.INITIALIZING;
            InitCommands();

            App.DeviceDispatcher.BeginInvoke(() => InitSubscriptions());

            // The first tick comes after 0.1 s. MBDiagnosticsInfoCallback then widens the interval
            // to 5 s, so later polls land at about 5.1 s, 10.1 s and so on.
            _mbDiagnosticsDataTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.1), DispatcherPriority.Background, MBDiagnosticsInfoCallback, App.MbDispatcher);
            _mbDiagnosticsDataTimer.Tick += MBDiagnosticsUIUpdateCallback;
            _mbDiagnosticsDataTimer.Start();

        }
        #endregion

        #region private functions

        private void InitCommands()
        {
            SaveCommand = new RelayCommand(o => OnSaveCommand());
        }
        private void InitSubscriptions()
        {
            SdkCache.SubscribeDeviceUpdates(OnDeviceUpdate);
        }
        #endregion

        #region Base Overrides
        protected override void CleanUp()
        {
            // Stopping the timer here ends polling; otherwise ticks would keep querying the SDK
            // after the window is gone.
            _mbDiagnosticsDataTimer.Stop();
            
            SdkCache.UnsubscribeDeviceUpdates(OnDeviceUpdate);
        }

        #endregion

        #region public function
        public List<MDNameValuePair> MBDiagnInfoFieldValue
        {
            get { return _mbDiagnInfoPair; }
            private set { SetValue(ref _mbDiagnInfoPair, value, "MBDiagnInfoFieldValue"); }
        }

        public MBDiagInfo DiagnosticsInfo
        {
            get { return _diagnosticsInfo; }
            private set { SetValue(ref _diagnosticsInfo, value, "DiagnosticsInfo"); }
        }

        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Only removal of a mobile-data adapter matters here. Closing and stopping the timer are
        /// posted to the view model's Dispatcher rather than done on the calling thread.
        /// </summary>
        private void OnDeviceUpdate(CDeviceEventArg deviceArgs)
        {
            if (deviceArgs.AdapterInfo.AdapterType == EnumMediaType.MobileData && deviceArgs.AdapterChangeType == EnumAdapterChangeType.DEVICE_REMOVED)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    CloseCommand.Execute(null);
                    _mbDiagnosticsDataTimer.Stop();
                });
            }
        }

        private void MBDiagnosticsUIUpdateCallback(object sender, EventArgs e)
        {
            try
            {
                // Falls back to an empty MBDiagInfo, so the list is still built before the first
                // poll has converted any data.
                MBDiagInfo diagnosticsInfo = DiagnosticsInfo ?? new MBDiagInfo();

                if (diagnosticsInfo != null)
                {
                    var list = new List<MDNameValuePair>();
                    list.Add(new MDNameValuePair(StringTable.Get(SRID.MB_Diagnostics_Model, "Model"), diagnosticsInfo.Model));
                    list.Add(new MDNameValuePair(StringTable.Get(SRID.MB_Diagnostics_Manufacturer, "Manufacturer"), diagnosticsInfo.Manufacturer));
                    list.Add(new MDNameValuePair(StringTable.Get(SRID.MB_Diagnostics_HwSerialNumber, "HardWare Version"), diagnosticsInfo.HardwareSerialNumber));
                    list.Add(new MDNameValuePair(StringTable.Get(SRID.MB_Diagnostics_SignalQuality, "Signal Quality(Ec/Io)"), diagnosticsInfo.SignalQuality));
                    list.Add(new MDNameValuePair(StringTable.Get(SRID.MB_Diagnostics_ServiceType, "Service Type"), diagnosticsInfo.ServiceType));
                    list.Add(new MDNameValuePair(StringTable.Get(SRID.MB_Diagnostics_NetworkSelectionMode, "Network Selection Mode"), diagnosticsInfo.NetworkSelectionMode));
                    list.Add(new MDNameValuePair(StringTable.Get(SRID.MB_Diagnostics_RoamingStatus, "Roaming Status"), diagnosticsInfo.RoamingStatus));
                    list.Add(new MDNameValuePair(StringTable.Get(SRID.MB_Diagnostics_CountryCode, "Country Code"), diagnosticsInfo.CountryCode));
                    list.Add(new MDNameValuePair(StringTable.Get(SRID.MB_Diagnostics_NetworkCode, "Network Code"), diagnosticsInfo.NetworkCode));
                    list.Add(new MDNameValuePair(StringTable.Get(SRID.MB_Diagnostics_CellID, "Cell ID"), diagnosticsInfo.CellID));
                    list.Add(new MDNameValuePair(StringTable.Get(SRID.MB_Diagnostics_PSC, "Primary Scrambling Code"), diagnosticsInfo.PSC));
                    list.Add(new MDNameValuePair(StringTable.Get(SRID.MB_Diagnostics_LAC, "Location Area Code"), diagnosticsInfo.LocationAreaCode));
                    list.Add(new MDNameValuePair(StringTable.Get(SRID.MB_Diagnostics_PPLMNList, "Preferred PLMN List"), diagnosticsInfo.PreferredPLMNList));
                    // The backing field is written directly instead of going through the private
                    // setter, so SetValue is not called for this property here. FinishInit is then
                    // queued after every rebuild, not just the first.
                    _mbDiagnInfoPair = list;

                    Dispatcher.BeginInvoke(() => FinishInit());
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// The broker is static, so all instances of this view model share it.
        /// </summary>
        private static readonly DeviceBroker _deviceBroker = new DeviceBroker();

        private void MBDiagnosticsInfoCallback(object sender, EventArgs e)
        {
            // Setting the interval on every tick is harmless after the first, which is the one
            // that changes it from 0.1 s to 5 s.
            _mbDiagnosticsDataTimer.Interval = TimeSpan.FromSeconds(5);

            try
            {
                // The out argument replaces _mbDiagnosticsInfo with the SDK's result on each poll.
                // A null result leaves DiagnosticsInfo unchanged until the next tick.
                SdkCache.MobileData.GetMBDiagnostics(out _mbDiagnosticsInfo);

                if (_mbDiagnosticsInfo != null)
                {
                    // DiagnosticsInfo still holds the previous poll here, so the comparison is
                    // between the remembered cell and the last displayed one. The first non-empty
                    // cell ID seen becomes the remembered one, and a changed cell replaces it.
                    if (!string.IsNullOrEmpty(DiagnosticsInfo.CellID) && string.IsNullOrEmpty(_cellID))
                    {
                        _cellID = DiagnosticsInfo.CellID;
                    }
                    else if (!string.IsNullOrEmpty(_cellID) && !string.IsNullOrEmpty(DiagnosticsInfo.CellID) && _cellID != DiagnosticsInfo.CellID)
                    {
                        // Reset Psc & Lac values if cellId has changed.
                        _mbDiagnosticsInfo.EnumPsc = EnumMBField.Notsupported;
                        _mbDiagnosticsInfo.EnumLocationAreaCode = EnumMBField.Notsupported;
                        // Example: the remembered cell is "A" and the last shown cell is "B". PSC
                        // and LAC are marked Notsupported for this poll, and "B" becomes the
                        // remembered cell. The next poll compares "B" with "B" and leaves them
                        // alone.
                        _cellID = DiagnosticsInfo.CellID;
                    }


                    // Assigning through the property runs SetValue, so bindings to DiagnosticsInfo
                    // refresh after each successful poll.
                    DiagnosticsInfo = _deviceBroker.Convert(_mbDiagnosticsInfo);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Resolves to the machine-wide application data folder plus NGC\Logs.
        /// </summary>
        private static readonly string _logDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"NGC\Logs");

        private void OnSaveCommand()
        {
            try
            {
                // Nothing is written until a tick has built the list. If writing the fixed log
                // throws, the exception also skips the user's copy.
                if (MBDiagnInfoFieldValue != null)
                {
                    // FileInfo.CreateText overwrites any earlier MBDiagnostics.log, so only the
                    // latest save is kept there.
                    SaveToFile(Path.Combine(_logDirectory, @"MBDiagnostics.log"));
                    SaveDiagnosticsUser();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private void SaveDiagnosticsUser()
        {
            string logFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = Path.Combine(logFolder, @"MBDiagnostics.txt");
            saveFileDialog.DefaultExt = ".text";
            saveFileDialog.Filter = StringTable.Get(SRID.MB_Diagnostics_Filter, "Text documents (.txt)|*.txt");

            bool? result = saveFileDialog.ShowDialog();
            // Only a true result, meaning the user confirmed the dialog, writes the file; false or
            // null skips it.
            if (result.GetValueOrDefault() && result.HasValue)
            {
                SaveToFile(saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Left-aligns every label to the width of the longest one. Example: if the longest label
        /// is 23 characters, the format becomes "{0,-23} {1}", and "Model" is padded with 18 spaces
        /// before the separating space and its value.
        /// </summary>
        private void SaveToFile(string filePath)
        {
            var info = new FileInfo(filePath);
            string header = string.Format("*--------  {0}  ---------*", StringTable.Get(SRID.MB_Diagnostics_Header, "Real-Time Diagnostics Log"));
            // The footer is a run of asterisks as long as the header. It is written both above the
            // header and at the end.
            string footer = string.Empty.PadRight(header.Length, '*');

            int length = 0;
            //Get longest diaplayname
            foreach (var keyValue in MBDiagnInfoFieldValue)
            {
                length = Math.Max(length, keyValue.Name.Length);
            }


            //prepare format
            string format = "{0,-" + length + "} {1}";

            // Disposing the writer flushes and closes the file, even if a write throws.
            using (var textFile = info.CreateText())
            {
                //Write Header
                textFile.WriteLine(footer);
                textFile.WriteLine(header);
                textFile.WriteLine(string.Empty);
                // The Date label is not part of the width computed above. It is still padded to
                // the same column, and a longer label simply pushes its value right.
                textFile.WriteLine(string.Format(format, StringTable.Get(SRID.MB_Diagnostics_Date, "Date"), DateTime.Now));
                textFile.WriteLine(string.Empty);

                //Write Body
                foreach (var keyValue in MBDiagnInfoFieldValue)
                {
                    textFile.WriteLine(string.Format(format, keyValue.Name, keyValue.Value));
                }

                //Write Footer
                textFile.WriteLine(string.Empty);
                textFile.WriteLine(footer);
                textFile.WriteLine(string.Empty);
            }
        }
        #endregion
    }
}
