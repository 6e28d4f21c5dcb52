/*
 * Loads the access-point files from the active dial directory, derives region, city and country
 * lists from them, and answers lookups over the loaded access points. Load order matters: regions
 * aggregate access-point media bits, cities are keyed from access points and regions, and
 * countries aggregate city bits, so each list must be filled before the next. Processed files are
 * reused when present and rebuilt otherwise; Unload empties all four lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using sydeTix.Logger;

namespace sydeTix.DialPhonebook
{
    /// <summary>
    /// Offline phonebook location definitions.
    /// </summary>
    public class Phonebook
    {
        #region [ LOAD OPERATION - LOAD FILES ]

        // Operation definitions
        private readonly IAppLog _log = new AppLog("", true);

        // Data definitions
        private readonly PopList    _popList    = new PopList();
        private readonly RegionList _regionList = new RegionList();
        private readonly CityList   _cityList   = new CityList();
        private readonly CountryList _countryList = new CountryList();
        private const string COUNTRY_FILE = "country.txt";
        private const string PROCESSED_COUNTRY_FILE = "countryp.txt";
        private const string PROCESSED_REGION_FILE = "regionp.txt";
        private const string REGION_FILE = "region.txt";
        private const string PHONEBOOK_FILE = "pbook.txt";
        private const string CUSTOMERPB_FILE = "cbook.txt";
        private const string DIRECTORY_FOLDER = "\\directory\\";
        private const string ALL_CITY_FILE = "US_all_city.txt";
        private const string CITY_FILE = "city.txt";
        public PopList PopList
        {
            get { return _popList; }
        }

        public RegionList RegionList
        {
            get { return _regionList; }
        }

        public CityList CityList
        {
            get { return _cityList; }
        }

        public CountryList CountryList
        {
            get { return _countryList; }
        }

        public bool Load()
        {
            bool success = false;
            // An empty registry value yields only the folder name with a leading backslash, which
            // resolves against the current drive's root.
            string sydeTixPopFile = Util.GetActiveDialPath() + DIRECTORY_FOLDER;
            _log.Info("Phonebook directory path: {0}", sydeTixPopFile);
            if (!Directory.Exists(sydeTixPopFile))
            {
                _log.Error("Directory path '{0}' does not exist", sydeTixPopFile);
            }
            else
            {
                try
                {
                    // Clears the list and adds main-phonebook entries; return codes are ignored,
                    // so a missing file is only logged and loading continues.
                    _popList.Load(true, sydeTixPopFile + PHONEBOOK_FILE, false, true);
                    _log.Info("PBOOK load operation complete");
                    // Does not clear, so customer entries are appended after the main ones and
                    // flagged as CustomerPop.
                    _popList.Load(false, sydeTixPopFile + CUSTOMERPB_FILE, false, false);
                    _log.Info("CBOOK load operation complete");

                    string processedRegionFile = sydeTixPopFile + PROCESSED_REGION_FILE;
                    string regionFile = sydeTixPopFile + REGION_FILE;
                    _regionList.Load(processedRegionFile, regionFile, _popList);
                    _log.Info("REGION file load operation complete");

                    string cityFile = sydeTixPopFile + CITY_FILE;
                    _cityList.Load(cityFile, _popList, _regionList);
                    _log.Info("CITY file load operation complete");

                    string processedCountryFile = sydeTixPopFile + PROCESSED_COUNTRY_FILE;
                    string countryFile = sydeTixPopFile + COUNTRY_FILE;
                    _countryList.Load(processedCountryFile, countryFile, _cityList);
                    _log.Info("COUNTRY file load operation complete");

                    // Reached only if no step threw; for example, a non-numeric integer token or a
                    // bad hex media value throws, and the catch leaves the result false.
                    success = true;
                }
                catch (Exception exp)
                {
                    _log.Error(exp);
                }
            }
            return success;
        }

        public void Unload()
        {
            _popList.Clear();
            _regionList.Clear();
            _cityList.Clear();
            _countryList.Clear();
        }
        #endregion

        #region [ SEARCH OPERATION - SEARCH PHONEBOOK ]

        public List<Pop> SearchCountryLevel(string countryCode)
        {
            _log.Info("Search parameters: Country code {0}", countryCode);
            // Comparisons are exact and case-sensitive; FindAll returns a new list, which is empty
            // when nothing matches.
            List<Pop> popList = _popList.FindAll(POP =>
            {
                return countryCode == POP.CountryCode;
            });
            return popList;
        }

        public List<Pop> SearchRegionLevel(string countryCode, string regionCode)
        {
            _log.Info("Search parameters: Country code {0}, Region code: {1}", countryCode, regionCode);
            List<Pop> popList = _popList.FindAll(POP =>
            {
                return ((countryCode == POP.CountryCode) && (regionCode == POP.RegionCode));
            });
            return popList;
        }

        public List<Pop> SearchCityLevel(string countryCode, string regionCode, string city)
        {
            _log.Info("Search parameters: Country code {0}, Region code: {1}, City name: {2}", countryCode, regionCode, city);
            List<Pop> popList = _popList.FindAll(POP =>
            {
                return ((countryCode == POP.CountryCode) && (regionCode == POP.RegionCode) && (city == POP.City));
            });
            return popList;

        }

        /// <summary>
        /// Ignores the region, so same-named cities in different regions of one country are all
        /// returned.
        /// </summary>
        public List<Pop> SearchCityLevel(string countryCode, string city)
        {
            _log.Info("Search parameters: Country code {0}, City name: {1}", countryCode, city);
            List<Pop> popList = _popList.FindAll(POP =>
            {
                return ((countryCode == POP.CountryCode) && (city == POP.City));
            });
            return popList;
        }

        private bool CheckAccessType(Pop pop, int mediaAccType)
        {
            // True when any bit overlaps, e.g. an access point with 12 against mask 4 gives 4, so
            // true.
            return (0 != (pop.MediaAccType & mediaAccType));
        }

        /// <summary>
        /// Returns 0 when the country code is unknown, so callers cannot tell a missing country
        /// from a stored zero.
        /// </summary>
        public int GetTapiCode(string countryCode)
        {
            var country = _countryList.FindCountryByCode(countryCode);
            if (country != null)
            {
                return country.TapiCode;
            }
            return 0;
        }
        #endregion
    }
}
