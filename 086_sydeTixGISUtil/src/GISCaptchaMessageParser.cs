/*
 * Finds a captcha reply or captcha poll reply block in a text buffer and turns it into a
 * GISCaptchaReply or GISCaptchaPollReply. ParseCaptcha drives the work: ExtractCaptchaBody cuts
 * out the block with its start and end tags, CleanupXml escapes stray ampersands, and Parse picks
 * the message class from the root element and lets GISMessage.Parse fill its parameters.
 * IsCaptchaAvailable checks for the same start tags without parsing. XML errors are logged and
 * reported as false rather than thrown.
 */
using System;
using System.IO;
using System.Xml;
using sydeTix.Logger;

namespace sydeTix.GISUtil
{
    public class GISCaptchaMessageParser
    {
        /// <summary>
        /// Start tags are matched as exact text, so a tag carrying attributes, such as
        /// &lt;CaptchaReply x="1"&gt;, is not found.
        /// </summary>
        private const string GC_MESSAGE_CAPTCHA_REPLY_TAG = "<CaptchaReply>";
        private const string GC_MESSAGE_CAPTCHA_REPLY_END_TAG = "</CaptchaReply>";
        private const string GC_MESSAGE_CAPTCHA_POLL_REPLY_TAG = "<CaptchaPollReply>";
        private const string GC_MESSAGE_CAPTCHA_POLL_REPLY_END_TAG = "</CaptchaPollReply>";
        private const string GC_MESSAGE_CAPTCHA_REPLY = "CaptchaReply";
        private const string GC_MESSAGE_CAPTCHA_POLL_REPLY = "CaptchaPollReply";
        private const bool Success = true;
        private const bool Failure = false;

        public GISCaptchaMessageParser()
        {
            _log = new AppLog("", true);
        }

        public GISCaptchaMessageParser(IAppLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Tells whether the buffer has Captcha Request or not
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public bool IsCaptchaAvailable(string buffer)
        {
            int startIndex = 0;

            if (string.IsNullOrEmpty(buffer))
            {
                return false;
            }

            // Only the start tag is checked. A buffer with an unmatched start tag still returns
            // true here and then fails in ExtractCaptchaBody.
            startIndex = buffer.IndexOf(GC_MESSAGE_CAPTCHA_REPLY_TAG);

            if (startIndex >= 0)
            {
                return true;
            }

            startIndex = buffer.IndexOf(GC_MESSAGE_CAPTCHA_POLL_REPLY_TAG);

            if (startIndex >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Extracts the Captcha Body from the http send by Captive Portal
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="captchaBody"></param>
        /// <returns></returns>
        private bool ExtractCaptchaBody(string buffer, out string captchaBody)
        {
            // The flag stays true when the reply tag is found and is cleared for the poll reply;
            // it decides which end tag to look for. If both tags occur, the reply tag wins.
            bool captchaRequest = true;
            int beginIndex = 0;
            int endIndex = 0;
            captchaBody = null;

            if (string.IsNullOrEmpty(buffer))
            {
                return false;
            }

            beginIndex = buffer.IndexOf(GC_MESSAGE_CAPTCHA_REPLY_TAG);

            if (beginIndex < 0)
            {
                beginIndex = buffer.IndexOf(GC_MESSAGE_CAPTCHA_POLL_REPLY_TAG);

                if (beginIndex < 0)
                {
                    ReportCaptchaParseHttpError("missing starting <CaptchaReply>  or <CaptchaPollReply> marker", buffer);
                    return false;
                }
                else
                {
                    captchaRequest = false;
                }
            }

            // The search starts at the '<' of the tag just found, so beginIndex stays put and the
            // body begins with the opening tag itself.
            beginIndex = buffer.IndexOf('<', beginIndex);
            if (beginIndex < 0)
            {
                ReportCaptchaParseHttpError("missing Captcha Payload", buffer);
                return false;
            }

            if(captchaRequest)
            {
                // The end tag's length is added so the closing tag is kept. For
                // "a<CaptchaReply><R>1</R></CaptchaReply>b" the body is
                // "<CaptchaReply><R>1</R></CaptchaReply>", a whole element that Parse can read.
                endIndex = buffer.IndexOf(GC_MESSAGE_CAPTCHA_REPLY_END_TAG, beginIndex + 1);
                if (endIndex >= 0)
                {
                    endIndex += GC_MESSAGE_CAPTCHA_REPLY_END_TAG.Length;
                }
            }
            else
            {
                endIndex = buffer.IndexOf(GC_MESSAGE_CAPTCHA_POLL_REPLY_END_TAG, beginIndex + 1);
                if (endIndex >= 0)
                {
                    endIndex +=  GC_MESSAGE_CAPTCHA_POLL_REPLY_END_TAG.Length;
                }
            }

            if (endIndex <= beginIndex)
            {
                ReportCaptchaParseHttpError("missing ending <CaptchaReply> or  <CaptchaPoll Reply> marker", buffer);
                return false;
            }

            captchaBody = buffer.Substring(beginIndex, endIndex - beginIndex);
            return true;

        }

        /// <summary>
        /// Parses the captcha request or response
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool ParseCaptcha(string buffer, out GISMessage message)
        {
            message = null;
            string captchaBody = string.Empty;

            // An empty buffer counts as success with a null message. A true result therefore does
            // not promise a message, and callers must check for null.
            if (string.IsNullOrEmpty(buffer))
            {
                return true;
            }

            if (!ExtractCaptchaBody(buffer, out captchaBody))
            {
                return false;
            }

            if (string.IsNullOrEmpty(captchaBody))
            {
                return true;
            }

            // Cleanup has to run first because a bare '&' in the captcha text would make
            // XmlTextReader throw.
            captchaBody = CleanupXml(captchaBody);

            _log.Info("Captcha Body: {0}", captchaBody);

            if (!Parse(captchaBody, out message))
            {
                return false;
            }

            return true;
        }
        
        ///<summary>
        ///cleans up some strange xml used by GIS
        ///</summary>
        private string CleanupXml(string xml)
        {
            string newXml = xml;

            // Existing "&amp;" is parked behind a NUL-framed placeholder so the next step does not
            // turn it into "&amp;amp;". Example: "a&amp;b&c" becomes "a&amp;b&amp;c".
            newXml = newXml.Replace(@"&amp;", "\0ipass-amp\0");
            newXml = newXml.Replace(@"&", "&amp;");
            // Any other entity such as "&lt;" also becomes "&amp;lt;", so it reads back as literal
            // text.
            newXml = newXml.Replace("\0ipass-amp\0", "&amp;");

            // remove any \0 that may have crept in...
            newXml = newXml.Replace("\0", "");

            // dump orig and cleaned versions on mismatch
            if (newXml != xml)
            {
                _log.Info("uuuu: CleanupXml:  XML='{0}' New CleanedXml='{1}'", xml, newXml);
            }

            return newXml;
        }
        
        /// <summary>
        /// Parses the captcha body
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool Parse(string buffer, out GISMessage message)
        {
            message = null;

            if (string.IsNullOrEmpty(buffer))
            {
                return false;
            }

            // tagBegin ends the loop at the first element. Read runs before the flag is tested,
            // but the message's own Parse has already consumed the rest of the reader by then.
            bool tagBegin = false;
            XmlTextReader reader;

            try
            {
                tagBegin = false;
                reader = new XmlTextReader(new StringReader(buffer));
                // With a null resolver, the reader does not fetch external DTDs or entities that
                // the text refers to.
                reader.XmlResolver = null;

                while (reader.Read() && !tagBegin)
                {
                    XmlNodeType type = reader.NodeType;

                    if (type == XmlNodeType.Element)
                    {
                        tagBegin = true;

                        // Only the first element counts. If it is neither root name, message stays
                        // null and the method fails with "Empty load". The chosen class's Parse
                        // continues after the root, so the root name never becomes a key.
                        switch (reader.Name)
                        {
                            case GC_MESSAGE_CAPTCHA_REPLY:
                                {
                                    message = new GISCaptchaReply(_log);
                                    message.Parse(reader);
                                }
                                break;

                            case GC_MESSAGE_CAPTCHA_POLL_REPLY:
                                {
                                    message = new GISCaptchaPollReply(_log);
                                    message.Parse(reader);
                                }
                                break;
                        }
                    }
                }
            }
            catch (XmlException e)
            {
                ReportCaptchaParseHttpError(e.Message, buffer);
                return false;
            }

            if (null == message)
            {
                _log.Error("Empty load");
                return false;
            }

            // Both checks use ParametersDictionary, which returns a copy. Without them, a later
            // read of the typed MessageType or ResponseCode getter would throw
            // KeyNotFoundException.
            if (!message.ParametersDictionary.ContainsKey(GISMessage.MESSAGE_TYPE))
            {
                _log.Error("Missing MessageType");
                return false;
            }

            if (!message.ParametersDictionary.ContainsKey(GISMessage.RESPONSE_CODE))
            {
                _log.Error("Missing ResponseCode");
                return false;
            }

            return true;
        }

        private void ReportCaptchaParseHttpError(string msg, string buffer)
        {
            _log.Info("Captcha ParseHTTP failed - {0}", msg);
            _log.Info("Captcha ParseHTTP failed string: {0}", buffer);
        }

        /// <summary>
        /// Passed to every message this parser creates, so their parse errors are written to the
        /// same log.
        /// </summary>
        private IAppLog _log;
    }
}
