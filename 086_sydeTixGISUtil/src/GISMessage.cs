/*
 * Base for every GIS message. Parsed values live in one string-keyed dictionary, which Parse fills
 * from XML element text and typed properties read back, here and in subclasses. Parse(string)
 * wraps the text in an XmlTextReader and hands it to Parse(XmlTextReader). A parser can also call
 * that overload directly with a reader already inside the document. Numeric fields stay text after
 * parsing and are converted to int on first read, with the int written back into the dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using sydeTix.Logger;

namespace sydeTix.GISUtil
{
    [Serializable]
    public abstract class GISMessage
    {
        public GISMessage()
        {
            _log = new AppLog("", true);
        }

        public GISMessage(IAppLog log)
        {
            _log = log;
        }

        #region Public Properties

        /// <summary>
        /// Gets a copy of the <see cref="Dictionary"/> that the generic
        /// object is stored in.
        /// </summary>
        /// 
        /// <returns>A <see cref="Dictionary"/> of all the objects stored within
        /// the generic object.</returns>
        public Dictionary<string, object> ParametersDictionary
        {
            get
            {
                // Returns a shallow copy, so adding or removing keys on the result does not change
                // this message. Each call allocates a new dictionary.
                return new Dictionary<string, object>(parameters);
            }
        }

        /// <summary>
        /// Gets and Sets the Message Type for a GISMessage 
        /// </summary>
        public int MessageType
        {
            get
            {
                // A missing MessageType key throws KeyNotFoundException. Text such as "120" is
                // parsed once and replaced by the int 120. Text that is not a number is replaced
                // by -1, which later reads return.
                if (parameters[MESSAGE_TYPE] is string)
                {
                    try
                    {
                        parameters[MESSAGE_TYPE] = int.Parse(parameters[MESSAGE_TYPE] as string);
                    }
                    catch (Exception)
                    {
                        parameters[MESSAGE_TYPE] = -1;
                    }
                }
                return (int)parameters[MESSAGE_TYPE];
            }

            set
            {
                parameters[MESSAGE_TYPE] = value;
            }
        }

        /// <summary>
        /// Gets and Sets the Response Code for a GISMessage 
        /// </summary>
        public int ResponseCode
        {
            get
            {
                // Uses the same lazy conversion as MessageType, including -1 for bad text, so
                // reading this property can also change the stored entry.
                if (parameters[RESPONSE_CODE] is string)
                {
                    try
                    {
                        parameters[RESPONSE_CODE] = int.Parse(parameters[RESPONSE_CODE] as string);
                    }
                    catch (Exception)
                    {
                        parameters[RESPONSE_CODE] = -1;
                    }
                }
                return (int)parameters[RESPONSE_CODE];
            }

            set
            {
                parameters[RESPONSE_CODE] = value;
            }
        }

        #endregion

        #region Parsers Method

        /// <summary>
        /// Parses the message.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        public virtual void Parse(string buffer)
        {
            // An XmlException is logged and then rethrown, so callers still get the original
            // exception. Other exceptions pass through without logging.
            try
            {
                XmlTextReader reader = new XmlTextReader(new StringReader(buffer));
                reader.XmlResolver = null;
                Parse(reader);
            }
            catch (XmlException e)
            {
                _log.Error("GIS Data parsing failed : " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Message parser
        /// </summary>
        /// <param name="reader">Parses the Message</param>
        public virtual void Parse(XmlTextReader reader)
        {
            try
            {
                // key holds the last element name seen. Text or CDATA is stored under it and the
                // key is then cleared, so only the first text node after an element is kept. For
                // <A><B>x</B></A> the key is B, giving B = "x" and no entry for A. A repeated
                // element overwrites the earlier value.
                string key = string.Empty;

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            key = reader.Name;
                            break;
                        case XmlNodeType.Text:
                        case XmlNodeType.CDATA:
                            {
                                if (!string.IsNullOrEmpty(key))
                                {
                                    parameters[key] = reader.Value;
                                    key = string.Empty;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (XmlException e)
            {
                _log.Error("GIS Data parsing failed : " + e.Message);
                throw;
            }
        }

        #endregion

        public override string ToString()
        {
            StringBuilder data = new StringBuilder();

            data.Append("\n [GISMessage] : ")
                .Append("\n\t").Append("Message Type    : ").Append(this.MessageType)
                .Append("\n\t").Append("Response Code   : ").Append(ResponseCode);

            return data.ToString();
        }

        public const string MESSAGE_TYPE = "MessageType";
        public const string RESPONSE_CODE = "ResponseCode";

        private IAppLog _log;

        /// <summary>
        /// Parameters
        /// </summary>
        protected Dictionary<string, object> parameters = new Dictionary<string, object>();
    }
}
