/*
 * Places a fixed-size form on a grid anchored at the top-left corner of the working area of the
 * last screen that Screen.AllScreens reports. Each grid cell is the form size plus a 4-pixel gap,
 * so location (1, 2) gives an offset of (384, 568).
 */
using System.Drawing;
using System.Windows.Forms;

namespace ConflictDetection.Shared
{
	public class FormAppearence
	{
                public const int FormWidth = 380;
                public const int FormHeight = 280;

                public static void Position(Form form, Point location)
                {
                        Screen[] screens = Screen.AllScreens;
                        int NumScreens = screens.Length;
                        Screen screen = screens[NumScreens - 1];
                        Size Offset = new Size((FormAppearence.FormWidth + 4) * location.X, (FormAppearence.FormHeight + 4) * location.Y);

                        form.Width = FormAppearence.FormWidth;
                        form.Height = FormAppearence.FormHeight;
                        form.Location = screen.WorkingArea.Location + Offset;                        
                }
	}
}
