/*
 * Writes service status and auto-connect state to an XML file under the logged-on user's local
 * application data. A single shared instance subscribes its own handler to a private event in its
 * constructor, so each SetData call runs that handler synchronously on the caller's thread. The
 * handler resolves the user's folder under impersonation, then writes the file while holding a
 * machine-wide named mutex.
 */
using System;
using System.IO;
using System.Threading;

namespace sydeTix.galroLor
{
    public class WinTouchDetector
    {
        /// <summary>
        /// Constructor wiring means the event always has this one subscriber, since the event is
        /// private.
        /// </summary>
        private WinTouchDetector()
        {
            dataChangeNotification += OnDataUpdated;
        }

        static readonly WinTouchDetector _instance = new WinTouchDetector();

        public static WinTouchDetector GetInstance()
        {
            return _instance;
        }

        public delegate void WinTouchDetectorDelegate(WinTouchInteropData eventParams);

        private event WinTouchDetectorDelegate dataChangeNotification;

        /// <summary>
        /// Raises the event, which synchronously writes the file; the null check covers the case
        /// with no subscribers.
        /// </summary>
        public void SetData(WinTouchInteropData dataParams)
        {
            if (dataChangeNotification != null)
                dataChangeNotification(dataParams);
        }

        private void OnDataUpdated(WinTouchInteropData data)
        {
            // Stays empty if impersonation or the folder lookup throws, and the empty path then
            // skips writing entirely.
            string userAppDataFolderPath = string.Empty;
            CurrentUserUtils utils = new CurrentUserUtils();
            try
            {
                utils.ImpersonateCurrentLoggedOnUser();
                userAppDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                utils.UndoImpersonateCurrentLoggedOnUser();
            }
            catch (Exception)
            {
            }

            if (!string.IsNullOrEmpty(userAppDataFolderPath))
            {
                string filePath = userAppDataFolderPath + @"\Packages\661EFAD2.OpenMobile_dx99svjy3pvea\LocalState\";
                // Nothing is written unless this package folder already exists; the directory is
                // never created here.
                if (Directory.Exists(filePath))
                {
                    System.Xml.XmlWriterSettings xmlWriterSettings = new System.Xml.XmlWriterSettings();
                    xmlWriterSettings.Indent = true;
                    // The named mutex serializes access to the XML file. A one-second wait that
                    // times out still lets the write proceed, so isMutexLocked records whether
                    // ownership was actually obtained.
                    Mutex mutex = new System.Threading.Mutex(false, "OneInstance");
                    bool isMutexLocked = mutex.WaitOne(1000);
                    try
                    {
                        using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(filePath + "WinTouchInterop.xml", xmlWriterSettings))
                        {
                            System.Xml.Linq.XElement InteropElements = new System.Xml.Linq.XElement("WinTouchInterop",
                                 new System.Xml.Linq.XElement("ServiceStatus", data.ServiceStatus.ToString()),
                                 new System.Xml.Linq.XElement("AutoConnect", data.Autoconnect ? "Yes" : "No"));

                            var docXml = new System.Xml.Linq.XDocument(InteropElements);
                            docXml.Save(writer);
                        }
                    }
                    finally
                    {
                        // ReleaseMutex throws when called by a thread that does not own the mutex,
                        // so release is skipped when the wait timed out.
                        if (isMutexLocked)
                            mutex.ReleaseMutex();
                        mutex.Dispose();
                    }
                }
            }
        }
    }
}
