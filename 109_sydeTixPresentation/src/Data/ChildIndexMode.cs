/*
 * Declares a first/middle/last position enum and a two-value string-format enum.
 */
namespace sydeTix.Presentation.Data
{
    public enum ChildIndexMode
    {
        First,
        Middle,
        Last
    }

    public enum CustomStringFormat
    {
        Field,
        Title
    }
}
