/*
 * Wraps one syndication item as a bindable view-model and renders it as a WPF FlowDocument for
 * display. The full constructor copies feed and item values into one struct and builds a composite
 * identity key, and every property setter goes through the base SetValue. The document is built
 * lazily on first read, on the UI dispatcher thread, from a bold title, the summary converted from
 * HTML, and a footer with the publish date. Clone and CopyFrom copy the whole struct at once, but
 * not the cached document, which each copy builds for itself.
 */
using System;
using iMobility.Resources;
using iMobility.Util;
using sydeTix.Logger;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.ViewModel
{
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Navigation;
    using HTMLConverter;


    public class RSSFeedItem : BaseModel
    {
        private static readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Attached to every document this item builds, so hyperlink clicks in it reach the caller;
        /// it stays null when the parameterless constructor is used.
        /// </summary>
        private readonly RequestNavigateEventHandler _linkHandler;
         //POD for updated state
        struct SimpleFields
        {
            public string FeedDescription;
            public string Title;
            public string Summary;
            public Uri StoryLink;
            public DateTime PublishDate;
            public string PublishDateString;
            public string Key;
        }
        /// <summary>
        /// Keeping all simple values in one struct lets CopyFrom copy them with a single
        /// assignment; the strings and the Uri are shared with the source, not duplicated.
        /// </summary>
        private SimpleFields _fields;

        /// <summary>
        /// Null until FeedDocument is first read; it is never reset, so later changes to Title,
        /// Summary or the date do not show in a document already built.
        /// </summary>
        private FlowDocument _feedDocument;

        /// <summary>
        /// Chains to the handler-only constructor first so _linkHandler is set; PublishDateString
        /// is computed once here and does not advance as time passes unless it is set again.
        /// </summary>
        public RSSFeedItem(OMSyndicationFeed feed, OMSyndicationItem item, RequestNavigateEventHandler linkHandler):this(linkHandler)
        {
            _fields = new SimpleFields
                          {
                              FeedDescription = feed.Title,
                              Title = item.Title,
                              Summary = item.Summary,
                              PublishDate = item.PublishDate.LocalDateTime,
                              PublishDateString = Utils.FormatTimeAgo(item.PublishDate),
                              StoryLink = item.StoryLink,
                              Key = GetKey(feed, item)
                          };
            Name = item.Title;
        }

        public RSSFeedItem(RequestNavigateEventHandler linkHandler)
        {
            _linkHandler = linkHandler;
        }

        /// <summary>
        /// Leaves every field at its default: null strings and StoryLink, DateTime.MinValue for
        /// PublishDate, and no link handler.
        /// </summary>
        public RSSFeedItem()
        {

        }

        public string FeedDescription 
        { 
            get { return _fields.FeedDescription; } 
            set { SetValue(ref _fields.FeedDescription, value, "FeedDescription"); } 
        }

        public string Title 
        {
            get { return _fields.Title; } 
            set { SetValue(ref _fields.Title, value, "Title"); } 
        }

        public string Summary 
        {
            get { return _fields.Summary; } 
            set { SetValue(ref _fields.Summary, value, "Summary"); } 
        }
        
        public Uri StoryLink 
        { 
            get { return _fields.StoryLink; } 
            set { SetValue(ref _fields.StoryLink, value, "StoryLink"); } 
        }

        public DateTime PublishDate 
        {
            get { return _fields.PublishDate; } 
            set { SetValue(ref _fields.PublishDate, value, "PublishDate"); } 
        }

        public string PublishDateString
        {
            get { return _fields.PublishDateString; }
            set { SetValue(ref _fields.PublishDateString, value, "PublishDateString"); }
        }

        public FlowDocument FeedDocument
        {
            // The first read must happen on the UI thread, because CreateFeedDocument calls
            // VerifyAccess and throws elsewhere.
            get { return _feedDocument ?? (_feedDocument = CreateFeedDocument()); }
        }

        /// <summary>
        /// Read-only; it is set only by the full constructor or by CopyFrom.
        /// </summary>
        internal string Key { get { return _fields.Key; } }

        private static string GetKey(OMSyndicationFeed feed, OMSyndicationItem item)
        {
            // Each part is quoted and joined with hyphens, and the date uses the R (RFC1123)
            // format, so two items that differ only in summary or link still get different keys; a
            // null part formats as empty quotes.
            return string.Format("\"{0}\"-\"{1}\"-\"{2}\"-\"{3:R}\"-\"{4}\"", feed.Title, item.Title,
                                   item.Summary, item.PublishDate, item.StoryLink);
        }

        /// <summary>
        /// Calendar days are compared first, and TimeSpan components only after that. For example,
        /// with a publish time of 23:30 yesterday and now 05:00, numOfDays is 1 but TotalHours is
        /// 5.5, so the result is "5 Hours ago". A future date gives negative components that fail
        /// every test and end at "Just Now".
        /// </summary>
        private string FormatPublishDate(DateTimeOffset dtoffset)
        {
            var publishDate = "";
            var dtnow = DateTime.Now;
            var dt = dtoffset.LocalDateTime;
            var ts = dtnow - dt;

            var dtnowDateOnly = new DateTime(dtnow.Year, dtnow.Month, dtnow.Day);
            var dtDateOnly = new DateTime(dt.Year, dt.Month, dt.Day);
            var dtSpanDateOnly = dtnowDateOnly - dtDateOnly;
            var numOfDays = dtSpanDateOnly.Days;

            // remaining cases are for when it's less than a day ago
            // so we want to check the hours/minutes/seconds elapsed

            // if it's for example sometime last month, then this will be done incorrectly
            // however, because we check the number of days first, we shouldn't get this far
            // and misuse timespan calculations, which is what this is dependent on

            if (numOfDays > 1)
            {
                publishDate = StringTable.Get(SRID.Time_DaysAgo, "{0} Days ago", numOfDays);
            }
            else if (numOfDays == 1 && ts.TotalHours > 6.5)
            {
                // If it's more than 11:30 pm and now it's after 5 am, then
                // still yesterday.
                publishDate = StringTable.Get(SRID.Time_DayAgo, "Yesterday", numOfDays);
            }
            else if (ts.Hours > 1)
            {
                publishDate = StringTable.Get(SRID.Time_HoursAgo, "{0} Hours ago", ts.Hours);
            }
            else if (ts.Hours == 1)
            {
                publishDate = StringTable.Get(SRID.Time_HourAgo, "{0} Hour ago", ts.Hours);
            }
            else if (ts.Minutes > 1)
            {
                publishDate = StringTable.Get(SRID.Time_MinutesAgo, "{0} Minutes ago", ts.Minutes);
            }
            else if (ts.Minutes == 1)
            {
                publishDate = StringTable.Get(SRID.Time_MinuteAgo, "{0} Minute ago", ts.Minutes);
            }
            else if (ts.Seconds > 10)
            {
                // Ten seconds or fewer fall through to "Just Now".
                publishDate = StringTable.Get(SRID.Time_SecondsAgo, "{0} Seconds ago", ts.Seconds);
            }
            else
            {
                publishDate = StringTable.Get(SRID.Time_JustNow, "Just Now");
            }

            return publishDate;
        }

        /// <summary>
        /// Converts HTML to a XAML string, encodes it as UTF-8 into a memory stream and parses that
        /// with XamlReader; any exception is logged and the result is null.
        /// </summary>
        private Section CreateSectionFromHtml(string html)
        {
            Section result = null;

            try
            {
                byte[] buffer = null;
                var stream = new MemoryStream();
                var xaml = HtmlToXamlConverter.ConvertHtmlToXaml(html, false);
                buffer = Encoding.UTF8.GetBytes(xaml);
                stream.Write(buffer, 0, buffer.Length);

                // Writing leaves the position at the end, so without this rewind Load would find
                // no content to read.
                stream.Seek(0, SeekOrigin.Begin);

                // The as cast yields null rather than throwing when the parsed root is not a
                // Section.
                result = XamlReader.Load(stream) as Section;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return result;
        }

        private FlowDocument CreateFeedDocument()
        {
            // FlowDocument is a DispatcherObject tied to its creating thread; VerifyAccess throws
            // InvalidOperationException when called from any other thread.
            App.UiDispatcher.VerifyAccess();

            var doc = new FlowDocument();
            // These resource keys must exist and hold doubles, or the unboxing cast throws.
            doc.FontSize = (double)Application.Current.Resources["LargeFontSize"];
            doc.TextAlignment = TextAlignment.Left;
            if (null != _linkHandler)
            {
                // Add handler for Hyperlinks in the RTB. The event bubbles up through the element tree from its source, looking for an event handler
                doc.AddHandler(Hyperlink.RequestNavigateEvent, _linkHandler, true);
            }


            // populate document here.
            var para = new Paragraph();
            para.FontSize = (double)Application.Current.Resources["HugeFontSize"];
            para.FontWeight = FontWeights.Bold;
            var text = new Run(Title);
            if (null != StoryLink)
            {
                // The title run goes inside the Hyperlink, so the whole title becomes the link.
                var link = new Hyperlink(text)
                {
                    NavigateUri = new Uri(StoryLink.ToString())
                };
                para.Inlines.Add(link);
            }
            else
            {
                para.Inlines.Add(text);
            }
            doc.Blocks.Add(para);


            // Load result to document
            para = new Paragraph();
            
            // When conversion fails, the raw Summary text, markup included, goes into a plain
            // paragraph instead.
            Section section = CreateSectionFromHtml(Summary);
            if (null != section)
            {
                doc.Blocks.Add(section);
            }
            else
            {
                var summaryPara = new Paragraph();
                var summary = new Run(Summary);
                summaryPara.Inlines.Add(summary);
                doc.Blocks.Add(summaryPara);
            }

            // Footer
            var footer = new Run(StringTable.Get(SRID.String_RSSPublishedOn, "Published on: {0:f}", PublishDate))
                             {
                                 FontSize = (double)Application.Current.Resources["SmallFontSize"],
                                 FontWeight = FontWeights.Normal
                             };
            // This paragraph was created before the summary but is added after it, so the footer
            // appears last; the f format gives the full date and short time.
            para.Inlines.Add(footer);
            doc.Blocks.Add(para);

            return doc;
        }

        public override object Clone()
        {
            // The copy gets the same link handler, so its own lazily built document routes links
            // to the same place.
            var copy = new RSSFeedItem(_linkHandler);
            copy.CopyFrom(this);
            return copy;
        }

        public void CopyFrom(RSSFeedItem other)
        {
            // Struct assignment copies every simple field at once; the base state is copied after
            // it.
            _fields = other._fields;
            base.CopyFrom(other);
        }

    }
}
