/*
 * Fixed English message texts for this library's argument and input errors. Each property returns
 * a literal string; nothing is looked up from a resource file or by culture.
 */
namespace BrimerelFisher.CommonCore.Element.Properties
{
    /// <summary>
    /// The message texts of this library.
    /// </summary>
    internal static class Resources
    {
        internal static string ArgumentNullError => "The argument cannot be null.";

        internal static string IncorrectFitStddev => "The 100% fit standard deviation must be smaller than the 0% fit standard deviation.";

        internal static string NullAbundanceData => "Abundance data (an element table) is required.";

        internal static string NullElementList => "The element list is null.";

        internal static string NullElements => "Element data (an element table) is required.";

        internal static string StringEmptyError => "The string cannot be empty.";

        internal static string ZeroIntensityError => "The target intensity must be greater than zero.";
    }
}
