using System.Windows;

namespace iMobility.ViewModel
{
    /// <summary>
    /// A plain dependency object a view model holds as a source for bindings.
    /// </summary>
    public class BindableObject : DependencyObject
    {
    }
}
