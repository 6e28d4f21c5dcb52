/*
 * Describes one downloaded brownlist file, deriving its region, list type and SQLite store name
 * from a region_type identifier.
 */
namespace sydeTix.ConfigMgr.BrownList
{
    public class DownloadedFile
    {
        public const string FORMAT_SQL = "sql";
        public const string FORMAT_SQLITE = "sqlite";

        public readonly string Name;
        public readonly string ContentType;
        public readonly string RegionId;
        public readonly string Type;
        public readonly string DbFile;

        /// <summary>
        /// regionIdType must contain '_': "R1_whitelist" gives RegionId "R1", Type "whitelist" and
        /// DbFile "R1_whitelist.sqlite". Without '_', the constructor throws
        /// IndexOutOfRangeException, and any parts after a second '_' are ignored.
        /// </summary>
        public DownloadedFile(string name, string format, string regionIdType)
        {
            Name = name;
            ContentType = format;
            string[] regionAndType = regionIdType.Split('_');
            RegionId = regionAndType[0];
            Type = regionAndType[1];
            DbFile = string.Format("{0}.{1}", regionIdType, FORMAT_SQLITE);
        }

        public override string ToString()
        {
            System.Text.StringBuilder strbuf = new System.Text.StringBuilder();
            strbuf.Append("Name:").Append(Name).Append(", ");
            strbuf.Append("RegionId:").Append(RegionId).Append(", ");
            strbuf.Append("Type:").Append(Type).Append(", ");
            strbuf.Append("Format:").Append(ContentType).Append(", ");
            strbuf.Append("DbFile:").Append(DbFile);
            return strbuf.ToString();
        }
    }
}
