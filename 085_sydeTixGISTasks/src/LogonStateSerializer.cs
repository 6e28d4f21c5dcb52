/*
 * Converts a LogonState to and from an XML string with XmlSerializer. Both methods catch any
 * exception, log it and return null instead of throwing.
 */
using sydeTix.Logger;
using System;
using System.IO;
using System.Xml.Serialization;

namespace sydeTix.GISTasks
{
    public class LogonStateSerializer
    {
        /// \brief Xml deserialization and exception handling.
        public LogonState Deserialize(string s)
        {
            LogonState logonState = null;
            try
            {
                StringReader reader = new StringReader(s);
                XmlSerializer serializer = new XmlSerializer(typeof(LogonState));
                // A null or malformed input string ends up in the catch, so callers get null and
                // must check for it.
                logonState = (LogonState)serializer.Deserialize(reader);
                reader.Close();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return logonState;
        }

        /// \brief Xml serialization and exception handling.
        public string Serialize(LogonState state)
        {
            string result = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LogonState));
                StringWriter writer = new StringWriter();
                serializer.Serialize(writer, state);
                writer.Close();
                // ToString still works after Close, because a StringWriter keeps its buffered text
                // once it is closed.
                result = writer.ToString();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Each serializer instance creates its own log, which both methods use to report
        /// exceptions.
        /// </summary>
        private readonly IAppLog _log = new AppLog("", true);
    }
}
