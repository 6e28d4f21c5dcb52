/*
 * Wraps a pre-login status reply as typed properties over the base message's parameters
 * dictionary, one key constant per property. Values set here are held by the base class and read
 * back by ToString. The reply message is stored and returned unchanged, while the retry count is
 * stored as text and parsed on each read.
 */
using System;
using System.Text;
using sydeTix.Logger;
using sydeTix.GISUtil;

namespace sydeTix.GISUtil
{
    [Serializable]
    public class GISPreLoginStatusMessage : GISMessage
    {
        public const String REPLY_MESSAGE       = "ReplyMessage"      ;
        public const String RETRY_COUNT         = "RetryCount"        ;
        public GISPreLoginStatusMessage(IAppLog log) : base(log)
        {
        }

        /// <summary>
        /// Chains implicitly to the base class's parameterless constructor, so no log is handed
        /// over.
        /// </summary>
        public GISPreLoginStatusMessage()
        {
        }

        public String ReplyMessage
        {
            get
            {
                String val = null;
                if (parameters.ContainsKey(REPLY_MESSAGE))
                {
                    val = (String)parameters[REPLY_MESSAGE];
                }
                return val;
            }
            set
            {
                parameters[REPLY_MESSAGE] = value;
            }
        }

        public int RetryCount
        {
            get
            {
                // The "as String" test makes a missing key, a non-string value or an empty string
                // all read as 0. A non-numeric string still reaches Convert.ToInt32 and throws
                // FormatException.
                if (parameters.ContainsKey(RETRY_COUNT) && !String.IsNullOrEmpty(parameters[RETRY_COUNT] as String))
                {
                    return System.Convert.ToInt32(parameters[RETRY_COUNT]);
                }
                return 0;
            }
            set
            {
                // Stored as decimal text: 3 becomes "3" and reads back as 3.
                parameters[RETRY_COUNT] = System.Convert.ToString(value);
            }
        }

        
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\n [GISPreLoginStatusMessage] : ")
                .Append("\n\t").Append("ReplyMessage    : ").Append(ReplyMessage)
                .Append("\n\t").Append("RetryCount      : ").Append(RetryCount)
                .Append("\n\t").Append("Message Type    : ").Append(MessageType)
                .Append("\n\t").Append("Response Code   : ").Append(ResponseCode);
            return sb.ToString();
        }
    }
    
}
