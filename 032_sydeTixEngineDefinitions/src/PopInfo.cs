/*
 * A serializable holder for a suffix, a prefix, an ISEELEnabled flag, an auth format string and a
 * UsidReqd flag. Each is a plain property over a private field with no checks, so unset strings
 * read null and flags false.
 */
using System;

namespace sydeTix.EngineDefinitions
{
    [Serializable]
    public class PopInfo
    {
        private string _suffix;
        private string _prefix;
        private bool _isISEELEnabled;
        private string _authFormat;
        private bool _isUsidReqd;

        public string PopSuffix
        {
            get {return _suffix;}
            set {_suffix = value;}
        }

        public string PopPrefix
        {
            get { return _prefix; }
            set { _prefix = value; }
        }

        public bool ISEELEnabled
        {
            get { return _isISEELEnabled; }
            set { _isISEELEnabled = value; }
        }

        public string AuthFormat
        {
            get { return _authFormat; }
            set { _authFormat = value; }
        }

        public bool UsidReqd
        {
            get { return _isUsidReqd; }
            set { _isUsidReqd = value; }
        }
    }
}
