/*
 * Defines the events for brownlist downloads and updates. The downloaded event carries a packed
 * description of the received files and unpacks it into DownloadedFile objects on first request.
 */
using sydeTix.EventDispatchAndSink;

namespace sydeTix.ConfigMgr.BrownList
{
    public delegate void BrownListEventDelegate(BrownListEvent evt);

    public abstract class BrownListEvent : AbstractMobilityEngineEvent
    { }

    public class BrownListDownloadedEvent : BrownListEvent
    {
        private System.Collections.Generic.List<DownloadedFile> _updatedFiles;
        private string _rawUpdateString = string.Empty;

        public BrownListDownloadedEvent(string filesUpdated)
        {
            _updatedFiles = new System.Collections.Generic.List<DownloadedFile>();
            _rawUpdateString = filesUpdated;
        }

        /// <summary>
        /// Expects three ';'-separated sections: names, then region_type ids, then formats, each a
        /// comma list paired by index. For example, "d1,d2;R1_whitelist,R2_blacklist;sql,sql"
        /// yields two files. A short section or malformed id throws, and the catch keeps whatever
        /// was added before it.
        /// </summary>
        private void PopulateFiles(string filesUpdated)
        {
            try
            {
                string[] updates = filesUpdated.Split(';');
                string[] versions = updates[0].Split(',');
                string[] regionids = updates[1].Split(',');
                string[] formats = updates[2].Split(',');
                for(int i = 0; i < versions.Length; i++)
                {
                    DownloadedFile df = new DownloadedFile(versions[i], formats[i], regionids[i]);
                    _updatedFiles.Add(df);
                }
            }
            catch(System.Exception)
            {
            }
        }

        public DownloadedFile[] GetUpdatedFiles()
        {
            // Parsing is deferred to the first request, and an empty result is parsed again on
            // each later call.
            if(_updatedFiles.Count == 0)
            {
                PopulateFiles(_rawUpdateString);
            }
            return _updatedFiles.ToArray();
        }
    }

    public class BrownListUpdatedEvent : BrownListEvent
    { }
}
