/*
 * Defines a click-mode enum holding release, press and hover triggers plus four slide directions.
 */
using WinInterop = System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;

namespace sydeTix.Presentation.Controls
{
    public enum ClickModeEx
    {
        Release,
        Press,
        Hover,
        SlideLeft,
        SlideRight,
        SlideDown,
        SlideUp
    }
}
