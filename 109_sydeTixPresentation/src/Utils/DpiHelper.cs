/*
 * Converts points and rectangles between WPF device-independent units (96 per inch) and screen
 * pixels. Both directions use scale matrices built once, in the static constructor, from the
 * screen's DPI read through NativeMethods.
 */
using System.Windows;
using System.Windows.Media;

namespace sydeTix.Presentation.Utils {
    public static class DpiHelper {
        static Matrix _transformToDevice;
        static Matrix _transformToDip;

        // Statically Construct the Matrices
        static DpiHelper() {
            // The screen DC is read once, on first use of the class, so the matrices keep the DPI
            // found at that time for the rest of the process.
            var hdcScreen = NativeMethods.GetDC(System.IntPtr.Zero);
            int dpiX = NativeMethods.GetDeviceCaps(hdcScreen, NativeMethods.DeviceCap.LOGPIXELSX);
            int dpiY = NativeMethods.GetDeviceCaps(hdcScreen, NativeMethods.DeviceCap.LOGPIXELSY);
            _transformToDip = Matrix.Identity;
            // At 144 DPI the scale is 96/144, about 0.667, to logical units, and 144/96 = 1.5 back
            // to device pixels.
            _transformToDip.Scale(96.0 / (double)dpiX, 96.0 / (double)dpiY);
            _transformToDevice = Matrix.Identity;
            _transformToDevice.Scale((double)dpiX / 96.0, (double)dpiY / 96.0);
        }

        public static Point LogicalPixelsToDevice(Point logicalPoint) {
            return _transformToDevice.Transform(logicalPoint);
        }

        /// <summary>
        /// Only the two corners are transformed; because the matrices only scale, the result is
        /// still an axis-aligned rectangle. At 144 DPI, (10,10) to (100,50) becomes (15,15) to
        /// (150,75).
        /// </summary>
        public static Rect LogicalPixelsToDevice(Rect deviceRectangle) {
            Point topLeft = LogicalPixelsToDevice(new Point(deviceRectangle.Left, deviceRectangle.Top));
            Point bottomRight = LogicalPixelsToDevice(new Point(deviceRectangle.Right, deviceRectangle.Bottom));

            return new Rect(topLeft, bottomRight);
        }

        public static Point DevicePixelsToLogical(Point devicePoint) {
            return _transformToDip.Transform(devicePoint);
        }

        public static Rect DevicePixelsToLogical(Rect deviceRectangle) {
            Point topLeft = DevicePixelsToLogical(new Point(deviceRectangle.Left, deviceRectangle.Top));
            Point bottomRight = DevicePixelsToLogical(new Point(deviceRectangle.Right, deviceRectangle.Bottom));

            return new Rect(topLeft, bottomRight);
        }
    }
}
