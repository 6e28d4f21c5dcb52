using System;
using sydeTix.ConfigMgr;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.SensitiveDataStore
{
    public delegate void ClientIDChangedCallback();

    /// <summary>
    /// The unique session id: the dialer id the client-id server assigned to this client and the
    /// dialer counter, counted up for every connection attempt. Both are kept in the USID node of
    /// SPAP.xml; a client that has no dialer id yet has DEFAULT_ID.
    /// </summary>
    public class USID
    {
        public const string DEFAULT_ID = "00000000";
        public const int DEFAULT_Counter = 0;

        private const string DIALER_ID_PATH = "USID/DialerId";
        private const string DIALER_COUNTER_PATH = "USID/DialerCounter";

        private static readonly USID _instance = new USID();
        private static readonly object _lock = new object();
        private readonly IAppLog _log = new AppLog("USID: ", true);
        private string _currentSessionId = string.Empty;

        private event ClientIDChangedCallback ClientIDChanged;

        private USID()
        {
        }

        public static USID Instance
        {
            get { return _instance; }
        }

        public string GetDialerId()
        {
            return SPAPUtils.Instance.ReadValue(DIALER_ID_PATH);
        }

        public string GetDialerCounter()
        {
            return SPAPUtils.Instance.ReadValue(DIALER_COUNTER_PATH);
        }

        /// <summary>
        /// Counts one more connection attempt; a counter that does not read as a number starts
        /// again from DEFAULT_Counter.
        /// </summary>
        public void IncrementDialerCounter()
        {
            lock (_lock)
            {
                long counter;
                if (!long.TryParse(GetDialerCounter(), out counter))
                {
                    counter = DEFAULT_Counter;
                }
                SPAPUtils.Instance.WriteValue(DIALER_COUNTER_PATH, (counter + 1).ToString());
            }
        }

        /// <summary>
        /// The session id of this attempt: dialer id, dialer counter and the iSEEL bit (1 when
        /// the credentials are iSEEL encrypted). It is also the current session id until the next
        /// one is made.
        /// </summary>
        public string GetUniqueSessionId(bool iSEELEnabled)
        {
            _currentSessionId = string.Format("{0}{1}{2}", GetDialerId(), GetDialerCounter(), iSEELEnabled ? "1" : "0");
            return _currentSessionId;
        }

        public string GetCurrentSessionID()
        {
            return _currentSessionId;
        }

        /// <summary>
        /// Asks the client-id server of the profile for a dialer id. A new id starts the counter
        /// again and is announced to the subscribers; when the server gives none, the id stays.
        /// </summary>
        public void ObtainDialerId()
        {
            string url = ConfigManager.ConfigManagerInstance.GetDialerIdServerURL();
            if (string.IsNullOrEmpty(url))
            {
                _log.Error("No dialer id server is configured");
                return;
            }
            string dialerId = new HttpClient("sydeTixConnect", _log).GetData(url, HttpClient.FORM_URLENCODED).Trim();
            if (string.IsNullOrEmpty(dialerId) || dialerId == GetDialerId())
            {
                _log.Info("No new dialer id from {0}", url);
                return;
            }
            lock (_lock)
            {
                SPAPUtils.Instance.WriteValue(DIALER_ID_PATH, dialerId);
                SPAPUtils.Instance.WriteValue(DIALER_COUNTER_PATH, DEFAULT_Counter.ToString());
            }
            _log.Info("Dialer id changed to {0}", dialerId);
            ClientIDChangedCallback changed = ClientIDChanged;
            if (changed != null)
            {
                changed();
            }
        }

        public void SubcribeClientIDChangedEvent(ClientIDChangedCallback callback)
        {
            ClientIDChanged += callback;
        }

        public void UnSubcribeClientIDChangedEvent(ClientIDChangedCallback callback)
        {
            ClientIDChanged -= callback;
        }
    }
}
