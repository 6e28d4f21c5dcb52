/*
 * Holds a product's id and version, built either from a two-column name/value table returned by
 * the core or from explicit values.
 */
using System;

namespace GenOpswatAdapter
{
    public class OESISProduct
    {
        int m_prodId;
        string m_prodVersion;

        public OESISProduct(object[,] productInfo)
        {
            // Rows with other names are ignored, and a repeated name keeps its last value. A
            // missing id stays 0, a missing version stays null, and a non-numeric id makes
            // Int32.Parse throw.
            int count = productInfo.GetLength(0);

            for (int i = 0; i < count; i++)
            {
                string prop = productInfo[i, 0].ToString();
                string val = productInfo[i, 1].ToString();

                if (prop.Equals(OESISConstants.PROP__SEC_PROD__PRODUCT_ID))
                {
                    m_prodId = Int32.Parse(val);
                }
                else if (prop.Equals(OESISConstants.PROP__SEC__PRODUCT_VERSION))
                {
                    m_prodVersion = val;
                }
            }
        }


        public OESISProduct(int prodID, string prodVersion)
        {
            m_prodId = prodID;
            m_prodVersion = prodVersion;
        }

        public int ProductID { get { return m_prodId; } }

        public string ProductVersion { get { return m_prodVersion; } }
    }
}
