/*
 * Builds the city list. If the city file is absent, it derives one entry per distinct country,
 * region and city from the access points, ORs their media bits into each city and writes the file;
 * otherwise it only parses the file. The private key map is filled only on the rebuild path, where
 * AddSort uses it to skip duplicates and UpdateCityPopMediaAccTypes uses it to find cities, so
 * AddSort must run first.
 */
using System.Collections.Generic;
using System.IO;
using sydeTix.DialPhonebook;
using sydeTix.Logger;

namespace sydeTix.DialPhonebook
{
    public class CityList : List<City>
    {
        // Operation definitions
        private readonly IAppLog _log = new AppLog(string.Empty, true);

        // We don't need to sort 'cause it's preprocessed correctly.
        public int Load(string cityFile, PopList popList, RegionList regionList)
        {
            _log.Info("Processing file: {0}", cityFile);

            this.Clear();
            _map.Clear();

            if (!File.Exists(cityFile))
            {
                for (int i = 0; i < popList.Count; i++)
                {
                    Pop pop = popList[i];
                    // GetISeelOnly returns false, so this condition holds for every access point.
                    if (!AdminPref.GetISeelOnly() || pop.iSEELEnabled || pop.CustomerPop)
                    {
                        AddSort(pop, regionList);
                    }
                }
                // With no access points nothing is saved, so the next Load attempts the rebuild
                // again.
                if (popList.Count > 0)
                {
                    UpdateCityPopMediaAccTypes(popList);
                    Save(cityFile);
                }
                _log.Info("City list count {0}", Count);
            }
            else
            {
                string[] entries = File.ReadAllLines(cityFile);
                foreach (string strEntry in entries)
                {
                    // An empty line is not a comment, but it splits into one token, so it fails
                    // the count check and is skipped.
                    if (!Util.IsCommentLine(strEntry) &&
                        (Util.GetTokenCount(strEntry, ',') >= City.TOKEN_COUNT))
                    {
                        City city = new City(strEntry);
                        this.Add(city);
                    }
                }
            }
            // Returns 0 on both paths; I/O or parse errors reach callers only as exceptions.
            return 0;
        }

        /// <summary>
        /// The map is cleared together with the list at the start of each Load call, so a reload
        /// without the file rebuilds the cities from the access points.
        /// </summary>
        private Dictionary<string, City> _map = new Dictionary<string, City>();

        private void AddSort(Pop pop, RegionList regionList)
        {
            // The key joins the three fields with commas, e.g. "AB,R1,Town", and must match the
            // key built in UpdateCityPopMediaAccTypes.
            string Key = string.Format("{0},{1},{2}", pop.CountryCode, pop.RegionCode, pop.City);
            City order;
            if (!_map.TryGetValue(Key, out order))
            {
                Region region = null;
                if (pop.RegionCode.Length > 0)
                {
                    // Compares the access point's region code against each region's Name within
                    // the same country; no match, or an empty region code, leaves the abbreviation
                    // empty.
                    region = regionList.FindRegionByName(pop.RegionCode, pop.CountryCode);
                }
                order = new City(pop, region);
                this.Add(order);
                _map.Add(Key, order);
            }
        }

        private void UpdateCityPopMediaAccTypes(PopList popList)
        {
            if (popList != null)
            {
                string key = string.Empty;
                Pop pop = null;
                City city = null;
                for (int i = 0; i < popList.Count; i++)
                {
                    pop = popList[i];
                    if (!AdminPref.GetISeelOnly() || !pop.sydeTixPop || pop.iSEELEnabled)
                    {
                        key = string.Format("{0},{1},{2}", pop.CountryCode, pop.RegionCode, pop.City);
                        if (_map.TryGetValue(key, out city))
                        {
                            // Bits accumulate across access points, e.g. one with 4 and one with 8
                            // in the same city give 12.
                            city.MediaAccType |= pop.MediaAccType;
                        }
                    }
                }
            }
        }

        private void Save(string cityFile)
        {
            // Opens in append mode; Save is reached only when the file was found missing, so this
            // effectively creates it.
            using (StreamWriter stream = new StreamWriter(cityFile, true))
            {
                foreach (City city in this)
                {
                    city.Save(stream);
                }
            }
        }
    }
}
