using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using iMobility.Resources;
using iMobility.Util;
using sydeTix.ClientUtilitySDK;
using sydeTix.Logger;
using sydeTix.Presentation.Threading;

namespace iMobility.ViewModel
{
    internal class AboutViewModel : BaseWindowViewModel
    {
        private static readonly IAppLog _log;
        private static readonly ResourceDictionary _aboutInfoResources;
        private static readonly String _productBuildDate;
        private static readonly String _assemblyCopyright;

        /// <summary>
        /// Set when an instance starts its loader thread; the thread sets it back to null once its
        /// result is posted.
        /// </summary>
        private Thread _populateAboutFlowDocumentThread;

        static AboutViewModel()
        {
            _log = new AppLog("", true);
            _aboutInfoResources = new ResourceDictionary { Source = new Uri("/Resources/AboutInfo/AboutInfoResources.xaml", UriKind.Relative) };

            // Read once from this assembly's own file and formatted with the RFC 1123 pattern "R";
            // the value is not converted to local or universal time first.
            _productBuildDate = RetrieveLinkerTimestamp().ToString("R");
            _assemblyCopyright = StringTable.Get(SRID.Assembly_Copyright, "Copyright © 2010-2015 sydeTix, Inc. All Rights Reserved");

            if (System.Globalization.CultureInfo.CurrentUICulture.LCID == System.Globalization.CultureInfo.GetCultureInfo("en-US").LCID)
            {
                // Assert that the AssemblyCopyrightAttribute matches the value in the StringTable.
                Logic.Assert(_assemblyCopyright == Utils.AssemblyCopyright, "AssemblyCopyrightAttribute does not match value in StringTable.");
            }
        }

        /// <summary>
        /// Instance field initializers run after the static constructor, so the dictionary is
        /// already loaded; the view shows this placeholder until SetAboutFlowDoc replaces it.
        /// </summary>
        private FlowDocument _aboutFlowDoc = GetFlowDocument("GatheringAboutInfo");

        public AboutViewModel()
        {
            FormStatus = EnumFormStatus.INITIALIZING;

            _populateAboutFlowDocumentThread = ManagedThread.CreateThread("PopulateAboutFlowDocument Thread", new ThreadStart(PopulateAboutFlowDocumentThreadProc));
            // A background thread, so an unfinished lookup does not keep the process alive after
            // the window closes.
            _populateAboutFlowDocumentThread.IsBackground = true;
            _populateAboutFlowDocumentThread.Start();
        }

        protected override void CleanUp()
        {
        }

        #region Properites
        public String ProductBuildDate
        {
            get 
            { 
                return _productBuildDate;
            }
        }

        public FlowDocument AboutFlowDoc
        {
            get { return _aboutFlowDoc; }
            private set
            {
                SetValue(ref _aboutFlowDoc, value, "AboutFlowDoc");
            }
        }

        public Version ProductVersion
        {
            get { return Utils.ProductVersion; }
        }

        public String ProductTitle
        {
            get { return Utils.ProductTitle; }
        }

        public String AssemblyCopyright
        {
            get
            {
                return _assemblyCopyright;
            }
        }

        #endregion

        private void PopulateAboutFlowDocumentThreadProc()
        {
            #region Retrieve about info from the plugin
            String plugInAboutInfo = String.Empty;

            IClientUtilityMgr m_cManager = new ClientUtilityMgr();
            if (m_cManager != null)
            {
                // Retrieving AboutInfo details from Connectivity plugin
                // Retrieve about info from the plugin.
                var profileDetails = m_cManager.GetProfileDetails(UIConfig.Instance.HasRebrand ? UIConfig.Instance.ReBrand.TitleText : String.Empty);
                if (profileDetails != null && profileDetails.Count > 0)
                {
                    // Determine if the plugin reported an override to the about info with a path to a file.
                    var firstProfileDetailMaybe = profileDetails[0];
                    // Only the first detail is checked for a file reference; when it has one, the
                    // other details are ignored.
                    if (!String.IsNullOrEmpty(firstProfileDetailMaybe) && firstProfileDetailMaybe.Contains("AboutInfoFile"))
                    {
                        // The file containing the about info can be reported at file path.
                        String filePath = null;
                        // Takes the text between the first two double quotes as the path. For a
                        // detail AboutInfoFile="C:\a.xaml", the start moves past the first quote
                        // and Substring returns C:\a.xaml.
                        var firstDoubleQuoteMaybe = firstProfileDetailMaybe.IndexOf('"');
                        if (firstDoubleQuoteMaybe >= 0)
                        {
                            firstDoubleQuoteMaybe++;
                            var secondDoubleQuoteMaybe = firstProfileDetailMaybe.IndexOf('"', firstDoubleQuoteMaybe);
                            filePath = firstProfileDetailMaybe.Substring(firstDoubleQuoteMaybe, secondDoubleQuoteMaybe - firstDoubleQuoteMaybe);
                        }

                        // Load the about info from that file.
                        if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath))
                        {
                            try
                            {
                                plugInAboutInfo = File.ReadAllText(filePath);
                            }
                            catch
                            {
                                // Push this issue silently.
                            }
                        }
                    }
                    else
                    {
                        // Without a file reference, all details are joined with no separator and
                        // treated as XAML text.
                        System.Text.StringBuilder sb = new System.Text.StringBuilder(plugInAboutInfo);
                        profileDetails.ForEach(x => sb.Append(x));

                        plugInAboutInfo = sb.ToString();
                    }
                }
            }
            #endregion

            // Parsing is posted to the UI dispatcher because the view reads AboutFlowDoc on the UI
            // thread and a FlowDocument belongs to the thread that creates it. BeginInvoke returns
            // at once, so this thread does not wait.
            BaseViewModel.Dispatcher.BeginInvoke(new Action<String>(SetAboutFlowDoc), plugInAboutInfo);
            _populateAboutFlowDocumentThread = null;
        }

        /// <summary>
        /// Looks the key up in the shared dictionary and casts it; the placeholder, default and
        /// error documents are fetched this way.
        /// </summary>
        private static FlowDocument GetFlowDocument(String resourceId)
        {
            return (FlowDocument)_aboutInfoResources[resourceId];
        }

        /// <summary>
        /// Runs on the UI thread. Null or empty text selects the default document, and text that
        /// XamlReader cannot parse is logged and selects the error document.
        /// </summary>
        private void SetAboutFlowDoc(String flowDocument)
        {
            if (String.IsNullOrEmpty(flowDocument))
            {
                AboutFlowDoc = GetFlowDocument("DefaultAboutInfo");
            }
            else
            {
                try
                {
                    byte[] bytes = null;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        bytes = System.Text.Encoding.UTF8.GetBytes(flowDocument);
                        ms.Write(bytes, 0, bytes.Length);
                        // Write leaves the position at the end, so the stream is rewound for
                        // XamlReader to read from the first byte.
                        ms.Seek(0, System.IO.SeekOrigin.Begin);

                        AboutFlowDoc = (XamlReader.Load(ms) as FlowDocument);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    AboutFlowDoc = GetFlowDocument("ErrorAboutInfo");
                }
            }

            // Reached on every path, ending the INITIALIZING status set by the constructor.
            FormStatus = EnumFormStatus.CLEAR_MESSAGE;
        }

        /// <summary>
        /// Reads the first 2048 bytes of this assembly's file and takes the link time from the PE
        /// header. The 32-bit value at offset 60 gives the PE header's offset, and the 32-bit value
        /// 8 bytes past it holds seconds since the Unix epoch.
        /// </summary>
        private static DateTime RetrieveLinkerTimestamp()
        {
            string filePath = typeof(AboutViewModel).Assembly.Location;
            byte[] b = new byte[2048];
            System.IO.Stream s = null;

            try
            {
                s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            int peHeaderOffset = BitConverter.ToInt32(b, 60);
            int secondsSince1970 = BitConverter.ToInt32(b, peHeaderOffset + 8);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            // For example, a stored value of 86400 gives one day past the epoch; the result has
            // unspecified DateTimeKind.
            dt = dt.AddSeconds(secondsSince1970);
            return dt;
        }

    }
}
