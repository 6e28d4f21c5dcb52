/*
 * Plain record of an account name, a directory file name and an icon; MBConfigInfo keys these by
 * string in its APN directory map.
 */
using System;

namespace sydeTix.EngineDefinitions
{
    public class MBNetworkDirectory
    {
        public MBNetworkDirectory()
        {
        }

        public String AccountName { get; set; }

        public String DirectoryFileName { get; set; }

        public String DirectoryIcon { get; set; }
    }
}
