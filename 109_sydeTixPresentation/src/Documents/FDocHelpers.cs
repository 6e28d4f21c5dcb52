namespace sydeTix.Presentation.Documents
{
    // System
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Xml;

    // sydeTix
    using sydeTix.Logger;

    /// <summary>
    /// Helper class for FlowDocuments.
    /// </summary>
    public static class FDocHelpers
    {
        #region Private Members

        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("", true);

        #endregion

        #region Public Static Functions

        /// <summary>
        /// Determines if a message contain links.
        /// </summary>
        /// <param name="message">Message string.</param>
        /// <returns>Returns true if contains link, false otherwise.</returns>
        public static bool MessageContainsLinks(string message)
        {
            // Stays false when the message is null, empty or not well-formed, or when the parse
            // throws; errors are logged and never propagate.
            bool result = false;

            try
            {
                // The message is wrapped in a synthetic root element, so the root's children are
                // the top-level tags and text pieces of the message.
                XmlDocument document = FDocHelpers.ConvertMessageToXml(message);
                if (document != null)
                {
                    // Check for links
                    XmlNode rootNode = document.FirstChild;
                    if (rootNode.HasChildNodes)
                    {
                        foreach (XmlNode node in rootNode.ChildNodes)
                        {
                            // Tag names match case-insensitively, so "HL", "Hyperlink" and
                            // "hyperlink" all count as links.
                            if ((node.Name.ToLowerInvariant() == "hl")
                                || (node.Name.ToLowerInvariant() == "hyperlink"))
                            {
                                // A link tag without a url attribute does not count; the url value
                                // itself is not checked here, so an unparsable url still returns
                                // true.
                                if (node.Attributes.Count != 0)
                                {
                                    foreach (XmlAttribute attribute in node.Attributes)
                                    {
                                        if (attribute.Name.ToLowerInvariant() == "url")
                                        {
                                            result = true; // Link is found
                                            break;
                                        }
                                    }

                                    // Leaves the outer loop as soon as one link is found; the
                                    // answer cannot change after that.
                                    if (result)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Log error message
                _log.Info(ex);
            }

            return result;
        }

        /// <summary>
        /// Converts a message to flow document.
        /// </summary>
        /// <param name="message">Message string.</param>
        /// <param name="fontSize">Message font size.</param>
        /// <param name="fontFamily">Font family.</param>
        /// <param name="callback">Callback function.</param>
        /// <returns>Flow document built from the message.</returns>
        public static FlowDocument ConvertMessageToFlowDocument(
            string message, double fontSize, FontFamily fontFamily, LinkCallbackDelegate callback = null)
        {
            // An empty document is always returned, never null, even when the message is empty or
            // parsing fails.
            FlowDocument document = new FlowDocument();

            if (!string.IsNullOrEmpty(message))
            {
                // Any failure part way through, such as a url that Uri cannot parse, is logged and
                // leaves the document with no blocks, because the paragraph is only added after
                // the loop.
                try
                {
                    XmlDocument xDoc = FDocHelpers.ConvertMessageToXml(message);

                    // Loop through all the nodes and determine if they are a-tags
                    XmlNode rootNode = xDoc.FirstChild;
                    // All inlines go into one paragraph; a message with no child nodes yields a
                    // document with no blocks.
                    if (rootNode.HasChildNodes)
                    {
                        Paragraph paragraph = new Paragraph();
                        paragraph.TextIndent = 0;
                        paragraph.FontSize = fontSize;
                        paragraph.FontFamily = fontFamily;
                        paragraph.TextAlignment = TextAlignment.Left;
                        // Padding is set only when there is content to show.
                        document.PagePadding = new Thickness(3);

                        foreach (XmlNode node in rootNode.ChildNodes)
                        {
                            if ((node.Name.ToLowerInvariant() == "hl")
                                || (node.Name.ToLowerInvariant() == "hyperlink"))
                            {
                                if (node.Attributes.Count != 0)
                                {
                                    // With several url attributes, the last one wins; a tag with
                                    // none is dropped along with its text.
                                    Uri url = null;
                                    foreach (XmlAttribute attribute in node.Attributes)
                                    {
                                        if (attribute.Name.ToLowerInvariant() == "url")
                                        {
                                            // A relative or malformed url makes the constructor
                                            // throw, which abandons the whole document.
                                            url = new Uri(attribute.Value);
                                        }
                                    }

                                    if (url != null)
                                    {
                                        // Run set the text for the URI for now
                                        string uriName = string.IsNullOrEmpty(node.InnerText)
                                            ? url.AbsoluteUri : node.InnerText;
                                        // Uses the tag's text as the label, falling back to the
                                        // full url when the tag is empty.
                                        Run run = new Run(uriName);

                                        // Create the hyperlink and add the callback
                                        Hyperlink hyperlink = new Hyperlink(run);
                                        hyperlink.NavigateUri = url;
                                        // The handler captures the callback, so each document
                                        // keeps its own callback alive for as long as its
                                        // hyperlinks exist.
                                        hyperlink.Click += (RoutedEventHandler)((sender, e) =>
                                        {
                                            Hyperlink clickedUri = sender as Hyperlink;
                                            if (clickedUri != null)
                                            {
                                                // Only absolute http and https links are handed to
                                                // the shell; any other scheme just reaches the
                                                // callback.
                                                if (FDocHelpers.IsWebLink(clickedUri.NavigateUri))
                                                {
                                                    ProcessStartInfo startInfo = new ProcessStartInfo(clickedUri.NavigateUri.AbsoluteUri);
                                                    Process.Start(startInfo);
                                                }

                                                // The callback runs for every clicked link, whether
                                                // or not the browser was opened.
                                                if (callback != null)
                                                {
                                                    callback(clickedUri.NavigateUri);
                                                }
                                            }
                                        });

                                        paragraph.Inlines.Add(hyperlink);
                                    }
                                }
                            }
                            else if (node.Name.ToLowerInvariant() == "lf")
                            {
                                // Line break
                                paragraph.Inlines.Add(new LineBreak());
                            }
                            else
                            {
                                // Regular line
                                Run run = new Run(node.Value);
                                // Anything that is not a link or lf becomes plain text; node.Value
                                // is null for other elements, so their content yields an empty
                                // run.
                                paragraph.Inlines.Add(run);
                            }
                        }

                        // Add the paragraph to the documents
                        document.Blocks.Add(paragraph);
                    }
                }
                catch (Exception ex)
                {
                    // Log error message
                    _log.Info(ex);
                }
            }

            return document;
        }

        #endregion

        #region Private Static Functions

        /// <summary>
        /// Determines if a link points to a web address.
        /// </summary>
        /// <param name="uri">Link address.</param>
        /// <returns>Returns true for absolute http and https addresses, false otherwise.</returns>
        private static bool IsWebLink(Uri uri)
        {
            // Relative uris are rejected before Scheme is read, because Scheme throws on a
            // relative Uri.
            return (uri != null)
                && uri.IsAbsoluteUri
                && ((uri.Scheme == Uri.UriSchemeHttp) || (uri.Scheme == Uri.UriSchemeHttps));
        }

        /// <summary>
        /// Converts a message to XML format.
        /// </summary>
        /// <param name="message">Message to convert.</param>
        /// <returns>Message in XML format.</returns>
        private static XmlDocument ConvertMessageToXml(string message)
        {
            XmlDocument xDoc = null;

            if (!string.IsNullOrEmpty(message))
            {
                try
                {
                    // The order matters: &quot; is turned into a quote first, and then every & is
                    // escaped. For example "a &quot;b&quot; & c" becomes "a \"b\" &amp; c", so a
                    // bare ampersand parses. Any other entity in the message ends up as literal
                    // text, such as &amp;lt; shown as "&lt;".
                    string unescapeMessage = message.Replace("&quot;", "\"");
                    unescapeMessage = unescapeMessage.Replace("&", "&amp;");
                    // The fd root lets a message with several top-level tags and loose text load
                    // as one XML document.
                    string convertedMessage = string.Format("<fd>{0}</fd>", unescapeMessage);

                    xDoc = new XmlDocument();
                    xDoc.LoadXml(convertedMessage);
                }
                catch (Exception ex)
                {
                    // Failed parses return null; ConvertMessageToFlowDocument then fails on
                    // FirstChild and logs that too.
                    xDoc = null;

                    // Log error message
                    _log.Info(ex);
                }
            }

            return xDoc;
        }

        #endregion
    }
}
