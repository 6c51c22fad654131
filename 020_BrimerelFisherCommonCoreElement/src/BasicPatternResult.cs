/*
 * Holds a success flag and an optional array of pattern points, which may be null.
 */
using BrimerelFisher.CommonCore.Data.Business;
namespace BrimerelFisher.CommonCore.Element
{
    public class BasicPatternResult
    {
        public bool Success { get; set; }

        public PatternPoint[]? Pattern { get; set; }
    }
}
