/*
 * Wraps a parsed authentication poll reply and gives typed access to the delay, the three URLs and
 * the reply text, all held in the key/value store inherited from GISMessage. Values arrive as
 * strings when the base Parse copies element text into the store. Each property reads or writes
 * the entry keyed by one of the constants at the bottom. String getters return null when the key
 * is absent, so a reply without that element reads the same as one never parsed. ToString also
 * reads MessageType and ResponseCode, so both entries must be present.
 */
using System;
using System.Text;
using sydeTix.Logger;

namespace sydeTix.GISUtil
{
    [Serializable]
    public class GISAuthPollReplyMessage : GISMessage
    {
        public GISAuthPollReplyMessage(IAppLog log)
            : base(log)
        {
        }

        public GISAuthPollReplyMessage()
        {
        }

        #region Public Properties
 
        public int Delay
        {
            get
            {
                // A missing key, a non-string entry or empty text all give 0. Text such as "30"
                // converts to 30, while text such as "abc" makes Convert.ToInt32 throw
                // FormatException.
                if (parameters.ContainsKey(DELAY)
                        && !string.IsNullOrEmpty(parameters[DELAY] as string))
                {
                    return Convert.ToInt32(parameters[DELAY]);
                }
                else
                {
                    return 0;
                }
            }

            set
            {
                // The value is stored as text, the form the getter expects. An int stored directly
                // would fail the 'as string' test and read back as 0.
                parameters[DELAY] = Convert.ToString(value);
            }
        }

            
        public string LoginResultsURL
        {
            get
            {
                string result = null;
                if (parameters.ContainsKey(LOGIN_RESULTS_URL))
                {
                    result = (string)parameters[LOGIN_RESULTS_URL];
                }
                return result;
            }

            set
            {
                parameters[LOGIN_RESULTS_URL] = value;
            }
        }

        public string ReplyMessage
        {
            get
            {
                string result = null;
                if (parameters.ContainsKey(REPLY_MESSAGE))
                {
                    result = (string)parameters[REPLY_MESSAGE];
                }
                return result;
            }

            set
            {
                parameters[REPLY_MESSAGE] = value;
            }
        }

        public string LogOffURL
        {
            get
            {
                string result = null;
                if (parameters.ContainsKey(LOGOFF_URL))
                {
                    result = (string)parameters[LOGOFF_URL];
                }
                return result;
            }

            set
            {
                parameters[LOGOFF_URL] = value;
            }
        }

        public string RedirectionURL
        {
            get
            {
                string result = null;
                if (parameters.ContainsKey(REDIRECTION_URL))
                {
                    result = (string)parameters[REDIRECTION_URL];
                }
                return result;
            }

            set
            {
                parameters[REDIRECTION_URL] = value;
            }
        }

        #endregion

        public override string ToString()
        {
            StringBuilder data = new StringBuilder();

            data.Append("\n [GISAuthPollReplyMessage] : ")
                .Append("\n\t").Append("Delay           : ").Append(Delay)
                .Append("\n\t").Append("LoginResultsURL : ").Append(LoginResultsURL)
                .Append("\n\t").Append("ReplyMessage    : ").Append(ReplyMessage)
                .Append("\n\t").Append("LogoffURL       : ").Append(LogOffURL)
                .Append("\n\t").Append("RedirectionURL  : ").Append(RedirectionURL)
                .Append("\n\t").Append("Message Type    : ").Append(this.MessageType)
                .Append("\n\t").Append("Response Code   : ").Append(ResponseCode);
            return data.ToString();
        }

        /// <summary>
        /// The keys must equal the XML element names exactly, because the base parser uses element
        /// names as keys under the dictionary's default case-sensitive comparer. LOGOFF_URL is
        /// "LogoffURL" even though the property is spelled LogOffURL.
        /// </summary>
        public const string DELAY = "Delay";
        public const string LOGIN_RESULTS_URL = "LoginResultsURL";
        public const string REPLY_MESSAGE = "ReplyMessage";
        public const string LOGOFF_URL = "LogoffURL";
        public const string REDIRECTION_URL = "RedirectionURL";
    }
}
