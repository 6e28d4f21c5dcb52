using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using sydeTix.Logger;
using Microsoft.Win32;
using sydeTix.Constants;

namespace sydeTix.GISUtil
{
    /// <summary>
    /// Pulls the WISPAccessGatewayParam block out of a page, repairs it and builds the message type
    /// named by its MessageType value.
    /// </summary>
    public class GISMessageParser
    {
        /// <summary>
        /// Values must match the numeric MessageType the gateway sends; an unlisted number leaves
        /// the message null and sends it to the alt parser.
        /// </summary>
        public enum MessageType
        {
            Undefined = 0,
            Redirect = 100,
            Proxy = 110,
            AuthenticationReply = 120,
            LogoffReply = 130,
            AuthenticationPollReply = 140,
            AbortLoginResponse = 150,
            PreLogin = 200,
            PreLoginStatusReply = 201,
        }

        public enum ResponseCode
        {
            NoError = 0,
            LoginSuccess = 50,
            LoginFailed = 100,
            AuthenticationServerError = 102,
            NetworkAdministratorError = 105,
            LogoffSuccess = 150,
            LoginAborted = 151,
            ProxyDetected = 200,
            AuthenticationPending = 201,
            AccessGatewayInternalError = 255
        }

        private const string GIS_ENVELOPE_NAME = "WISPAccessGatewayParam";
        private const string GIS_MESSAGE_REDIRECT = "Redirect";
        private const string GIS_MESSAGE_AUTH_REPLY = "AuthenticationReply";
        private const string GIS_MESSAGE_PROXY = "Proxy";
        private const string GIS_MESSAGE_POLL_REPLY = "AuthenticationPollReply";
        private const string GIS_MESSAGE_LOGOFF_REPLY = "LogoffReply";

        /// <summary>
        /// Deliberately has no closing '&gt;' so an opening tag that carries attributes is still
        /// found.
        /// </summary>
        private const string GIS_MESSAGE_START = "<WISPAccessGatewayParam";
        private const string GIS_XML_END = "</WISPAccessGatewayParam>";
        private const string CDATA_START = "<![CDATA[";
        private const string CDATA_END = "]]>";
        private const bool Success = true;
        private const bool Failure = false;

        private bool _useAltParser;

        public GISMessageParser()
        {
            _log = new AppLog("", true);
            ConfigAltParser();
        }

        public GISMessageParser(IAppLog log)
        {
            _log = log;
            ConfigAltParser();
        }

        private void ConfigAltParser()
        {
            try
            {
                // Missing key, missing value or any registry error leaves the alt parser off. Only
                // the exact string "True" turns it on.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, false);
                if (key != null)
                {
                    string altParse = (string)key.GetValue("UseAltGisParser");
                    _useAltParser = altParse == true.ToString();
                    key.Close();
                }
            }
            catch (Exception)
            {
                // nothing we can do about this
            }

            _log.Info("using {0} GIS parser", _useAltParser ? "alt" : "xml");
        }

        #region Parsers Method

        /// <summary>
        /// Parses the HTTP Message
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool ParseHTTP(string buffer, out GISMessage message)
        {
            message = null;

            if (string.IsNullOrEmpty(buffer))
            {
                // Empty input is a success with no message, as is a page without a gateway block.
                return true;
            }

            string gisBody;
            if (!ExtractGisBody(buffer, out gisBody))
            {
                return false;
            }

            if (string.IsNullOrEmpty(gisBody))
            {
                return true;
            }

            gisBody = CleanupXml(gisBody);

            _log.Info("GIS Body : {0}", gisBody);

            // False for altParse allows exactly one fallback attempt through the alt parser.
            if (!Parse(gisBody, out message, false))
            {
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Extracts the GIS Message from the HTTP Message
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="gisBody"></param>
        /// <returns></returns>
        private bool ExtractGisBody(string buffer, out string gisBody)
        {
            gisBody = null;

            int beginIndex = buffer.IndexOf(GIS_MESSAGE_START);
            if (beginIndex < 0)
            {
                ReportGisParseHttpError("missing starting <WISPAccessGatewayParam> marker", buffer);

                // over time, only captive portals and live updates will POST GIS messages
                // everything else should be a simple HTTP GET....
                //
                // so when we get a HTTP POST that doesn't have a GIS message, just ignore it...
                return true;
            }

            // skip past '<WISPAccessGatewayParam'
            beginIndex = buffer.IndexOf('<', beginIndex + GIS_MESSAGE_START.Length);
            if (beginIndex < 0)
            {
                ReportGisParseHttpError("missing GIS Payload", buffer);
                return false;
            }

            // The closing envelope tag is excluded, so the body can hold several top-level
            // elements. Only the first one is read when the type is detected.
            int endIndex = buffer.IndexOf(GIS_XML_END, beginIndex + 1);
            if (endIndex <= beginIndex)
            {
                ReportGisParseHttpError("missing ending <WISPAccessGatewayParam> marker", buffer);
                return false;
            }

            gisBody = buffer.Substring(beginIndex, endIndex - beginIndex);
            return true;
        }

        ///<summary>
        ///cleans up some strange xml used by GIS
        ///</summary>
        private string CleanupXml(string xml)
        {
            string newXml = xml;

            newXml = newXml.Replace(@"&amp;", "\0ipass-amp\0");
            newXml = newXml.Replace(@"&", "&amp;");
            newXml = newXml.Replace("\0ipass-amp\0", "&amp;");

            int pos = 0;
            int start, end;

            // Undoes the escaping inside CDATA sections, where "&amp;" would be read literally
            // rather than as '&'.
            while (pos < newXml.Length)
            {
                start = newXml.IndexOf(CDATA_START, pos);
                if (start == -1)
                {
                    break;
                }
                // Searching from pos rather than from start means a stray "]]>" before the section
                // ends the loop early.
                end = newXml.IndexOf(CDATA_END, pos);
                if (end == -1 || end <= start)
                {
                    break;
                }

                string origCdata = newXml.Substring(start, end - start);
                string cleanedCdata = origCdata.Replace(@"&amp;", "&");
                // Replaces every occurrence of this section text, not just the current one;
                // identical sections are all cleaned at once.
                newXml = newXml.Replace(origCdata, cleanedCdata);

                // Resuming at the terminator means the next search begins after this section.
                pos = end;
            }


            // remove any \0 that may have crept in...
            newXml = newXml.Replace("\0", "");

            // dump orig and cleaned versions on mismatch
            if (newXml != xml)
            {
                _log.Info("original xml:{0}", xml);
                _log.Info("cleaned xml:{0}", newXml);
            }

            if (_useAltParser)
            {
                // Text before the first element makes strict parsing fail, so every body goes to
                // the alt parser when the registry switch is on.
                newXml = "badXmlString" + newXml;
            }

            return newXml;
        }

        /// <summary>
        /// Parses the GIS Message
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool Parse(string xml, out GISMessage message, bool altParse)
        {
            message = null;

            try
            {
                bool tagBegin = false;
                XmlTextReader reader = new XmlTextReader(new StringReader(xml));
                reader.XmlResolver = null;

                string key = string.Empty;
                MessageType messageType = MessageType.Undefined;

                // Scans only until the first MessageType text node; the full message is parsed
                // again afterwards by the typed class.
                while (reader.Read() && !tagBegin)
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                key = reader.Name;
                            }
                            break;

                        case XmlNodeType.Text:
                            {
                                // The name match ignores case here, although the later typed parse
                                // stores keys with their exact case.
                                if (key.Equals("MessageType", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    tagBegin = true;
                                    // Non-numeric text throws and is caught below, which sends the
                                    // body to the alt parser.
                                    messageType = (MessageType)int.Parse(reader.Value);
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }

                // Undefined, AbortLoginResponse and any unknown value build no message, which also
                // triggers the fallback.
                switch (messageType)
                {
                    case MessageType.Redirect:
                        {
                            message = new GISRedirectMessage(_log);
                            message.Parse(xml);
                        }
                        break;

                    case MessageType.AuthenticationReply:
                        {
                            message = new GISAuthReplyMessage(_log);
                            message.Parse(xml);
                        }
                        break;

                    case MessageType.Proxy:
                        {
                            message = new GISProxyMessage(_log);
                            message.Parse(xml);
                        }
                        break;

                    case MessageType.AuthenticationPollReply:
                        {
                            message = new GISAuthPollReplyMessage(_log);
                            message.Parse(xml);
                        }
                        break;

                    case MessageType.LogoffReply:
                        {
                            message = new GISLogOffMessage(_log);
                            message.Parse(xml);
                        }
                        break;

                    case MessageType.PreLoginStatusReply:
                        {
                            message = new GISPreLoginStatusMessage(_log);
                            message.Parse(xml);
                        }
                        break;

                    case MessageType.PreLogin:
                        {
                            message = new GISPreLoginMessage(_log);
                            message.Parse(xml);
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                _log.Error("XML parser failed, trying alt parser");
                _log.Error(e.Message);
                message = null;
            }

            if (message == null)
            {
                if (!altParse)
                {
                    // try again using an alternate parser
                    GISAltMessageParser altParser = new GISAltMessageParser(_log);

                    // The alt parser's output is re-parsed strictly with altParse true, so there
                    // is at most one retry and no recursion loop.
                    return altParser.Parse(xml)
                        && Parse(altParser.ToXml(), out message, true);
                }
                else
                {
                    // we can't parse this GIR response even with the alt parser -- lets give up
                    _log.Error("alt parser also failed, giving up");
                    return false;
                }
            }

            return true;
        }

        private void ReportGisParseHttpError(string msg, string buffer)
        {
            _log.Info("GIS ParseHTTP failed - {0}", msg);
            _log.Info("GIS ParseHTTP failed string: {0}", buffer);
        }

        private IAppLog _log;
    }

    /// <summary>
    /// Alternative message parser that uses some string ops to parse the message instead of an xml parser
    /// This is used in case the xml used by the captive portal is hosed
    /// (like missing closing tags, bad encoding, etc - usually becase they built it be hand...)
    /// The alt parser is a bit more loosie goosie - tolerating these faults...
    /// </summary>
    class GISAltMessageParser
    {
        public GISAltMessageParser(IAppLog log)
        {
            _log = log;
        }

        private Dictionary<string, string> _parameters = new Dictionary<string, string>();

        public bool Parse(string xml)
        {
            // parameters we are looking for in the message
            string[] fieldNames = new string[]
            {
                GISMessage.MESSAGE_TYPE,
                GISMessage.RESPONSE_CODE,
                "AbortLoginURL",
                "AccessLocation",
                "AccessProcedure",
                "LocationName",
                "LoginURL",
                "NextURL",

                // auth ack reply
                "LoginResultsURL",
                "LogoffURL",
                "RedirectionURL",
                "ReplyMessage",

                // auth poll reply
                "Delay",
                "LoginResultsURL",
                "LogoffURL",
                "ReplyMessage",
            };

            foreach (string name in fieldNames)
            {
                string val = ParseElementValue(xml, name);

                if (val != null)
                {
                    try
                    {
                        // Add throws on a key already present, so a duplicate field name simply
                        // keeps its earlier value.
                        _parameters.Add(name, val);
                    }
                    catch (ArgumentException)
                    {
                        // the first value of a parameter that appears twice is kept
                    }
                }
            }

            return _parameters.Count > 0;
        }

        public string ToXml()
        {
            string xml = string.Empty;

            // convert our parsed values into an xml document
            foreach (KeyValuePair<string, string> p in _parameters)
            {
                // Values are inserted without escaping, so a value containing '<' or '&' makes the
                // strict re-parse fail.
                string val = string.Format("<{0}>{1}</{0}>", p.Key, p.Value);
                xml += val;
            }
            // A wrapper root gives the joined elements a single document element so the reader
            // accepts them.
            return "<Root>" + xml + "</Root>";
        }

        private string ParseElementValue(string buffer, string key)
        {
            try
            {
                // Matches the first tag whose name begins with the key:
                // "<Delay" also matches "<DelayTime".
                int index = buffer.IndexOf("<" + key, StringComparison.CurrentCultureIgnoreCase);

                int ei = 0;
                if (index >= 0)
                {
                    // seek for the end of first tag like: '<key = value />'
                    index = buffer.IndexOf(">", index);
                    if (index >= 0)
                    {
                        // skip past '>'
                        index++;

                        // goto second tag like: '< / key = value />'
                        ei = buffer.IndexOf(key, index, StringComparison.CurrentCultureIgnoreCase);
                        if (ei >= 0)
                        {
                            // goto start of second tag
                            ei = buffer.LastIndexOf("<", ei);

                            // goto char before start of second tag
                            ei--;

                            // we've got a valid string
                            if (index <= ei)
                            {
                                // retrieve value
                                return buffer.Substring(index, ei - index + 1).Trim();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info("{0}", ex.Message);
            }

            return null;
        }

        IAppLog _log;
    }
}
