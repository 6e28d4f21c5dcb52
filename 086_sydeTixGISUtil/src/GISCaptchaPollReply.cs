/*
 * Holds a parsed captcha poll reply and exposes its reply text and retry count from the parameters
 * that GISMessage.Parse fills. GISCaptchaMessageParser creates it when the root element is
 * CaptchaPollReply.
 */
using System;
using sydeTix.Logger;

namespace sydeTix.GISUtil
{
    [Serializable]
    public class GISCaptchaPollReply : GISMessage
    {
        public GISCaptchaPollReply(IAppLog log)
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
                // The conversion is cached: the first read replaces text such as "3" with the int
                // 3, or with -1 if the text is not a number, so later reads skip parsing. A
                // missing Retry entry throws KeyNotFoundException.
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
