/*
 * XPath expressions selecting the id, version and version delimiter attributes of a CMPolicy
 * element.
 */
using System;

namespace sydeTix.ConfigMgr
{
    class XMLCMPolicy
    {
        public const string ID              = "CMPolicy/@id";
        public const string Version         = "CMPolicy/@version";
        public const string VersionDelimiter = "CMPolicy/@delimiter";
    }
}
