/*
 * Loads regions from the processed file when it exists. Otherwise it parses the raw region file
 * through a recursive call with null arguments, sets each region's media bits from the access
 * points, and saves the processed file. The access-point list must be loaded beforehand, and both
 * paths clear the list first.
 */
using System.Collections.Generic;
using System.IO;
using sydeTix.DialPhonebook;
using sydeTix.Logger;

namespace sydeTix.DialPhonebook
{
    public class RegionList : List<Region>
    {
        private readonly IAppLog _log = new AppLog(string.Empty, true);
        public int Load(string processedRegionFile, string regionFile, PopList popList)
        {
            // 0 means regions were read; 1 means the processed file was missing and the raw file
            // or an argument was missing too.
            int retCode = 0;

            _log.Info("Processing file: {0}", processedRegionFile);

            this.Clear();

            if (!File.Exists(processedRegionFile))
            {
                _log.Info("File '{0}' does not exist", processedRegionFile);
                if ((regionFile == null) || (popList == null))
                {
                    retCode = 1; // nothing to do
                }
                else
                {
                    // The inner call receives null arguments, so if the raw file is also absent it
                    // returns 1 and nothing is saved.
                    if (Load(regionFile, null, null) != 0)
                    {
                        retCode = 1; // nothing to do
                    }
                    else
                    {
                        UpdateRegionPopMediaAccTypes(popList);
                        // Save appends, which creates the file because it was just found missing.
                        Save(processedRegionFile);
                        _log.Info("Region list count {0}", Count);
                    }
                }
            }
            else
            {
                string[] entries = File.ReadAllLines(processedRegionFile);
                foreach (string strEntry in entries)
                {
                    // Four tokens suffice; a missing media token reads as 0, e.g. "AB,R1,Name,Abr"
                    // gives MediaAccType 0 until the bits are recomputed.
                    if (!Util.IsCommentLine(strEntry) &&
                        (Util.GetTokenCount(strEntry, ',') >= 4))
                    {
                        Region region = new Region(strEntry);
                        this.Add(region);
                    }
                }
            }
            return retCode;
        }

        private void Save(string regionFile)
        {
            using (StreamWriter stream = new StreamWriter(regionFile, true))
            {
                foreach (Region region in this)
                {
                    region.Save(stream);
                }
            }
        }

        public Region FindRegionByCode(string regionCode)
        {
            // Returns the first region with this code in any country, or null.
            Region region = this.Find(REGION =>
            {
                return (REGION.Code == regionCode); 
            });
            return region;
        }

        public Region FindRegionByName(string regionName, string countryCode)
        {
            Region region = this.Find(REGION =>
            {
                return ((REGION.Name == regionName) && (REGION.CountryCode == countryCode));
            });
            return region;
        }

        private void UpdateRegionPopMediaAccTypes(PopList popList)
        {
            if (popList != null)
            {
                for (int i = 0; i < this.Count; i++)
                {
                    Region region = base[i];
                    SetRegionPopMediaAccTypes(region, popList);
                }
            }
        }

        private void SetRegionPopMediaAccTypes(Region region, PopList popList)
        {
            if ((popList != null) && (popList != null))
            {
                int mediaAccType = 0;
                for (int j = 0; j < popList.Count; j++)
                {
                    Pop pop = popList[j];
                    // Matches on region code alone, so access points from other countries that
                    // share the code also contribute bits.
                    if ((pop.RegionCode == region.Code))
                    {
                        // GetISeelOnly returns false, so every matching access point contributes.
                        if (!AdminPref.GetISeelOnly() ||
                             !pop.sydeTixPop || pop.iSEELEnabled)
                        {
                            mediaAccType |= pop.MediaAccType;
                        }
                    }
                }
                // Stores the OR of all matching bits, e.g. 4 and 8 give 12; a region with no
                // access points ends with 0, replacing its parsed value.
                region.MediaAccType = mediaAccType;
            }
        }
    }
}
