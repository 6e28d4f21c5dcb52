/*
 * Represents one region row: the string constructor reads the country code, region code, name,
 * abbreviation and media bits by position, and Save writes them in that order, so processed files
 * reload unchanged.
 */
namespace sydeTix.DialPhonebook
{
    public class Region
    {
        /// <summary>
        /// Used when no parsed row exists; all text fields are empty and MediaAccType is 0.
        /// </summary>
        public Region()
        {
            CountryCode = string.Empty;
            Code = string.Empty;
            Name = string.Empty;
            Abbr = string.Empty;
        }

        private const int COUNTRY_CODE_TOKEN = 0;
        private const int REGION_CODE_TOKEN = 1;
        private const int REGION_NAME_TOKEN = 2;
        private const int REGION_ABBR_TOKEN = 3;
        private const int MEDIA_ACCTYPE_TOKEN = 4;
        public  const int TOKEN_COUNT = 5;

        /// <summary>
        /// Missing text tokens become empty strings and a missing media token becomes 0; RegionList
        /// overwrites MediaAccType when it rebuilds from access points.
        /// </summary>
        public Region(string regionDetail)
        {
            Tokenizer buffer = new Tokenizer(regionDetail, ',');

            Code = buffer.GetToken(REGION_CODE_TOKEN) ?? string.Empty;
            CountryCode = buffer.GetToken(COUNTRY_CODE_TOKEN) ?? string.Empty;
            Name = buffer.GetToken(REGION_NAME_TOKEN) ?? string.Empty;
            Abbr = buffer.GetToken(REGION_ABBR_TOKEN) ?? string.Empty;
            MediaAccType = buffer.GetIntToken(MEDIA_ACCTYPE_TOKEN);
        }

        public string CountryCode { get; private set; }

        public string Code { get; private set; }

        public string Name { get; private set; }

        public string Abbr { get; private set; }

        public int MediaAccType { get; set; }

        public void Save(System.IO.StreamWriter stream)
        {
            stream.WriteLine("{0},{1},{2},{3},{4}", CountryCode, Code, Name, Abbr, MediaAccType);
        }
    }
}
