using System;

namespace sydeTix.UpdateAgent.Plugin.ClientTransactions
{
    /// <summary>
    /// A brown-list download: the region list it carries and its type (white or black list).
    /// </summary>
    [Serializable]
    public class BrownListFileManifest : FileManifest
    {
        public string Type { get; set; }

        public string RegionId { get; set; }
    }
}
