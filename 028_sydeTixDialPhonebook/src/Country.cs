/*
 * Represents one country row, parsed from a comma-separated line and written back by Save in the
 * same field order, so processed files reload with the same values.
 */
namespace sydeTix.DialPhonebook
{
    public class Country
    {
        private const int CODE_TOKEN = 0;
        private const int TAPI_CODE_TOKEN = 1;
        private const int NAME_TOKEN = 2;
        private const int ALL_CITY_SORT_TOKEN = 3;
        private const int MEDIA_ACCTYPE_TOKEN = 4;
        public const int TOKEN_COUNT = 5;

        public Country()
        {
            Name = string.Empty;
            Code = string.Empty;
        }

        /// <summary>
        /// Example: "AB,7,Name,0,5" gives Code "AB", TapiCode 7, AllCitySort -1 and MediaAccType 5;
        /// missing integer tokens read as 0 and non-numeric ones make Int32.Parse throw.
        /// </summary>
        public Country(string countryDetail)
        {
            Tokenizer buffer = new Tokenizer(countryDetail, ',');

            Code = buffer.GetToken(CODE_TOKEN) ?? string.Empty;
            TapiCode = buffer.GetIntToken(TAPI_CODE_TOKEN);
            Name = buffer.GetToken(NAME_TOKEN) ?? string.Empty;

            AllCitySort = buffer.GetIntToken(ALL_CITY_SORT_TOKEN);

            MediaAccType = buffer.GetIntToken(MEDIA_ACCTYPE_TOKEN);

            // A zero sort value, including one from a missing token, is stored as -1.
            if (AllCitySort == 0)
            {
                AllCitySort = -1;
            }
        }

        public string Name { get; private set; }

        public string Code { get; private set; }

        public int TapiCode { get; private set; }

        public int AllCitySort { get; private set; }

        public bool InUse { get; private set; }

        public int MediaAccType { get; set; }

        public void Save(System.IO.StreamWriter stream)
        {
            stream.WriteLine("{0},{1},{2},{3},{4}", Code, TapiCode, Name, AllCitySort, MediaAccType);
        }
    }
}
