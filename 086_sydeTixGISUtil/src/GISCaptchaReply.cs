/*
 * Holds a parsed captcha reply, with typed access to its reply text and retry count over the base
 * parameters dictionary. GISCaptchaMessageParser builds it for a CaptchaReply root element.
 */
using System;
using sydeTix.Logger;

namespace sydeTix.GISUtil
{
    [Serializable]
    public class GISCaptchaReply : GISMessage
    {
        public GISCaptchaReply(IAppLog log)
            : base(log)
        {
        }

        #region Public Properties

        /// <summary>
        /// Reply Message
        /// </summary>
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

        /// <summary>
        /// Retry
        /// </summary>
        public int Retry
        {
            get
            {
                // The first read converts the text and writes the int back, so "2" becomes 2 and
                // later reads return the cached value. Unparsable text is stored as -1, and an
                // absent key throws KeyNotFoundException.
                if (parameters[RETRY] is string)
                {
                    try
                    {
                        parameters[RETRY] = int.Parse(parameters[RETRY] as string);
                    }
                    catch (Exception)
                    {
                        parameters[RETRY] = -1;
                    }
                }
                return (int)parameters[RETRY];
            }

            set
            {
                parameters[RETRY] = value;
            }
        }

        #endregion

        public const string REPLY_MESSAGE = "ReplyMessage";
        public const string RETRY = "Retry";
    }

}
