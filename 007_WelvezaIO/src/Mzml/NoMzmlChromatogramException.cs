/*
 * Signals that an mzML file has no chromatogram of the requested trace type, naming that type.
 */
using Welveza;

namespace Welveza.IO.Mzml
{
    public class NoMzmlChromatogramException: TopDownException
    {
        public NoMzmlChromatogramException(ChromatogramTraceType traceType): base($"No chromatogram of type {traceType} was found.")
        {

        }
    }
}
