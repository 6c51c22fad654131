/*
 * Decides whether a numeric value passes a set of ranges, used either as an allow-list or as a
 * deny-list; Include is simply the negation of Exclude.
 */
using Welveza.SpectralProcessing;
using System.Collections.Concurrent;
using System.IO.Compression;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.I2MS.Transients;

public class ScanFilter : FilterBase;

public class FilterBase
{
    public bool IsIncludeFilter { get; set; }

    public required ICollection<Range> Ranges { get; set; }

    public bool Include(double value)
    {
        return !Exclude(value);
    }

    /// <summary>
    /// With an include filter a value is excluded unless some range contains it, so empty Ranges
    /// exclude everything; otherwise it is excluded only when a range contains it, so empty Ranges
    /// exclude nothing.
    /// </summary>
    public bool Exclude(double value)
    {
        if (IsIncludeFilter)
        {
            foreach (var range in Ranges)
            {
                if (range.IsInRange(value))
                {
                    return false;
                }
            }

            return true;
        }

        foreach (var range in Ranges)
        {
            if (range.IsInRange(value))
            {
                return true;
            }
        }

        return false;
    }
}
