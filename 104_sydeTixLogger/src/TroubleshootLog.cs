using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using sydeTix.Logger;

namespace sydeTix.Logger
{
    /// <summary>
    /// The troubleshoot log: Troubleshoot.log beside the process log, written through the same
    /// file writer (UTF-16, shared by the processes). One XML
    /// element a line, for the troubleshoot log viewer:
    /// &lt;Entry Time="..." Level="INFO" Session="n" Client="..." Category="..." Subject="..." Id="CONNECTION_START"&gt;&lt;Arg&gt;...&lt;/Arg&gt;&lt;/Entry&gt;
    /// An entry is written at the level set for the process log and not below it.
    /// </summary>
    internal static class TroubleshootLogFile
    {
        public const string FileName = "Troubleshoot.log";

        private static readonly XmlWriterSettings _settings = new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment };

        private static LogFileWriter Writer
        {
            get { return LogFileWriter.Get(Path.Combine(AppLog.LogDirectory, FileName)); }
        }

        public static void Write(LogLevel rank, string level, int session, string client, string category, string subject, string id, object[] args)
        {
            if (!AppLog.IsEnabled(rank))
            {
                return;
            }
            var sb = new StringBuilder();
            using (var xml = XmlWriter.Create(sb, _settings))
            {
                xml.WriteStartElement("Entry");
                xml.WriteAttributeString("Time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                xml.WriteAttributeString("Level", level);
                if (session != 0)
                {
                    xml.WriteAttributeString("Session", session.ToString());
                }
                WriteAttribute(xml, "Client", client);
                WriteAttribute(xml, "Category", category);
                WriteAttribute(xml, "Subject", subject);
                WriteAttribute(xml, "Id", id);
                if (args != null)
                {
                    foreach (var arg in args)
                    {
                        xml.WriteElementString("Arg", Clean(Convert.ToString(arg)));
                    }
                }
                xml.WriteEndElement();
            }
            Writer.WriteLine(sb.ToString());
        }

        /// <summary>
        /// An entry made elsewhere (the UI sends its own), written as it comes, on one line.
        /// </summary>
        public static void WriteRaw(string entry)
        {
            if (string.IsNullOrEmpty(entry))
            {
                return;
            }
            Writer.WriteLine(entry.Replace("\r", string.Empty).Replace("\n", " ").Trim());
        }

        public static void Flush()
        {
            Writer.Flush();
        }

        private static void WriteAttribute(XmlWriter xml, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                xml.WriteAttributeString(name, Clean(value));
            }
        }

        /// <summary>
        /// Drops the characters XML cannot hold, so one bad value does not lose the entry.
        /// </summary>
        private static string Clean(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            var sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (XmlConvert.IsXmlChar(c) || char.IsSurrogate(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}

namespace sydeTix.TroubleshootLogger
{
    public interface ITroubleShootLog
    {
        /// <summary>
        /// Who the entries are made for (a client name, or e.g. "Auto-connect request").
        /// </summary>
        string ClientName { get; set; }

        /// <summary>
        /// Opens a category ("WIFI CONNECTION", "AUTO-CONNECT"...) that the next entries belong
        /// to, about subject (e.g. a network name).
        /// </summary>
        void startCategory(string category, string subject = null);

        void endCategory();

        /// <summary>
        /// One entry: id names the event (e.g. "CONNECTION_START"), args are its values.
        /// </summary>
        void TroubleshootInfo(string id, params object[] args);

        /// <summary>
        /// Ends an open category and puts the entries on disk.
        /// </summary>
        void Finish();
    }

    /// <summary>
    /// A run of troubleshoot entries; all entries of one instance carry the same session number,
    /// its client name and the category open at the time.
    /// </summary>
    public class TroubleshootLog : ITroubleShootLog
    {
        private static int _lastSession;

        private readonly object _sync = new object();
        private readonly int _session = Interlocked.Increment(ref _lastSession);
        private string _category;
        private string _subject;

        public string ClientName { get; set; }

        public void startCategory(string category, string subject = null)
        {
            lock (_sync)
            {
                _category = category;
                _subject = subject;
                TroubleshootLogFile.Write(LogLevel.INFO, "INFO", _session, ClientName, _category, _subject, "CATEGORY_START", null);
            }
        }

        public void endCategory()
        {
            lock (_sync)
            {
                if (_category != null)
                {
                    TroubleshootLogFile.Write(LogLevel.INFO, "INFO", _session, ClientName, _category, _subject, "CATEGORY_END", null);
                    _category = null;
                    _subject = null;
                }
            }
        }

        public void TroubleshootInfo(string id, params object[] args)
        {
            lock (_sync)
            {
                TroubleshootLogFile.Write(LogLevel.INFO, "INFO", _session, ClientName, _category, _subject, id, args);
            }
        }

        public void Finish()
        {
            endCategory();
            TroubleshootLogFile.Flush();
        }
    }

    /// <summary>
    /// A log that is set up once as its process starts.
    /// </summary>
    public interface IInitLogComponent
    {
        void DoInitialize();
    }

    /// <summary>
    /// Sets up the troubleshoot log for the engine service: makes sure its folder is there and
    /// marks the start of the service in it.
    /// </summary>
    public class TroubleshootLogService : IInitLogComponent
    {
        public void DoInitialize()
        {
            var helper = new LogDirectoryHelper();
            helper.LogDirectory = AppLog.LogDirectory;
            helper.CreateLogDirectory();
            var process = Process.GetCurrentProcess();
            TroubleshootLogFile.Write(LogLevel.INFO, "INFO", 0, null, "SERVICE", process.ProcessName, "SERVICE_START",
                new object[] { Environment.MachineName, Environment.OSVersion, process.Id });
        }
    }
}
