/*
 * Wraps a parsed authentication reply and exposes the reply text and the login-results, logoff and
 * redirection URLs that GISMessage.Parse stores in the shared parameters dictionary. Each property
 * is a thin view over one key: getters return null for an absent entry, and setters add or
 * overwrite it. The keys are the element names below, matched case-sensitively, so changing a
 * constant changes which XML element feeds the property.
 */
using System;
using System.Text;
using sydeTix.Logger;

namespace sydeTix.GISUtil
{
    [Serializable]
    public class GISAuthReplyMessage : GISMessage
    {
        public GISAuthReplyMessage(IAppLog log)
            : base(log)
        {
        }

        public GISAuthReplyMessage()
        {
        }

        #region Public Properties

        public string ReplyMessage
        {
            get
            {
                string result = null;
                if (parameters.ContainsKey(REPLY_MESSAGE))
                {
                    // The cast throws InvalidCastException if the entry holds anything but a
                    // string or null. The base Parse only stores reader text, which is a string.
                    result = (string)parameters[REPLY_MESSAGE];
                }
                return result;
            }

            set
            {
                parameters[REPLY_MESSAGE] = value;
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

        public string LogoffURL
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

            // Reply fields print first, then base fields. An absent string field appends nothing,
            // but MessageType or ResponseCode throws KeyNotFoundException if its key is missing.
            data.Append("\n [GISAuthReplyMessage] : ")
                .Append("\n\t").Append("ReplyMessage    : ").Append(ReplyMessage)
                .Append("\n\t").Append("LoginResultsURL : ").Append(LoginResultsURL)
                .Append("\n\t").Append("LogoffURL       : ").Append(LogoffURL)
                .Append("\n\t").Append("RedirectionURL  : ").Append(RedirectionURL)
                .Append("\n\t").Append("Message Type    : ").Append(this.MessageType)
                .Append("\n\t").Append("Response Code   : ").Append(ResponseCode);
            return data.ToString();
        }

        public const string REPLY_MESSAGE = "ReplyMessage";
        public const string LOGIN_RESULTS_URL = "LoginResultsURL";
        public const string LOGOFF_URL = "LogoffURL";
        public const string REDIRECTION_URL = "RedirectionURL";
    }
}
