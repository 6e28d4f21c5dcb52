/*
 * Window whose behaviour comes entirely from its markup; the constructor only loads the component.
 */
using System.Windows;
using System.Windows.Controls;
using iMobility.Util;
using iMobility.Resources;
using iMobility.WPFExtensions;
using System.Xml.Serialization;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for SelectTest.xaml
    /// </summary>
    internal partial class SelectTest : GlassWindow
    {
        public SelectTest()
        {
            InitializeComponent();
        }
    }
}
