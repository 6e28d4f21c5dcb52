/*
 * Holds a colour as three doubles and converts from RGB bytes or a WPF Color; the byte and Color
 * routes go through FromRGB, which gives H in the range 0 to 1 (degrees divided by 360), S as (max
 * − min) / max, and L as the brightest channel divided by 255.
 */
using System.Windows.Media;

namespace sydeTix.Presentation.Utils
{
    public class HSL
    {
        public HSL() { }
        public HSL(double h, double s, double l)
        {
            this.H = h;
            this.S = s;
            this.L = l;
        }

        /// <summary>
        /// Copies the components from a computed instance because a constructor cannot return
        /// FromRGB's result.
        /// </summary>
        public HSL(byte r, byte g, byte b)
        {
            HSL hsl = FromRGB(r, g, b);
            this.H = hsl.H;
            this.S = hsl.S;
            this.L = hsl.L;
        }

        public HSL(Color inputColor)
        {
            HSL hsl = FromColor(inputColor);
            this.H = hsl.H;
            this.S = hsl.S;
            this.L = hsl.L;
        }

        public double H { get; set; }
        public double S { get; set; }
        public double L { get; set; }

        public static HSL FromColor(Color inputColor)
        {
            return FromRGB(inputColor.R, inputColor.G, inputColor.B);
        }
        public static HSL FromRGB(byte R, byte G, byte B)
        {
            HSL hsl = new HSL();
            int max, min;
            if (R > G)
            {
                max = R;
                min = G;
            }
            else
            {
                max = G;
                min = R;
            }
            // B replaces at most one bound; a B lying between the other two leaves both unchanged.
            if (B > max) max = B;
            else if (B < min) min = B;

            int diff = max - min;
            hsl.L = max / 255.0;
            hsl.S = max == 0 ? 0 : ((double)diff / (double)max);

            // Degrees per unit of channel difference; a grey (diff 0) gets 0, so its hue comes out
            // as 0 with no division by zero.
            double h = diff == 0 ? 0 : (double)(60) / diff;
            if (max == R)
            {
                if (G < B)
                {
                    // Adding 360 keeps the hue positive: R=255, G=0, B=128 gives 360 − 30.1 =
                    // 329.9 degrees, stored as 0.916.
                    hsl.H = (360 + h * (G - B)) / 360;
                }
                else
                {
                    hsl.H = (h * (G - B)) / 360;
                }
            }
            else if (max == G)
            {
                // Pure green (0, 255, 0) lands here: (120 + 0) / 360 = 1/3.
                hsl.H = (120 + h * (B - R)) / 360;
            }
            else if (max == B)
            {
                hsl.H = (240 + h * (R - G)) / 360;
            }
            else
            {
                hsl.H = 0.0;
            }
            return (hsl);
        }
    }
}
