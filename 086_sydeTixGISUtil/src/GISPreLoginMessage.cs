/*
 * Wraps a parsed pre-login message and exposes method, URL, width, height, retry limit and results
 * URL over the base parameters dictionary. All values arrive from XML as text. Width and Height
 * stay strings, while RetryLimit is converted on each read and stored back as text on write. The
 * two MF constants are public values for callers; nothing in this class compares PreLoginMethod
 * with them.
 */
using System;
using System.Text;
using sydeTix.Logger;

namespace sydeTix.GISUtil
{
    [Serializable]
    public class GISPreLoginMessage : GISMessage
    {
        public GISPreLoginMessage(IAppLog log)
            : base(log)
        {
        }

        public const string GIS_PRELOGIN_METHOD_VIEWACK = "MF.1";
        public const string GIS_PRELOGIN_METHOD_VIEWQUERY = "MF.2";
        /// <summary>
        /// These keys must equal the XML element names exactly, because the base parser uses
        /// element names as case-sensitive dictionary keys.
        /// </summary>
        public const string PRE_LOGIN_METHOD = "PreLoginMethod";
        public const string PRE_LOGIN_URL = "PreLoginURL";
        public const string WIDTH = "Width";
        public const string HEIGHT = "Height";
        public const string RETRY_LIMIT = "RetryLimit";
        public const string PRE_LOGIN_RESULTS_URL = "PreLoginResultsURL";

        #region Public Properties

        public string PreLoginMethod
        {
            get
            {
                string result = null;
                if (parameters.ContainsKey(PRE_LOGIN_METHOD))
                {
                    // Returns null when the element was absent, so callers must handle a pre-login
                    // message with no method.
                    result = (string)parameters[PRE_LOGIN_METHOD];
                }
                return result;
            }

            set
            {
                parameters[PRE_LOGIN_METHOD] = value;
            }
        }

        public string PreLoginURL
        {
            get
            {
                string result = null;
                if (parameters.ContainsKey(PRE_LOGIN_URL))
                {
                    result = (string)parameters[PRE_LOGIN_URL];
                }
                return result;
            }

            set
            {
                parameters[PRE_LOGIN_URL] = value;
            }
        }

        public string Width
        {
            get
            {
                string result = null;
                if (parameters.ContainsKey(WIDTH))
                {
                    result = (string)parameters[WIDTH];
                }
                return result;
            }

            set
            {
                parameters[WIDTH] = value;
            }
        }

        public string Height
        {
            get
            {
                string result = null;
                if (parameters.ContainsKey(HEIGHT))
                {
                    result = (string)parameters[HEIGHT];
                }
                return result;
            }

            set
            {
                parameters[HEIGHT] = value;
            }
        }

        public int RetryLimit
        {
            get
            {
                // Unlike the base int getters, this one does not cache and converts on every read.
                // A missing key, a non-string entry or empty text gives 0, "4" gives 4, and text
                // such as "x" throws FormatException.
                if (parameters.ContainsKey(RETRY_LIMIT)
                        && !string.IsNullOrEmpty(parameters[RETRY_LIMIT] as string))
                {
                    return Convert.ToInt32(parameters[RETRY_LIMIT]);
                }
                else
                {
                    return 0;
                }
            }

            set
            {
                // Stored as text, the same form the getter reads.
                parameters[RETRY_LIMIT] = value.ToString();
            }
        }

        public string PreLoginResultsURL
        {
            get
            {
                string result = null;
                if (parameters.ContainsKey(PRE_LOGIN_RESULTS_URL))
                {
                    result = (string)parameters[PRE_LOGIN_RESULTS_URL];
                }
                return result;
            }

            set
            {
                parameters[PRE_LOGIN_RESULTS_URL] = value;
            }
        }
        #endregion
        
        public override string ToString()
        {
            StringBuilder data = new StringBuilder();

            // Reading RetryLimit here can throw on non-numeric text, and MessageType and
            // ResponseCode throw if absent. Calling ToString on an incomplete message can
            // therefore raise an exception.
            data.Append("\n [GISPreLoginMessage] : ")
                .Append("\n\t").Append("PreLoginMethod  : ").Append(PreLoginMethod)
                .Append("\n\t").Append("PreLoginURL     : ").Append(PreLoginURL)
                .Append("\n\t").Append("Width           : ").Append(Width)
                .Append("\n\t").Append("Height          : ").Append(Height)
                .Append("\n\t").Append("RetryLimit      : ").Append(RetryLimit)
                .Append("\n\t").Append("PreLoginResultsURL     : ").Append(PreLoginResultsURL)
                .Append("\n\t").Append("Message Type    : ").Append(this.MessageType)
                .Append("\n\t").Append("Response Code   : ").Append(ResponseCode);
            return data.ToString();
        }

    }
}
