using System;
using System.Xml.Serialization;

namespace iMobility.Util
{
    /// <summary>
    /// Represents a Brush element in a client format that can be shared with the server.
    /// </summary>
    [Serializable]
    public class UIConfigBrush : IEquatable<UIConfigBrush>, ICloneable
    {
        /// <summary>
        /// Default constructor. Sets the Brush member to null
        /// </summary>
        public UIConfigBrush()
        {
            Brush = null;
        }

        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="solidAlpha"> Alpha value such as 0.0 or 1.0, the brush to create</param>
        /// <param name="solidColor"> An RGB color in the form of hexidecimal or color name</param>
        /// <remarks>
        /// <para>Usage: UIConfigBrush(0.0, "#333333"); or UIConfigBrush(0.7, "CornFlowerBlue")</para>
        /// <para> Brush member will be created using the solid color constructor overload <see> CSSSolidBrush </see> </para>
        /// </remarks>
        public UIConfigBrush(float solidAlpha, string solidColor)
        {
            Brush = new CSSSolidBrush(solidAlpha, solidColor);
        }

        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="startAlpha"> Starting alpha value such as 0.0 or 1.0, for the gradient brush to create</param>
        /// <param name="startColor"> Beginning RGB color in the form of hexidecimal or color name</param>
        /// <param name="endAlpha"> Ending alpha value such as 0.0 or 1.0, for the gradient brush to create</param>
        /// <param name="endColor"> Final RGB color in the form of hexidecimal or color name</param>
        /// <remarks>
        /// <para>Usage: CSSBrush(0.1, "#FFFFFF", 1.0, "#000000") <br></br>
        /// <para>'Solid' boolean will be false, a gradient brush.  <see> CSSGradientBrush </see>  will be called as a constructor.</para></para>
        /// </remarks>
        public UIConfigBrush(float startAlpha, string startColor, float endAlpha, string endColor)
        {
            // Gradients made through this class are always vertical, since false is passed for
            // isHorizontal.
            Brush = new CSSGradientBrush(false, startAlpha, startColor, endAlpha, endColor);
        }

        /// <summary>
        /// Constructor, by System.Windows.Media.Color RGB values
        /// </summary>
        /// <param name="solidColor"> Color, in the form of System.Windows.Media.Color </param>
        /// <remarks>
        /// <para>Usage: CSSBrush(System.Windows.Media.Colors.LightBlue) <br></br>
        /// <para>Solid color constructor is called. <see> CSSSolidBrush </see></para> 
        /// </remarks>
        public UIConfigBrush(System.Windows.Media.Color solidColor)
        {
            Brush = new CSSSolidBrush(solidColor);
        }

        /// <summary>
        /// Constructor, by System.Windows.Media.Color RGB values
        /// </summary>
        /// <param name="solidColor"> Start Color/End Color, in the form of System.Windows.Media.Color </param>
        /// <remarks>
        /// <para>Usage: CSSBrush(System.Windows.Media.Colors.LightBlue,System.Windows.Media.Colors.DarkBlue) <br></br>
        /// <para>Gradient Color constructor is called. <see> CSSGradientBrush </see></para> 
        /// </remarks>
        public UIConfigBrush(System.Windows.Media.Color startColor, System.Windows.Media.Color endColor)
        {
            Brush = new CSSGradientBrush(false, startColor, endColor);
        }

        /// <summary>
        /// Gets or Sets the CSS brush type data member
        /// </summary>
        /// <param>The current brush that the CSSConfigBrush object holds</param>
        [XmlElement("Brush")]
        public CSSBrush Brush { get; set; }

        /// <summary>
        /// Override ToString user friendly output
        /// </summary>
        public override string ToString()
        {
            return String.Format("UIConfigBrush[{0}]", Brush);
        }

        /// <summary>
        /// Helper method to compare objects of the same type
        /// </summary>
        /// <remarks>
        /// This method calls the class type's equals method
        /// </remarks>
        public static bool Equals(UIConfigBrush x, UIConfigBrush y)
        {
            // Two nulls count as equal, and exactly one null counts as unequal.
            if (x != null)
                return x.Equals(y);

            return y == null;
        }

        /// <summary>
        /// Implementation of IEquatable <see cref=" CSSConfigBrush"/> for a generic type Equals method.
        /// </summary>
        /// <remarks>
        /// This class compares the current object's CSS brush instance with the passed in object
        /// </remarks>
        public bool Equals(UIConfigBrush other)
        {
            if (other == null)
                return false;

            // Two wrappers with null brushes are equal; a null brush against a non-null one is
            // not.
            if (Brush == null)
                return other.Brush == null;

            // Solid and gradient brushes never compare equal, because each typed Equals casts to
            // its own type.
            return Brush.Equals(other.Brush);
        }

        /// <summary>
        /// Implementation of equals override
        /// </summary>
        /// <remarks>
        /// This method calls the overridden Equals by comparing the obj's instance and the current object's instance of type CSSConfigBrush
        /// </remarks>
        public override bool Equals(object obj)
        {
            return Equals(obj as UIConfigBrush);
        }

        /// <summary>
        /// Override for GetHashCode. Calls to-string method and gets its hash code
        /// </summary>
        public override int GetHashCode()
        {
            // Hash comes from the brush's ToString, so it follows the same values that Equals
            // compares.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Clones the current CSSConfigBrush Element
        /// </summary>
        public object Clone()
        {
            // Shallow copy: the clone shares the same CSSBrush, so changes to that brush appear in
            // both.
            return this.MemberwiseClone();
        }
    }
}
