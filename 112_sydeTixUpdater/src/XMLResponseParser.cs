using sydeTix.Logger;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace sydeTix.Updater
{
    /// <summary>
    /// Defines contract for xml parser.
    /// </summary>
    internal interface IXMLResponseParser
    {
        /// <summary>
        /// Returns the xpath navigator object.
        /// </summary>
        /// <param name="xmlBlob">xml string</param>
        /// <returns>Navigator.</returns>
        XPathNavigator GetXPathNavigator(string xmlBlob);

        /// <summary>
        /// Extracts the section specified by xpath expression.
        /// </summary>
        /// <param name="xpathNav">Navigator.</param>
        /// <param name="xpathExpr">Xpath expression.</param>
        /// <param name="sectionXml">Section xml.</param>
        /// <returns>Section xml.</returns>
        bool GetSectionFromXMLResponse(XPathNavigator xpathNav, string xpathExpr, ref string sectionXml);

        /// <summary>
        /// Save xml string to file.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="xmlBlob">Xml blob.</param>
        /// <returns>True if successful.</returns>
        bool SaveXMLStringToFile(string filePath, string xmlBlob);
    }


    /// <summary>
    /// Provides methods to parse the xml response from server.
    /// </summary>
    internal class XMLResponseParser : IXMLResponseParser
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private IAppLog _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="XMLResponseParser"/> class.
        /// </summary>
        public XMLResponseParser()
        {
            _logger = new AppLog("", true);
        }

        /// <summary>
        /// Gets the XPath navigator.
        /// </summary>
        /// <param name="xmlBlob">The XML blob.</param>
        /// <returns>Xpath Navigator object.</returns>
        public XPathNavigator GetXPathNavigator(string xmlBlob)
        {
            // The blob is checked before entering the trace block, so an empty blob throws before
            // any trace entry is logged.
            if (string.IsNullOrEmpty(xmlBlob))
            {
                throw new ArgumentException("xmlBlob can't be null or empty.");
            }

            XPathNavigator xpathnav = null;
            _logger.TraceEnter();
            try
            {
                Stream strm = new MemoryStream(Encoding.UTF8.GetBytes(xmlBlob));
                // DTDs are ignored and no resolver is set, so the document cannot pull in external
                // entities or files while it is parsed.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                // XPathDocument is read-only and gives a fast navigator for the queries made by
                // GetSectionFromXMLResponse.
                XPathDocument xpDoc = new XPathDocument(XmlReader.Create(strm, settings));
                xpathnav = xpDoc.CreateNavigator();
            }
            catch (Exception ex)
            {
                // Malformed XML is logged and gives a null navigator; the caller has to check for
                // null before passing it to GetSectionFromXMLResponse, which throws on null.
                _logger.Error(ex);
            }

            _logger.TraceExit();
            return xpathnav;
        }

        /// <summary>
        /// Gets the section from XML response.
        /// </summary>
        /// <param name="xpathNav">The xpath nav.</param>
        /// <param name="xpathExpr">The xpath expr.</param>
        /// <param name="sectionXml">The section XML.</param>
        /// <returns>True if successful.</returns>
        public bool GetSectionFromXMLResponse(XPathNavigator xpathNav, string xpathExpr, ref string sectionXml)
        {
            bool status = false;
            _logger.TraceEnter();
            // Argument errors throw here, after TraceEnter, so TraceExit is skipped on these
            // paths.
            if (string.IsNullOrEmpty(xpathExpr))
            {
                throw new ArgumentException("xpathExpr can't be null or empty.");
            }

            if (xpathNav == null)
            {
                throw new ArgumentException("xpathNav can't be null.");
            }
            try
            {
                XPathNodeIterator xpathNodeIter = xpathNav.Select(xpathExpr);
                // Count runs the query once on its own; a zero count only adds a log line, and the
                // result is still false.
                if (xpathNodeIter.Count == 0)
                {
                    //// xpath not present in xml.
                    _logger.Info("Config data is absent for element : {0}", xpathExpr);
                }

                // When several nodes match, each one overwrites sectionXml, so only the last match
                // is returned.
                while (xpathNodeIter.MoveNext())
                {
                    // Clone keeps the node's position fixed, separate from the iterator's current
                    // position, while OuterXml is read.
                    XPathNavigator nav = xpathNodeIter.Current.Clone();
                    sectionXml = nav.OuterXml;
                    status = true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            _logger.TraceExit();
            return status;
        }

        /// <summary>
        /// Save XML file to filesystem.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="xmlBlob">The XML blob.</param>
        /// <returns>True if successful.</returns>
        public bool SaveXMLStringToFile(string filePath, string xmlBlob)
        {
            _logger.TraceEnter();
            // Both checks throw before the try block, so invalid arguments surface as exceptions
            // and are not turned into a false result.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("File path can not be empty or null.");
            }

            if (string.IsNullOrEmpty(xmlBlob))
            {
                throw new ArgumentException("xmlBlob cann't be null or empty.");
            }

            bool status = false;
            try
            {
                //// Create xml file and save it to disk.
                XmlWriter writer = XmlWriter.Create(filePath);
                writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                writer.WriteRaw("\r\n");
                writer.WriteRaw(xmlBlob);
                // An exception before this line skips Close, which leaves the file handle open
                // until finalization.
                writer.Close();
                status = true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            _logger.TraceExit();
            return status;
        }

    }
}
