/*
 * Loads countries from the processed file when it exists. Otherwise it parses the raw country file
 * through a recursive call, sets each country's media bits to the OR of its cities' bits, and
 * writes the processed file, so the city list must be loaded first.
 */
using System.Collections.Generic;
using System.IO;
using sydeTix.Logger;

namespace sydeTix.DialPhonebook
{
    public class CountryList : List<Country>
    {
        private IAppLog _log = new AppLog(string.Empty, true);

        public int Load(string processedCountryFile, string countryFile, CityList cityList)
        {
            _log.Info("Processing file: {0}", processedCountryFile);

            this.Clear();

            if (!File.Exists(processedCountryFile))
            {
                if ((countryFile == null) || (cityList == null))
                {
                    // A non-zero result means nothing was loaded; the recursive call returns here
                    // when the raw file is also missing, because it passes null lists.
                    return 1;
                }
                if (Load(countryFile, null, null) != 0)
                {
                    return 1;
                }
                UpdateCountryPopMediaAccTypes(cityList);
                // Save appends, but the processed file was just found missing, so this creates it.
                Save(processedCountryFile);
            }
            else
            {
                string[] entries = File.ReadAllLines(processedCountryFile);
                foreach (string strEntry in entries)
                {
                    // Only three tokens are required; absent sort and media tokens read as 0, and
                    // Country turns a zero sort value into -1.
                    if (!Util.IsCommentLine(strEntry) &&
                        (Util.GetTokenCount(strEntry, ',') >= 3))
                    {
                        Country country = new Country(strEntry);
                        this.Add(country);
                    }
                }
                _log.Info("Country list count {0}", Count);
            }
            return 0;
        }

        public Country GetCountry(Pop pop)
        {
            // A null access point gives null without a lookup.
            return ((pop != null) ? FindCountryByCode(pop.CountryCode) : null);
        }

        private void Save(string countryFile)
        {
            using (StreamWriter stream = new StreamWriter(countryFile, true))
            {
                foreach (Country country in this)
                {
                    country.Save(stream);
                }
                stream.Close();
            }
        }

        private void UpdateCountryPopMediaAccTypes(CityList cityList)
        {
            if (cityList != null)
            {
                ForEach(country => SetCountryPopMediaAccTypes(country, cityList));
            }
        }

        private void SetCountryPopMediaAccTypes(Country country, CityList cityList)
        {
            if ((country != null) && (cityList != null))
            {
                int mediaAccType = 0;
                // Scans every city for each country, e.g. cities of "AB" with bits 4 and 16 give
                // the country 20; a country with no cities gets 0.
                foreach (City city in cityList)
                {
                    if (city.CountryCode == country.Code)
                    {
                        mediaAccType |= city.MediaAccType;
                    }
                }
                country.MediaAccType = mediaAccType;
            }
        }

        public Country FindCountryByCode(string countryCode)
        {
            // Exact, case-sensitive match; returns the first country found, or null.
            return Find(country => country.Code == countryCode);
        }

        public Country FindCountryByName(string countryName)
        {
            return Find(country => country.Name == countryName);
        }
    }
}
