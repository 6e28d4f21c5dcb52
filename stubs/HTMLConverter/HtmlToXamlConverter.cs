// Stand-in for the HTMLConverter library (HtmlToXamlConverter), which no package serves: turns the
// simple HTML of a feed story (text, p, div, br, b/strong, i/em, u, a href, lists) into WPF flow
// content XAML; other tags are dropped and their text kept.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace HTMLConverter
{
    public static class HtmlToXamlConverter
    {
        const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly Regex _token = new Regex(@"<(/?)([a-zA-Z0-9]+)([^>]*)>|([^<]+)", RegexOptions.Singleline);
        static readonly Regex _href = new Regex(@"href\s*=\s*[""']?([^""'\s>]+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// The XAML of a Section (or of a FlowDocument when asFlowDocument) holding the HTML's
        /// paragraphs.
        /// </summary>
        public static string ConvertHtmlToXaml(string htmlString, bool asFlowDocument)
        {
            string root = asFlowDocument ? "FlowDocument" : "Section";
            var sb = new StringBuilder();
            sb.AppendFormat("<{0} xmlns=\"{1}\"><Paragraph>", root, XamlNamespace);
            var open = new Stack<string>();
            foreach (Match m in _token.Matches(htmlString ?? string.Empty))
            {
                if (m.Groups[4].Success)
                {
                    sb.Append(SecurityElement.Escape(WebUtility.HtmlDecode(m.Groups[4].Value)));
                    continue;
                }
                bool closing = m.Groups[1].Value == "/";
                string tag = m.Groups[2].Value.ToLowerInvariant();
                string inline = InlineElement(tag);
                if (tag == "br")
                {
                    sb.Append("<LineBreak />");
                }
                else if (tag == "p" || tag == "div" || tag == "li" || tag == "ul" || tag == "ol")
                {
                    // A block starts a new paragraph; inlines still open are closed around it.
                    foreach (string o in open) sb.AppendFormat("</{0}>", o);
                    open.Clear();
                    sb.Append("</Paragraph><Paragraph>");
                    if (!closing && tag == "li") sb.Append("\u2022 ");
                }
                else if (inline != null && !closing)
                {
                    if (inline == "Hyperlink")
                    {
                        Match href = _href.Match(m.Groups[3].Value);
                        Uri uri;
                        if (href.Success && Uri.TryCreate(WebUtility.HtmlDecode(href.Groups[1].Value), UriKind.Absolute, out uri))
                            sb.AppendFormat("<Hyperlink NavigateUri=\"{0}\">", SecurityElement.Escape(uri.ToString()));
                        else
                            inline = "Span";
                    }
                    if (inline != "Hyperlink") sb.AppendFormat("<{0}>", inline);
                    open.Push(inline);
                }
                else if (inline != null && open.Count > 0 && (open.Peek() == inline || (inline == "Hyperlink" && open.Peek() == "Span")))
                {
                    sb.AppendFormat("</{0}>", open.Pop());
                }
            }
            foreach (string o in open) sb.AppendFormat("</{0}>", o);
            sb.AppendFormat("</Paragraph></{0}>", root);
            return sb.ToString();
        }

        static string InlineElement(string tag)
        {
            switch (tag)
            {
                case "b": case "strong": return "Bold";
                case "i": case "em": return "Italic";
                case "u": return "Underline";
                case "a": return "Hyperlink";
                case "span": case "font": return "Span";
                default: return null;
            }
        }
    }
}
