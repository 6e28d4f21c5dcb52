using System;
using System.Collections.Generic;

namespace iMobility.Resources
{
    /// <summary>
    /// The texts of the mobile network's 3GPP cause codes, by "category+code": each SRID named
    /// CauseCode_&lt;category&gt;_&lt;code&gt; is one.
    /// </summary>
    public class CauseCodeMapping3GPP
    {
        public class SRIDCauseCodeMap
        {
            public SRID SRID { get; set; }

            /// <summary>
            /// The text shown when the string table has none for the SRID.
            /// </summary>
            public string CauseCode { get; set; }
        }

        public static readonly Dictionary<string, SRIDCauseCodeMap> CauseCodeToMessageTable = CreateTable();

        static Dictionary<string, SRIDCauseCodeMap> CreateTable()
        {
            var table = new Dictionary<string, SRIDCauseCodeMap>();
            foreach (SRID srid in Enum.GetValues(typeof(SRID)))
            {
                string[] parts = srid.ToString().Split('_');
                if (parts.Length == 3 && parts[0] == "CauseCode")
                {
                    table[parts[1] + "+" + parts[2]] = new SRIDCauseCodeMap
                    {
                        SRID = srid,
                        CauseCode = string.Format("Mobile network error {0}+{1}.", parts[1], parts[2])
                    };
                }
            }
            return table;
        }

        /// <summary>
        /// The translated text of a cause code, where the user's language has one.
        /// </summary>
        public static class LocalCauseCodeMapping3GPP
        {
            public static string CauseCodeToMessage(string category, string causeCode)
            {
                SRIDCauseCodeMap map;
                return CauseCodeToMessageTable.TryGetValue(category + "+" + causeCode, out map) ? StringTable.TryGet(map.SRID) : null;
            }
        }
    }
}
