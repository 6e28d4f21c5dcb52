using System;
using System.Xml.Serialization;
using System.Windows.Media;

namespace iMobility.Util
{
    /// <summary>
    /// Abstract class CSSBrush represents a 'Brush' entity in the CSS domain.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(CSSSolidBrush))]
    [XmlInclude(typeof(CSSGradientBrush))]
    public abstract class CSSBrush : IEquatable<CSSBrush>, ICloneable
    {
        /// <summary>
        /// Abstract method to create a WPF element to the CSS equivalent of a 'brush' type
        /// </summary>
        public abstract System.Windows.Media.Brush CreateWPFBrush();

        /// <summary>
        /// IEquatable Equals Method
        /// </summary>
        /// <remarks>
        /// <para>Abstract</para>
        /// </remarks>
        public abstract bool Equals(CSSBrush other);

        /// <summary>
        /// GetHashCode Method
        /// </summary>
        public abstract override int GetHashCode();

        /// <summary>
        /// Equals Method
        /// </summary>
        public override bool Equals(object obj)
        {
            // Passes each object to the typed Equals of the derived class, which yields false when
            // the runtime types differ.
            return Equals(obj as CSSBrush);
        }

        /// <summary>
        /// Clones the current CSSBrush Element
        /// </summary>
        public object Clone()
        {
            // Shallow copy: the clone shares its CSSColor instances with the original, so changing
            // a color through one is seen by the other.
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// CSSSolidBrush represents a solid color brush in the CSS domain.
    /// </summary>
    [Serializable]
    public class CSSSolidBrush : CSSBrush, IEquatable<CSSSolidBrush>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CSSSolidBrush() { }

        /// <summary> Constructor sets the current solid brush to a user defined alpha and string color value</summary>
        /// <remarks>
        /// <para>Calls the CSSColor constructor with the user defined alpha and color argument. 
        /// <para>This is set to the <see> CSSColor </see> member instance</para>
        /// </remarks>
        public CSSSolidBrush(float alpha, string color)
        {
            Color = new CSSColor(alpha, color);
        }

        /// <summary> Constructor sets the current solid brush to a user defined system color value (Standard UI Color Type)</summary>
        /// <remarks>
        /// <para>Calls the CSSColor constructor with the user defined System.Windows.Media.Color as the argument.
        /// <para>Sets the result to the <see> CSSColor </see> member instance</para>
        /// </remarks>
        public CSSSolidBrush(System.Windows.Media.Color sColor)
        {
            Color = new CSSColor(sColor);
        }

        /// <summary>
        /// Gets or Sets the <see cref="CSSColor" /> contained with the object.
        /// <param>Stored color for the current single color brush (Solid Brush)</param>
        /// </summary>
        [XmlElement("CSSColor")]
        public CSSColor Color { get; set; }

        /// <summary>
        /// User friendly WPF version of to-string
        /// </summary>
        public override string ToString()
        {
            return String.Format("SolidBrush[{0}]", Color);
        }

        /// <summary>
        /// Creates a WPF equivalent of the current CSSSolidBrush.
        /// </summary>
        /// <returns> Returns a new SolidColor brush based on the current object's color and alpha values</returns>
        public override System.Windows.Media.Brush CreateWPFBrush()
        {
            System.Windows.Media.Brush res;

            try
            {
                // Frozen brushes cannot be changed and can be used from threads other than the one
                // that made them.
                res = new SolidColorBrush(Color.WPFColor);
                res.Freeze();
            }
            catch
            {
                res = null;
            }

            return res;
        }

        /// <summary>
        /// Equals Method to Compare CSS Color Instances
        /// </summary>
        /// <param>CSSSolidbrush other is the destination instance that the current object is being compared with</param>
        /// <returns>Returns true if the destination object is equal to the current CSS Solid brush instance</returns>
        public bool Equals(CSSSolidBrush other)
        {
            // A null Color on both sides counts as equal.
            return other != null && CSSColor.Equals(Color, other.Color);
        }

        /// <summary>
        /// Equals Method override
        /// </summary>
        /// <param> Calls the base's equals method when an object of type CSSBrush is passed </param>
        /// <returns>Returns equals method's result</returns>
        public override bool Equals(CSSBrush other)
        {
            return Equals(other as CSSSolidBrush);
        }

        /// <summary>
        /// Equals Method override, overridden for Object base type
        /// </summary>
        /// <param> Calls the equals method when an object of type CSSSolidbrush is passed</param> 
        /// <returns>Returns equals method's result</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as CSSSolidBrush);
        }

        /// <summary>
        /// Get hash code override is called by object's to-string method 
        /// </summary>
        public override int GetHashCode()
        {
            // Hash comes from ToString, which holds the same Color that Equals compares, so equal
            // brushes hash alike.
            return ToString().GetHashCode();
        }
    }

    /// <summary>
    /// CSSGradientBrush data contract, a WPF Media Gradient Brush in the CSS Domain
    /// </summary>
    /// <remarks>
    /// Stores 2 CSSColors, for user defined Start/End color for gradient type. 
    /// </remarks>
    [Serializable]
    public class CSSGradientBrush : CSSBrush, IEquatable<CSSGradientBrush>
    {
        /// <summary>
        /// Start and end colors are null here, so CreateWPFBrush returns null until both are set,
        /// for example by deserialization.
        /// </summary>
        public CSSGradientBrush()
        {
            IsHorizontal = false;
            StartColor = null;
            EndColor = null;
        }

        public CSSGradientBrush(bool isHorizontal, float startAlpha, string startColor, float endAlpha, string endColor)
        {
            IsHorizontal = isHorizontal;
            StartColor = new CSSColor(startAlpha, startColor);
            EndColor = new CSSColor(endAlpha, endColor);
        }

        public CSSGradientBrush(bool isHorizontal, System.Windows.Media.Color startColor, System.Windows.Media.Color endColor)
        {
            IsHorizontal = isHorizontal;
            StartColor = new CSSColor(startColor);
            EndColor = new CSSColor(endColor);
        }
        /// <summary>
        /// IsHorizontal: 
        /// Represents creation of a vertical/horizontal linear gradient.
        /// </summary>
        /// <remarks>
        /// If value is True, horizontal linear gradient will be created. <br></br>
        /// If the value is False, a vertical linear gradient will be created.
        /// </remarks>
        [XmlElement("IsHorizontal")]
        public bool IsHorizontal { get; set; }
        /// <summary>
        /// StartColor: 
        /// Represents a CSSColor object ,that holds the initial pigmentation to a CSSgradientBrush.
        /// </summary>
        [XmlElement("StartColor")]
        public CSSColor StartColor { get; set; }
        /// <summary>
        /// EndColor: 
        /// Represents a CSSColor object, which holds the final pigmentation for this specific CSSGradientBrush
        /// </summary>
        [XmlElement("EndColor")]
        public CSSColor EndColor { get; set; }
        /// <summary>
        /// A friendly output with the current data members of this class. 
        /// This is called by the system / framework through out the application.
        /// </summary>
        public override string ToString()
        {
            return String.Format("Gradient[{0}, {1}, {2}]",
                IsHorizontal ? "Horizontal" : "Vertical", StartColor, EndColor
            );
        }
        /// <summary>
        /// Creates a WPF equivalent of the current CSSGradientBrush
        /// </summary>
        /// <returns> The equivalent CSSGradientBrush types</returns>
        public override System.Windows.Media.Brush CreateWPFBrush()
        {
            System.Windows.Media.Brush res;

            try
            {
                // The angle is in degrees: 0 runs left to right for a horizontal gradient, and 90
                // runs top to bottom for a vertical one.
                res = new LinearGradientBrush(StartColor.WPFColor, EndColor.WPFColor, IsHorizontal ? 0 : 90);
                res.Freeze();
            }
            catch
            {
                res = null;
            }

            return res;
        }

        /// <summary>
        /// Equals Method to Compare CSS Gradient Brush Instances
        /// <param>CSSSolidbrush other is the destination instance that the current object is being compared with </param>
        /// </summary>
        /// <returns>Returns true if the CSSHorizontal/Vertical, First and final colors are an EXAXT match</returns>
        public bool Equals(CSSGradientBrush other)
        {
            // Direction, start and end must all match; a brush with swapped start and end colors
            // is not equal.
            return other != null
                && IsHorizontal == other.IsHorizontal
                && CSSColor.Equals(StartColor, other.StartColor)
                && CSSColor.Equals(EndColor, other.EndColor);
        }

        /// <summary>
        /// Equals Method override
        /// <param> Calls the base's equals method when an object of type CSSBrush is passed</param>
        /// </summary>
        /// <returns> Returns base's equals method</returns>
        public override bool Equals(CSSBrush other)
        {
            return Equals(other as CSSGradientBrush);
        }

        /// <summary>
        /// Equals Method Override, overridden for Object base type
        /// <param>Calls the equals method when an object of type CSSSolidbrush is passed</param>
        /// </summary>
        /// <returns> Return of type bool, result obtained from equals method</returns>
        /// <remarks>
        /// <para> This method will be implicitly called when any look-up operation occurs in the reference "Dictionary" </para> 
        /// </remarks>
        public override bool Equals(object obj)
        {
            return Equals(obj as CSSGradientBrush);
        }

        /// <summary>
        /// GetHashCode Method override,
        /// Overridden method calls the object's to-string method and return's its hash code.
        /// </summary>
        /// <remarks>
        /// <para> Whenever we need to create a look-up, this needs to be implemented. </para> 
        /// </remarks>
        public override int GetHashCode()
        {
            // The ToString text holds direction and both colors, the same values Equals compares,
            // so equal brushes hash alike.
            return ToString().GetHashCode();
        }
    }
}
