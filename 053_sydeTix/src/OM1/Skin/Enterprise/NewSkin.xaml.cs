/*
 * Code-behind for a XAML resource dictionary; an assembly-level attribute names this type and
 * selects the Classic branding option.
 */
using System.Windows;

[assembly: iMobility.Resources.SkinResources(typeof(sydeTix.OM1.Skin.Enterprise.SkinResources), UseBrandingResources = iMobility.Resources.BrandingResourceOptions.Classic)]

namespace sydeTix.OM1.Skin.Enterprise
{
    /// <summary>
    /// Interaction logic for ResourceDictionary.xaml
    /// </summary>
    public partial class SkinResources : ResourceDictionary
    {
        public SkinResources()
        {
            // Fills the dictionary with the resources declared in its XAML.
            InitializeComponent();
        }
    }
}
