using System;
using System.Xml.Serialization;
using System.Windows.Media;

namespace iMobility.Util
{
    /// <summary>
    /// Represents a Color in the CSS Skinning domain.
    /// </summary>
    [Serializable]
    public class CSSColor : IEquatable<CSSColor>, ICloneable
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CSSColor() { }

        /// <summary>
        /// Constructor, takes user defined alpha value and color (string)
        /// </summary>
        /// <remarks>
        /// This constructor sets the alpha or transparency level and the color of the new CSS color instance
        /// 
        /// <para><b>Usage:</b></para> 
        /// 
        /// <para> Ex: CSSColor orange = CSSColor(0.0, "#FFE97E")</para> 
        /// 
        /// <para>Note: The alpha value should be between zero and one</para>
        /// </remarks>
        public CSSColor(float alpha, string color)
        {
            // Alpha is stored as given and not limited to the range zero to one here.
            Alpha = alpha;
            Color = color;
        }

        /// <summary>
        /// Constructor, takes the color and automatically populates its RGB to an hx value and passes its alpha value to new instance
        /// </summary>
        /// <remarks>
        /// This constructor sets the alpha and string value.  The color is based on an argument of type Color, being within the
        /// name space of System.Windows.Media
        /// </remarks>
        public CSSColor(Color WPFColor)
        {
            // ScA is the alpha as a float from 0 to 1; for example, A = 128 gives about 0.502.
            Alpha = WPFColor.ScA;
            // Only RGB goes into the string, for example R = 255, G = 233, B = 126 gives
            // "#FFE97E"; alpha is kept separately in Alpha.
            Color = String.Format("#{0:X2}{1:X2}{2:X2}", WPFColor.R, WPFColor.G, WPFColor.B);
        }

        /// <summary>Gets or sets the alpha value of a CSSColor</summary>
        [XmlElement("Alpha")]
        public float Alpha { get; set; }

        /// <summary>Gets or sets the RGB color of a CSSColor</summary>
        [XmlElement("Color")]
        public string Color { get; set; }

        /// <summary>Gets the WPFColor equivalent of a CSSColor value.</summary>
        /// <remarks>
        /// <para>Differences:</para>
        /// <para>CSS colors are in the RGBA format, where WPF colors in the ARGB format</para>
        /// </remarks>
        public System.Windows.Media.Color WPFColor
        {
            get
            {
                // Throws when Color is null or not a name or hex value that ColorConverter
                // accepts; brush creation catches this and returns null.
                System.Windows.Media.Color res = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(Color);
                // Alpha replaces any alpha parsed from the string, so "#80FFFFFF" with Alpha 1
                // comes out opaque.
                res.ScA = Alpha;
                return res;
            }
        }
        /// <summary>
        /// WPF friendly ToString returns alpha and color value.
        /// </summary>
        public override string ToString()
        {
            return String.Format("({0}, {1})", Alpha, Color);
        }

        /// <summary>
        /// Equals Method to match objects of type CSSColor
        /// </summary>
        /// <remarks>
        /// Calls overridden Equals method to compare alpha values and colors. 
        /// Override allows for either name colors or hex colors to be compared
        /// </remarks>
        public static bool Equals(CSSColor x, CSSColor y)
        {
            if (x != null)
                return x.Equals(y);

            return y == null;
        }

        /// <summary>
        /// IEquatable CSSColor Equals Method Implementation
        /// </summary>
        public bool Equals(CSSColor other)
        {
            if (other == null)
                return false;

            // Strings are compared exactly, so "Red" and "#FF0000", or a different letter case,
            // are not equal; Alpha is an exact float comparison.
            return Color == other.Color
                && Alpha == other.Alpha;
        }

        /// <summary>
        /// IEquatable CSSColor Equals Method Override Implementation
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as CSSColor);
        }

        /// <summary>
        /// Override GetHashCode. Calls to-string method and gets its hash code
        /// </summary>
        public override int GetHashCode()
        {
            // Built from the same Alpha and Color that Equals compares, so equal colors always
            // hash alike.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Clones the current CSSColor Element
        /// </summary>
        public object Clone()
        {
            // Shallow copy; both fields are immutable, so the copy is independent.
            return this.MemberwiseClone();
        }
    }
}
