/*
 * Signals that an mzML file is missing its indices, with a fixed message.
 */
using Welveza;

namespace Welveza.IO.Mzml;

public class NoMzmlIndicesException: TopDownException
{
    public NoMzmlIndicesException(): base("mzML file is missing indices.")
    {
        
    }
}
