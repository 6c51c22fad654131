/*
 * Turns a binary chromatogram's encoded data arrays into time and intensity data. Each array is
 * decoded through BinarySpectrumUtility.ProcessArray and sorted by its array type. A missing time
 * or intensity array raises MissingDataArrayException. An optional non-standard array becomes
 * per-point integer trace types, and the chromatogram's own TraceType is passed through unchanged.
 */
using Welveza.SpectralProcessing;
using Welveza.Tools;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.MassSpectrometry
{
    public static class BinaryChromatogramUtility
    {
        public static ITimeScanIntensityData GetChromatogram( this IBinaryChromatogram chromatogram )
        {
            double[] time = null;
            double[] intensity = null;
            int[] traceType = null;

            // Arrays of any other type are ignored, and when a type appears twice the later array
            // replaces the earlier one.
            foreach ( var dataArray in chromatogram.DataArrays )
            {
                if ( dataArray.DataArrayType == DataArrayType.TimeArray )
                {
                    time = BinarySpectrumUtility.ProcessArray( dataArray );
                }
                else if ( dataArray.DataArrayType == DataArrayType.IntensityArray )
                {
                    intensity = BinarySpectrumUtility.ProcessArray( dataArray );
                }
                else if ( dataArray.DataArrayType == DataArrayType.NonStandardDataArray )
                {
                    traceType = ProcessArray( dataArray );
                }

            }

            if ( time == null )
            {
                throw new MissingDataArrayException( DataArrayType.TimeArray );
            }

            if ( intensity == null )
            {
                throw new MissingDataArrayException( DataArrayType.IntensityArray );
            }

            // traceType is still null here when no non-standard array was present.
            return new TimeScanIntensityData( time, traceType, intensity, chromatogram.TraceType );
        }

        private static int[] ProcessArray( IBinarySpectrumDataArray array )
        {
            // Decodes as doubles, then casts each value to int, which truncates toward zero: 2.0
            // becomes 2 and 2.7 also becomes 2.
            return BinarySpectrumUtility.ProcessArray( array ).ConvertAll( x => ( int ) x );
        }

        public class MissingDataArrayException : TopDownException
        {
            public MissingDataArrayException( DataArrayType dataArrayType ) : base( $"Failed to find data array of type {dataArrayType}" )
            {
            }
        }
    }
    
}
