/*
 * Declares a validation-mode enum, an internal sort-choice enum, and a delegate mapping property
 * names to strings.
 */
namespace sydeTix.Presentation.ComponentModel
{
    public enum EnumPropertyValidationMode
    {
        None,
        PropertyChanged,
        All
    }

    internal enum EnumSortVersionEx
    {
        SuperSort,
        QuickSort
    }

    public delegate string PropertyValidationHandler(string propertyName);
}
