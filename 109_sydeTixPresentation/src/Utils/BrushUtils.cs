/*
 * Estimates how light a WPF brush is. The result is the L component of an HSL conversion of a
 * solid brush's color, or the plain mean of that value over a gradient's stops. Null, other brush
 * types and logged exceptions give 0.
 */
using sydeTix.Logger;
using System.Windows.Media;
using System;

namespace sydeTix.Presentation.Utils {
    public static class BrushUtils {
        static readonly IAppLog _log = new AppLog("", true);

        /// <summary>
        /// A result of 0 from null, an unsupported type or a failure looks the same as a brush
        /// whose lightness is 0. Stop offsets don't weight the mean: stops with lightness 0.2 and
        /// 0.6 give 0.4.
        /// </summary>
        public static double GetBrushLuminance(Brush brush) {
            double luminance = 0; //setting to 0 should equate to black, we need to explicitly set values though, otherwise compiler has a problem
            try {
                if (brush != null) {
                    if (brush is SolidColorBrush) {
                        var scBrush = brush as SolidColorBrush;
                        if (scBrush != null) {
                            var hsl = new HSL(scBrush.Color);
                            luminance = hsl.L;
                        }
                    }
                    else if (brush is GradientBrush) {
                        var gBrush = brush as GradientBrush;
                        if (gBrush != null) {
                            var averageLuminance = 0.0;
                            foreach (var gstop in gBrush.GradientStops) {
                                var gbhsl = new HSL(gstop.Color);
                                averageLuminance += gbhsl.L;
                            }
                            // An empty stop collection gives 0 instead of dividing by zero.
                            luminance = gBrush.GradientStops.Count == 0 ? 0.0 : averageLuminance / gBrush.GradientStops.Count;
                        }
                    }
                    else {
                        Logic.Assert(true, "Brush {0} is not supported", brush);
                    }
                }
            }
            catch (Exception ex) {
                // The exception is logged and swallowed; luminance is only assigned after each
                // computation finishes, so the method returns 0.
                _log.Error(ex);
            }
            return luminance;
        }
    }
}
