/*
 * Holds the credentials a user supplies for a VPN login: user name, password, domain, PIN, and
 * current and next passcodes. All six start as empty strings rather than null. CopyFrom overwrites
 * every one from another instance, which lets VpnAccountInfoProvidedEvent keep its own snapshot
 * instead of the caller's object.
 */
namespace sydeTix.VPNAssistantPlugin
{
    public class VPNUserInfo
    {
        public string UserName
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        public string Domain
        {
            get
            {
                return _domain;
            }
            set
            {
                _domain = value;
            }
        }

        public string Pin
        {
            get
            {
                return _pin;
            }
            set
            {
                _pin = value;
            }
        }

        public string CurrentPasscode
        {
            get
            {
                return _currentPasscode;
            }
            set
            {
                _currentPasscode = value;
            }
        }

        public string NextPasscode
        {
            get
            {
                return _nextPasscode;
            }
            set
            {
                _nextPasscode = value;
            }
        }

        /// <summary>
        /// Copies field by field, and strings are immutable, so the two instances stay independent
        /// afterwards; null properties on the source are copied as null, and a null argument throws
        /// NullReferenceException at the first read.
        /// </summary>
        public void CopyFrom(VPNUserInfo info)
        {
            _username = info.UserName;
            _password = info.Password;
            _domain = info.Domain;
            _pin = info.Pin;
            _currentPasscode = info.CurrentPasscode;
            _nextPasscode = info.NextPasscode;
        }

        private string _username = "";
        private string _password = "";
        private string _domain = "";
        private string _pin = "";
        private string _currentPasscode = "";
        private string _nextPasscode = "";
    }
}
