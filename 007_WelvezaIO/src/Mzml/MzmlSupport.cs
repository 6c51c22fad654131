using System.Xml;

namespace Welveza.IO.Mzml;

/// <summary>
/// Raised when an mzML file lacks an element or term the reader needs; the message names them.
/// </summary>
public class MissingMzmlElementException : TopDownException
{
    public MissingMzmlElementException(params string[] missing)
        : base("Missing mzML element: " + string.Join(" or ", missing))
    {
    }
}

internal static class XmlReaderUtility
{
    /// <summary>
    /// Reads the text content of the current element as an Int64 (invariant culture, as XML
    /// numbers are written) and moves past the element.
    /// </summary>
    public static async Task<long> ReadElementContentAsLongAsync(XmlReader reader)
        => XmlConvert.ToInt64((await reader.ReadElementContentAsStringAsync()).Trim());

    /// <summary>
    /// Reads the text of the current element and leaves the reader on its end tag, or on the
    /// element itself when it is empty.
    /// </summary>
    public static string ReadElementText(XmlReader reader)
    {
        using XmlReader subtree = reader.ReadSubtree();
        subtree.MoveToContent();
        return subtree.ReadElementContentAsString();
    }
}
