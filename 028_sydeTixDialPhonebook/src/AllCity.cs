/*
 * Reads a text file line by line into a list and answers membership queries against it by binary
 * search. Load must run before Match, and a missing file leaves the list empty so that every Match
 * returns false.
 */
using System.Collections;
using System.IO;

namespace sydeTix.DialPhonebook
{
    public class AllCity
    {
        // Data definitions
        private ArrayList m_allCity;

        // Operation definitions
        public AllCity()
        {
            m_allCity = new ArrayList();
        }

        public void Load()
        {
            Load("US_all_city.txt");
        }

        public void Load(string strAllCityFile)
        {
            m_allCity.Clear();

            if (!File.Exists(strAllCityFile))
            {
                return;
            }

            string[] entries = File.ReadAllLines(strAllCityFile);

            for (int i = 0; i < entries.Length; i++)
            {
                m_allCity.Add(entries[i]);
            }
        }

        public bool Match(string strAreaCode)
        {
            bool found = false;
            // ArrayList.BinarySearch with the default string comparer gives correct answers only
            // when the file's lines are already in ascending order.
            if (m_allCity.BinarySearch(strAreaCode) >= 0)
            {
                found = true;
            }
            return found;
        }
    }
}
