/*
 * Represents one city row of the processed city file, built either by parsing a comma-separated
 * line or from an access point plus its looked-up region. Save writes the fields in the same order
 * the string constructor reads them, so a written file loads back with the same values.
 */
namespace sydeTix.DialPhonebook
{
    public class City
    {
        private const int COUNTRY_TOKEN = 0;
        private const int REGION_TOKEN  = 1;
        private const int CITY_TOKEN    = 2;
        private const int REGION_ABBR_TOKEN = 3;
        private const int MEDIA_ACCTYPE_TOKEN = 4;
        public const int TOKEN_COUNT = 5;
        /// <summary>
        /// Missing tokens become empty strings and a missing media token becomes 0; a non-numeric
        /// media token makes Int32.Parse throw.
        /// </summary>
        public City(string regionDetail)
        {
            Tokenizer buffer = new Tokenizer(regionDetail, ',');
            
            CountryCode = buffer.GetToken(COUNTRY_TOKEN) ?? string.Empty;
            RegionCode  = buffer.GetToken(REGION_TOKEN)  ?? string.Empty;
            Name        = buffer.GetToken(CITY_TOKEN)    ?? string.Empty;
            RegionAbbr  = buffer.GetToken(REGION_ABBR_TOKEN) ?? string.Empty;
            MediaAccType = buffer.GetIntToken(MEDIA_ACCTYPE_TOKEN);
        }

        /// <summary>
        /// MediaAccType stays 0 here; CityList ORs the access points' media bits into it
        /// afterwards.
        /// </summary>
        public City(Pop pop, Region region)
        {
            CountryCode = pop.CountryCode;
            RegionCode  = pop.RegionCode;
            Name        = pop.City;
            if (region != null)
            {
                RegionAbbr = region.Abbr;
            }
            else
            {
                RegionAbbr = string.Empty;
            }
        }

        public string Name { get; private set; }

        public string CountryCode { get; private set; }

        public string RegionCode { get; private set; }

        public string RegionAbbr { get; private set; }

        public int MediaAccType { get; set; }

        public void Save(System.IO.StreamWriter stream)
        {
            stream.WriteLine("{0},{1},{2},{3},{4}", CountryCode, RegionCode, Name, RegionAbbr, MediaAccType);
        }
    }
}
