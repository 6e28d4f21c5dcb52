using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml;

namespace iMobility.ViewModel
{
    /// <summary>
    /// An RSS or Atom feed read from its address: its title, description and stories.
    /// </summary>
    public class OMSyndicationFeed
    {
        public string Title { get; private set; }
        public string Description { get; private set; }
        public IEnumerable<OMSyndicationItem> Items { get; private set; }

        public static OMSyndicationFeed Load(string feedUri)
        {
            using (var reader = XmlReader.Create(feedUri))
            {
                var feed = SyndicationFeed.Load(reader);
                return new OMSyndicationFeed
                {
                    Title = feed.Title != null ? feed.Title.Text : null,
                    Description = feed.Description != null ? feed.Description.Text : null,
                    Items = feed.Items.Select(o => new OMSyndicationItem(o)).ToList()
                };
            }
        }
    }

    /// <summary>
    /// One story of a feed: its title, summary, publishing date and the link to the story.
    /// </summary>
    public class OMSyndicationItem
    {
        internal OMSyndicationItem(SyndicationItem item)
        {
            Title = item.Title != null ? item.Title.Text : null;
            Summary = item.Summary != null ? item.Summary.Text : null;
            PublishDate = item.PublishDate;
            StoryLink = item.Links.Count > 0 ? item.Links[0].Uri : null;
        }

        public string Title { get; private set; }
        public string Summary { get; private set; }
        public DateTimeOffset PublishDate { get; private set; }
        public Uri StoryLink { get; private set; }
    }
}
