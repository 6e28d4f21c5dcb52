/*
 * Debug diagnostics for the main window view model. Almost every method is marked
 * Conditional("DEBUG"), so calls to it are compiled out unless DEBUG is defined;
 * ExtractXAMLImagesFromDictionary and punkBravelix are not marked and always stay callable. Most
 * tests push their work onto ManagedThreadPool or a ManagedTimer so the UI thread is not blocked,
 * and they report results through MessageBoxToast or EPCmdProxy dialogs. ConnectionMessageHelper
 * works in two steps: ConnectionMessage records the latest text and kind, and Show later routes it
 * to a toast, the status item or the status bar. The nested enums and CMenuEnabledState hold
 * window modes, native status codes and menu flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using iMobility.Model;
using iMobility.Util;
using iMobility.View;
using sydeTix;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.ClientUtilitySDK;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.PluginConstants;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Presentation.Controls;
using sydeTix.SystemSettingsHelper;
using sydeTix.Presentation.Threading;
using sydeTix.Presentation.Utils;
using CNetwork = sydeTix.ClientDefinitions.CNetwork;
using MessageBox = System.Windows.MessageBox;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    public partial class MainWindowViewModel : BaseWindowViewModel
    {
        #region overrides/helper methods

        /// <summary>
        /// Runs the command string from settings on a pool thread, so ExecuteEPCmd cannot block the
        /// UI, and then shows the command, its return code and its output together.
        /// </summary>
        [Conditional("DEBUG")]
        private void TestExecuteEPCmd()
        {
            ManagedThreadPool.QueueUserWorkItem(o =>
            {
                string cmd = UISettings.Instance.TestEPCmd;
                string output;
                int result = Utils.ExecuteEPCmd(cmd, out output);
                MessageBoxToast.Show(
                    string.Format("Command: {0}\nResult: {1}\nOutput: {2}", cmd, result, output),
                    "Test ExecuteEPCmd");
            });
        }

        /// <summary>
        /// Builds the locale report on a pool thread and shows it in an EPCmdProxy message box that
        /// closes on its own after one minute.
        /// </summary>
        [Conditional("DEBUG")]
        private void TestGetUserLocale()
        {
            ManagedThreadPool.QueueUserWorkItem(o =>
            {
                StringBuilder sb = new StringBuilder();
                CurrentUserUtils.TestGetUserLocale(sb);
                sydeTix.EPcmdHelper.EPCmdProxy.Instance.MessageBoxEx(sb.ToString(), "Test GetUserLocale",
                    sydeTix.EPcmdHelper.EPCmdProxy.MsgBoxButton.OK, sydeTix.EPcmdHelper.EPCmdProxy.ToastUIIcon.None, TimeSpan.FromMinutes(1));
            });
        }

        /// <summary>
        /// The body is empty, so calls have no effect in any build.
        /// </summary>
        [Conditional("DEBUG")]
        void TestDispatcherQueue()
        {
        }

        [Conditional("DEBUG")]
        private void TestDisplayWorkingSet()
        {
        }

        /// <summary>
        /// The timer is created on the first call and reused after that; a later call only replaces
        /// _getTitleCallback, and the next tick reads the new callback from the field. Each second
        /// the callback runs on the timer's thread, and only the assignment to the title is posted
        /// to the dispatcher.
        /// </summary>
        [Conditional("DEBUG")]
        private void TestSetTitle(Func<string> getTitleCallback)
        {
            _getTitleCallback = getTitleCallback;
            _setTitleTimer = _setTitleTimer ?? new ManagedTimer("TestDispatcherQueue", TimeSpan.FromSeconds(1), (sender, e) =>
            {
                // Ticks that come before the window exists do nothing.
                if (_window != null)
                {
                    ShowTitle = true;
                    BaseViewModel.Dispatcher.BeginInvoke<string, string>(o => _window.Title = o, _getTitleCallback());
                }
            });
            _setTitleTimer.Start();
        }

        /// <summary>
        /// Closes any open browser login first, so the test always starts a fresh login with the
        /// URL from settings for the selected network.
        /// </summary>
        [Conditional("DEBUG")]
        private void TestBrowserLogin()
        {
            CloseBrowserLogin();
            ShowBrowserLogin(SelectedNetwork, UISettings.Instance.BrowserLoginURL);
        }

        /// <summary>
        /// Appends the configured test value to a fixed directive prefix and hands the result to
        /// the update processor on a pool thread.
        /// </summary>
        [Conditional("DEBUG")]
        private void TestConfigUpdate()
        {
            ManagedThreadPool.QueueUserWorkItem(o => _utilityMgr.ProcessDownloadedUpdate("Updater.SpecificReload.Directory "+ UISettings.Instance.TestConfigUpdate));
        }

        /// <summary>
        /// Builds one collection for each EnumSortVersionEx value, each from the same copy of the
        /// strings "0" to "99", syncs it to data, and reports the swap and comparison counts per
        /// algorithm.
        /// </summary>
        [Conditional("DEBUG")]
        private void TestSortVersions()
        {
            List<string> data = new List<string>();
            for (int x=0; x<100; ++x)
            {
                data.Add(x.ToString());
            }
            List<string> dataCopy = new List<string>(data);
            List<ObservableCollectionEx<string>> lists = new List<ObservableCollectionEx<string>>();
            StringBuilder text = new StringBuilder();
            foreach (EnumSortVersionEx algorithm in Enum.GetValues(typeof(EnumSortVersionEx)))
            {
                var fastList = new ObservableCollectionEx<string>(dataCopy) { SortVersion = algorithm };
                fastList.Sync(data, null);
                text.AppendFormat("{0}:\n    Swaps={1}\n    Comparisons={2}\n", algorithm,
                fastList.SwapCount,
                fastList.ComparisonCount);
            }
            // Removes the newline that ends the last algorithm's entry.
            text.Length -= 1;
            MessageBoxToast.ShowDialogEX(text.ToString(), "ObservableCollectionEx Sort Algorithms",
                MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Number of full rounds of queueSize jobs that TestThreadPool runs.
        /// </summary>
        private const int ThreadPoolTestLoopCount = 5;
        [Conditional("DEBUG")]
        private void TestThreadPool()
        {
            // Execute the test locally to avoid blocking the UI.
            ManagedThreadPool.QueueUserWorkItem(unused =>
            {
                // This value is both the semaphore's maximum count and the number of jobs per
                // round; each round releases exactly this many times before the waits drain it, so
                // the count never goes past the maximum.
                const int queueSize = 1024;

                // Starts at zero, so each WaitOne below returns only after one job has finished
                // and called Release.
                Semaphore semaphore = new Semaphore(0, queueSize);
                // A manual-reset gate that lets the first round's jobs pile up in the queue before
                // any of them runs. It is set after round one and not reset, so jobs in later
                // rounds run as soon as they are dequeued.
                ManualResetEvent signalStart = new ManualResetEvent(false);
                try
                {
                    signalStart.Reset();
                    for (int loop = 0; loop < ThreadPoolTestLoopCount; ++loop)
                    {
                        for (int x = 0; x < queueSize; ++x)
                        {
                            ManagedThreadPool.QueueUserWorkItem(
                                o =>
                                {
                                    signalStart.WaitOne();
                                    // The delay comes from the job index, from 0 to 9 ms; for
                                    // example, job 23 sleeps 23 % 10 = 3 ms.
                                    Thread.Sleep((int) o%10);
                                    semaphore.Release();
                                },
                                x);
                        }
                        signalStart.Set(); // Inform the threads to start pulling jobs from th queue.
                        for (int x = 0; x < queueSize; ++x)
                        {
                            // Wait for the threads to release this semaphore.
                            semaphore.WaitOne();
                        }
                    }
                }
                finally
                {
                    // The handles are closed in finally, so they are released even if queueing or
                    // a wait throws.
                    semaphore.Close();
                    signalStart.Close();
                }

                // The result is posted to the UI dispatcher because this code runs on a pool
                // thread.
                App.UiDispatcher.BeginInvoke(() =>
                    MessageBoxToast.ShowDialogEX(
                        "Thread Pool test completed successfully.",
                        "Thread Pool"));
            });
        }

        /// <summary>
        /// Changes the network list only when it has at least two entries, and only in the two test
        /// modes below. In NetworkSorting mode a random network is removed and a made-up Ethernet
        /// one is appended; for example, with 4 networks and x = 2 the third is removed and "Foo 2"
        /// is added. The refresh timer is then restarted at 3 seconds, so the list keeps changing
        /// on each refresh. In RemoveFirstNetwork mode the first network is dropped; other modes
        /// leave the list as it is.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="MR2.5 - BUGFIX")]
        [Conditional("DEBUG")]
        private void TestNetworkSorting(List<CNetwork> networks)
        {
            if (networks.Count > 1)
            {
                var random = new Random();
                switch (_testMode)
                {
                    case EnumTest.NetworkSorting:
                        int x = random.Next(networks.Count);
                        networks.RemoveAt(x);
                        networks.Add(new CNetwork(new UniqueNetworkId(new AdapterId(Guid.NewGuid()), "Foo " + x, EnumMediaType.Ethernet)));
                        _requestRefreshTimer.Interval = TimeSpan.FromSeconds(3);
                        _requestRefreshTimer.Start();
                        break;
                    case EnumTest.RemoveFirstNetwork:
                        networks.RemoveAt(0);
                        break;
                }
            }
        }
        /// <summary>
        /// Gives each item a random key and sorts by those keys. Equal items share one dictionary
        /// entry, and List.Sort is not stable, so ties can end up in any order.
        /// </summary>
        [Conditional("DEBUG")]
        private void RandomizeOrder<T>(List<T> items)
        {
            var random = new Random();
            var values = new Dictionary<T, int>();
            items.ForEach(o => values[o] = random.Next());
            items.Sort((x, y) => values[x].CompareTo(values[y]));
        }
        #region XAML Tests
        /// <summary>
        /// Appends ".png" if the name lacks it, draws the source at its natural size into a
        /// DrawingVisual, and renders it into a 96 DPI Pbgra32 bitmap. The bitmap size is the
        /// source size cut down to whole pixels, so a width of 31.7 gives 31 pixels. Errors are
        /// logged, not thrown.
        /// </summary>
        [Conditional("DEBUG")]
        private void SaveImageAsPng(string filename, Image image)
        {
            try
            {
                if (!Path.GetExtension(filename).Equals(".png", StringComparison.OrdinalIgnoreCase))
                {
                    filename += ".png";
                }
                DrawingVisual drawingVisual = new DrawingVisual();
                DrawingContext drawingContext = drawingVisual.RenderOpen();
                drawingContext.DrawImage(image.Source, new Rect(0, 0, image.Source.Width, image.Source.Height));
                // The drawing content is committed only when the context is closed, so Close must
                // come before Render.
                drawingContext.Close();
                RenderTargetBitmap bmp = new RenderTargetBitmap((int)image.Source.Width,
                    (int)image.Source.Height, 96, 96, PixelFormats.Pbgra32);
                bmp.Render(drawingVisual);
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));
                using (Stream stm = File.Create(filename))
                {
                    encoder.Save(stm);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }
        /// <summary>
        /// Searches merged dictionaries first, then the dictionary's own keys, and returns true if
        /// an image was found at any depth. The folder is created only when the first image turns
        /// up. Files are named after the resource key, so one key found in two dictionaries maps to
        /// the same file and the later one overwrites it.
        /// </summary>
        private bool ExtractXAMLImagesFromDictionary(string filepath, ResourceDictionary dict)
        {
            bool ret = false;
            foreach (ResourceDictionary subDict in dict.MergedDictionaries)
            {
                ret |= ExtractXAMLImagesFromDictionary(filepath, subDict);
            }
            foreach (object key in dict.Keys)
            {
                object value = dict[key];
                if (value is BitmapImage || value is DrawingImage)
                {
                    if (!Directory.Exists(filepath))
                    {
                        Directory.CreateDirectory(filepath);
                    }
                    string filename = Path.Combine(filepath, string.Format("{0}.{1}", key, "png"));
                    if (value is BitmapImage)
                    {
                        ImageUtils.SaveBitmapImageAsPng(filename, value as BitmapImage);
                    }
                    else if (value is DrawingImage)
                    {
                        // Looks the key up again through the application's resources, so a
                        // DrawingImage is resolved to whichever resource the app actually uses
                        // under that key, and it is then cloned into an unstretched Image.
                        var source = Application.Current.TryFindResource(key.ToString()) as ImageSource;
                        if (source != null)
                        {
                            var img = new Image();
                            img.Source = source.Clone();
                            img.Stretch = Stretch.None;
                        }
                    }
                    // Counts any BitmapImage or DrawingImage as found, whichever branch handled
                    // it.
                    ret = true;
                }
            }
            return ret;
        }
        /// <summary>
        /// Exports images to My Pictures\OMImages\ plus the skin's file name without extension; for
        /// example, the skin "Blue.xaml" gives ...\OMImages\Blue. Explorer is opened only when at
        /// least one image was found, and the path is quoted so spaces in it survive.
        /// </summary>
        [Conditional("DEBUG")]
        private void ExportXAMLImages()
        {
            bool exported = false;
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "OMImages");
            directory = Path.Combine(directory, Path.GetFileNameWithoutExtension(UISettings.Instance.Skin));
            foreach (ResourceDictionary dict in Application.Current.Resources.MergedDictionaries)
            {
                exported |= ExtractXAMLImagesFromDictionary(directory, dict);
            }
            if (exported)
            {
                Process.Start("Explorer.exe", String.Format("\"{0}\"", directory));
            }
        }

        #endregion
        /// <summary>
        /// Directory.GetFiles returns rooted paths, and Path.Combine returns its second argument
        /// when that argument is rooted, so outFile equals inFile. Each profile XML file is
        /// therefore unsecured in place.
        /// </summary>
        [Conditional("DEBUG")]
        private void UnsecureActiveProfile()
        {
            string dirPath = Utils.GetActiveProfilePath();
            foreach (string inFile in Directory.GetFiles(dirPath, "*.xml"))
            {
                string outFile = Path.Combine(dirPath, inFile);
                SecuredXML.UnSecure(outFile, outFile, SecuredXML.UnSecureOption.None);
            }
        }
        /// <summary>
        /// Runs only in ConnectionStatus test mode. It drives a made-up network named "Foo" through
        /// a link failure and a connecting action, sets a VPN status, and then shows two status
        /// items: one with a title and OK plus Close, and one with no title and only Close.
        /// </summary>
        [Conditional("DEBUG")]
        private void TestConnectionStatus(ConnectionMessageHelper cmh)
        {
            if (_testMode == EnumTest.ConnectionStatus)
            {
                ProcessFailure(GetNetwork(new UniqueNetworkId(
                    (AdapterId)"Adapter", "Foo", EnumMediaType.Ethernet)), 
                    ConnectionFailure.LinkFailure, 0, cmh);
                ProcessNetworkAction(GetNetwork(new UniqueNetworkId(
                    (AdapterId)"Adapter", "Foo", EnumMediaType.Ethernet)),
                    HotAction.Connecting, false);
                UpdateVPNConnectStatus("Connecting", false);
                new ConnectionStatusVMItem().Show("Foo Title", "OK Close...", MessageBoxImage.Question, ConnectionStatusButton.OK | ConnectionStatusButton.Close, true);
                new ConnectionStatusVMItem().Show(String.Empty, "No Title, Close Only...", MessageBoxImage.Asterisk, ConnectionStatusButton.Close);
            }
        }
        /// <summary>
        /// A one-shot timer with a zero interval runs the dialog away from the calling code. The
        /// first dialog offers Yes, No and Cancel with a 5 second time span, and a second toast
        /// reports which button was returned.
        /// </summary>
        [Conditional("DEBUG")]
        private void TestShowDialog()
        {
            EventHandler handler = (sender, e) =>
            {
                var show = TimeSpan.FromSeconds(5);
                var clickedButton = MessageBoxToast.ShowDialog("Click a button", "MessageBoxToast.ShowDialog", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation, MessageBoxResult.None, show, true);
                MessageBoxToast.Show(string.Format("'{0}' button clicked!", clickedButton), "MessageBoxToast.Show", MessageBoxButton.OK, MessageBoxImage.Hand);
            };
            new ManagedTimer("TEST_MESSAGEBOXTOAST", TimeSpan.Zero, handler) { AutoReset=false }.Start();
        }
        /// <summary>
        /// Tests a status item that hides after a delay, with a countdown that ticks once a second.
        /// When DelayHideEnabled changes, the timer stops, the text resets to "5 sec..." if
        /// delay-hide is on or time is still left, and the timer restarts only while delay-hide is
        /// on. The item is shown 3 seconds after the call, with a 5.1 second delay-hide.
        /// </summary>
        [Conditional("DEBUG")]
        private void TestDelayHide()
        {
            ConnectionStatusVMItem delayHideItem = new ConnectionStatusVMItem();
            int secondsLeft = 5;
            // The assignment inside the format call keeps secondsLeft equal to the number shown,
            // so each tick goes from "5 sec..." to "4 sec..." and so on.
            Action<int> setMessage = o => delayHideItem.ConnectionStatusMessage = string.Format("{0} sec...", secondsLeft = o);
            ManagedTimer updateTimeLeftTimer = new ManagedTimer("UpdateTimeLeft Timer", TimeSpan.FromSeconds(1), (sender, e) => setMessage(secondsLeft - 1));
            delayHideItem.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "DelayHideEnabled")
                {
                    updateTimeLeftTimer.IsEnabled = false;
                    if (delayHideItem.DelayHideEnabled || secondsLeft > 0)
                    {
                        setMessage(5);
                    }
                    updateTimeLeftTimer.IsEnabled = delayHideItem.DelayHideEnabled;
                }
            };
            EventHandler handler = (sender, e) => delayHideItem.Show("Delay Hide", "5 sec...", MessageBoxImage.Error,
                ConnectionStatusButton.OK | ConnectionStatusButton.Close, true, null, TimeSpan.FromSeconds(5.1));
            new ManagedTimer("TEST_DELAYHIDE", TimeSpan.FromSeconds(3), handler) { AutoReset=false }.Start();
        }

        /// <summary>
        /// Sends a message with embedded escaped double quotes, to check that the quotes survive
        /// the EPCmdProxy message box.
        /// </summary>
        [Conditional("DEBUG")]
        private void TestMessageWithQuotes()
        {
            sydeTix.EPcmdHelper.EPCmdProxy.Instance.UIMessageBoxNoAutoReset("Mobile Broadband-Verbindung wird in Trennung vom Netz f?hren, um die ?berm??ige Nutzung Geb?hren zu vermeiden. Symelor \"less expensive connection method.\"", "Open Mobile", "OK", "Warning", 0);
        }

        /// <summary>
        /// On the first call, arms the punk test when the current user matches a fixed user name and
        /// prepares a 5 second timer. Once armed, the timer is started only once per session.
        /// </summary>
        private void punkBravelix()
        {
            // _armed is a nullable flag: null means the user check has not run yet, so the check
            // and the Tick handler setup happen at most once.
            if (_armed == null)
            {
                bool test = Environment.UserName == "garrano";
                _armed = test;
                if (_armed == true)
                {
                    _punkTimer.Interval = TimeSpan.FromSeconds(5);
                    _punkTimer.Tick += punkTimer_Tick;
                }
            }
            // _underway is set before Start and is never cleared here, so the timer starts at most
            // once per session.
            if (_armed == true && !_underway)
            {
                _underway = true;
                _punkTimer.Start();
            }
        }

        /// <summary>
        /// Stopping on the first tick makes each start fire only once.
        /// </summary>
        void punkTimer_Tick(object sender, EventArgs e)
        {
            _punkTimer.Stop();
        }


        #endregion overrides/helper methods

        /// <summary>
        /// Keeps only the most recent message; each ConnectionMessage call overwrites the one
        /// before it, and Show decides how to display it.
        /// </summary>
        private class ConnectionMessageHelper
        {
            readonly MainWindowViewModel _viewModel;
            string _message;
            ConnectionMessageType _messageType;

            public ConnectionMessageHelper(MainWindowViewModel vm)
            {
                _viewModel = vm;
            }
            public void ConnectionMessage(string message, ConnectionMessageType messageType)
            {
                _message = message;
                _messageType = messageType;
            }
            public void Show()
            {
                // Nothing is shown until a message exists and the window is loaded.
                if (_message != null && _viewModel._window != null && _viewModel._window.IsLoaded)
                {
                    // Logging only changed text keeps repeated Show calls from writing the same
                    // entry to the session details more than once.
                    if (_viewModel._lastConnectionMessageLogged != _message)
                    {
                        // The assignment updates the last logged message and passes it to the log
                        // in the same expression.
                        ConnectionDetailsVM.Instance.LogSessionDetails(_viewModel._lastConnectionMessageLogged = _message);
                    }
                    try
                    {
                        switch (_messageType)
                        {
                            case ConnectionMessageType.Sticky:
                                // Sticky messages become a toast that stays for 10 seconds.
                                MessageBoxToast.Show(_message, ConnMgrTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, TimeSpan.FromSeconds(10));
                                break;
                            case ConnectionMessageType.Toast:
                                _viewModel._connectionStatus.ConnectionStatusMessage = _message;
                                break;
                            // Default messages go to both the status bar text and the status item;
                            // Toast messages go only to the status item.
                            default:
                                _viewModel.StatusMessageText = _message;
                                _viewModel._connectionStatus.ConnectionStatusMessage = _message;
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex);
                    }
                }
            }
        }

        private enum ConnectionMessageType
        {
            /// <summary>
            /// Zero is the default value, so a field that was never set takes the default branch in
            /// Show.
            /// </summary>
            Default = 0,
            Toast = 1,
            Sticky = 2
        }

        /// <summary>
        /// view model mode
        /// </summary>
        public enum EnumWindowMode
        {
            /// <summary>
            /// Zero is Undefined, so a field that was never assigned reads as Undefined.
            /// </summary>
            Undefined = 0,
            NetworksNotAvailable = 1,
            Search = 2,
            Full = 3,
            Mini = 4,
            WebWizard = 5
        }

        class CMenuEnabledState
        {
            public bool EnableTechSupport;
            public bool EnableConnectionHistory;
            public bool EnableSydeTixOnWeb;
            public bool EnableUpdateiPass;
            public bool EnableANControl;
            public CMenuEnabledState()
            {
            }
            /// <summary>
            /// Copies all five flags, so the new state does not change when the source is changed
            /// later.
            /// </summary>
            public CMenuEnabledState(CMenuEnabledState from)
            {
                EnableTechSupport = from.EnableTechSupport;
                EnableConnectionHistory = from.EnableConnectionHistory;
                EnableSydeTixOnWeb = from.EnableSydeTixOnWeb;
                EnableUpdateiPass = from.EnableUpdateiPass;
                EnableANControl = from.EnableANControl;
            }
        }

        //--- Essential to keep in sync with ConnMgr.cpp
        public enum EnumStatusCode
        {
            /// <summary>
            /// The values run from 0 to 24 with no gaps and must match the native side, so add new
            /// codes at the end rather than renumbering existing ones.
            /// </summary>
            NoMessage = 0,
            Manual = 1,
            SearchingForService = 2,
            ServiceNotRunning = 3,
            SearchingForNetworks = 4,
            RestartingService = 5,
            NetworksAvailable = 6,
            NetworksNotAvailable = 7,
            ResumeMode = 8,
            SuspendMode = 9,
            ProfileNotFound = 10,
            ProfileCorrupt = 11,
            ProfileUpdateInProgress = 12,
            ConnectionCancelled = 13,
            ConnectionStarted = 14,
            CredentialsRequired = 15,
            RepeatAuthentication = 16,
            Authenticating = 17,
            AuthenticationSucceeded = 18,
            AuthenticationFailure = 19,
            Connected = 20,
            WebWizard = 21,
            ClientDeactivated = 22,
            WebWizardActivationInProgress = 23,
            AccountsUpdateInProgress = 24
        }
    }
}
