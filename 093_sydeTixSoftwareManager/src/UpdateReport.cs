using System;

namespace sydeTix.SoftwareManager
{
    /// <summary>
    /// What the patcher reports back to the software manager (Report.xml) after an update.
    /// </summary>
    public class UpdateReport
    {
        public enum UpdateResult
        {
            Success,
            Failure
        }

        public UpdateResult Result;

        public DateTime CompletionTimestamp;
    }
}
