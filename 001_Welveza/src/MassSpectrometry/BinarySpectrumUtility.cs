/*
 * Converts between encoded binary spectra and in-memory m/z spectra. GetSpectrum decodes each
 * recognised data array with ProcessArray and picks the spectrum type from which arrays are
 * present and whether the peaks are centroided. CreateBinarySpectrum goes the other way, encoding
 * arrays through AddDataArray under a chosen compression mode. The compression labels AddDataArray
 * writes are ones ProcessArray switches on, and DecodeCombined undoes the combined
 * numpress-plus-zlib layering in reverse order.
 */
using System;
using System.IO;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using TopDownProteomics.MassSpectrometry;
using ComponentAce.Compression.Libs.zlib;

namespace Welveza.MassSpectrometry;

public static class BinarySpectrumUtility
{
    public static IMzSpectrum GetSpectrum( this IBinarySpectrum spectrum )
    {
        double[] mz = null;
        double[] intensity = null;
        double[] baseline = null;
        double[] containsNoise = null;
        double[] resolution = null;

        double[] noiseMz = null;
        double[] noiseBaseline = null;
        double[] noiseIntensity = null;
        
        // Only the eight listed array types are kept; others are skipped, and a repeated type
        // keeps the last one read.
        foreach ( var dataArray in spectrum.DataArrays )
        {
            if ( dataArray.DataArrayType == DataArrayType.MzArray )
            {
                mz = ProcessArray( dataArray );
            }
            else if ( dataArray.DataArrayType == DataArrayType.IntensityArray )
            {
                intensity = ProcessArray( dataArray );
            }
            else if ( dataArray.DataArrayType == DataArrayType.BaselineArray )
            {
                baseline = ProcessArray( dataArray );
            }
            else if ( dataArray.DataArrayType == DataArrayType.MzContainsNoiseArray )
            {
                containsNoise = ProcessArray( dataArray );
            }
            else if ( dataArray.DataArrayType == DataArrayType.ResolutionArray )
            {
                resolution = ProcessArray( dataArray );
            }
            else if ( dataArray.DataArrayType == DataArrayType.NoiseMzArray )
            {
                noiseMz = ProcessArray( dataArray );
            }
            else if ( dataArray.DataArrayType == DataArrayType.NoiseIntensityArray )
            {
                noiseIntensity = ProcessArray( dataArray );
            }
            else if ( dataArray.DataArrayType == DataArrayType.NoiseBaselineArray )
            {
                noiseBaseline = ProcessArray( dataArray );
            }
        }

        ISampledNoise sampledNoise = null;

        // Sampled noise is built only when all three noise arrays are present; with any one
        // missing, the spectrum simply carries no noise instead of failing.
        if ( noiseMz != null && noiseIntensity != null && noiseBaseline != null )
        {
            sampledNoise = new SampledNoise( noiseMz, noiseIntensity, noiseBaseline );
        }

        // m/z and intensity are the only required arrays; without both, the method throws below
        // whatever else was decoded.
        if ( mz != null && intensity != null )
        {
            if ( spectrum.PeakDataType == PeakDataType.Centroided )
            {
                // A centroided spectrum becomes a full centroid only when both baseline and
                // noise-flag arrays exist; otherwise it falls back to a plain centroid spectrum,
                // where resolution may stay null.
                if ( baseline != null && containsNoise != null )
                {
                    if ( resolution == null )
                    {
                        // A missing resolution is filled with zeros of the m/z length, so 500
                        // peaks give 500 zero resolutions and the full centroid always receives an
                        // array.
                        resolution = new double[mz.Length];
                    }

                    return new FullCentroidSpectrum( mz, intensity, containsNoise, baseline, resolution, sampledNoise );
                }

                return new CentroidSpectrum( mz, intensity, resolution, sampledNoise );
            }
            
            // Any peak type other than centroided is treated as profile, and baseline, noise-flag
            // and resolution arrays are dropped.
            return new ProfileSpectrum(mz, intensity, sampledNoise);
        }

        throw new TopDownException( "Did not have enough arrays to create a spectrum." );
    }

    public static double[] ProcessArray( IBinarySpectrumDataArray array )
    {
        // Empty data returns before the compression type is checked, so an empty array never
        // reaches the default case and never throws.
        if ( array.Data.Length == 0 )
        {
            return Array.Empty<double>();
        }

        switch ( array.CompressionType )
        {
            case BinaryDataCompressionType.NoCompression:
                // Float32 values are widened to double; anything not marked Float32 is read as
                // 64-bit doubles.
                return array.BinaryDataType == BinaryDataType.Float32
                           ? (Utility.ConvertFromByteArray<float>( array.Data ).ConvertAll( input => ( double ) input ))
                           : Utility.ConvertFromByteArray<double>( array.Data );
            case BinaryDataCompressionType.ZLib:
                return array.BinaryDataType == BinaryDataType.Float32
                    ? ( CompressionUtility.DecompressZlib<float>( array.Data ).ConvertAll( input => ( double ) input ) )
                    : CompressionUtility.DecompressZlib<double>( array.Data );
            // The numpress cases return the decoder's doubles directly without consulting
            // BinaryDataType.
            case BinaryDataCompressionType.NumpressLinear:
                return MSNumpress.decode( "MS:1002312", array.Data, array.Data.Length );
            case BinaryDataCompressionType.NumpressPic:
                return MSNumpress.decode( "MS:1002313", array.Data, array.Data.Length );
            case BinaryDataCompressionType.NumpressSlof:
                return MSNumpress.decode( "MS:1002314", array.Data, array.Data.Length );
            // Combined modes are stored as numpress bytes that were then zlib-compressed, so the
            // zlib layer must come off before the numpress decoder sees them; each accession
            // matches the one used by the corresponding plain numpress case.
            case BinaryDataCompressionType.NumpressLinearZLib:
                return DecodeCombined( array, "MS:1002312" );
            case BinaryDataCompressionType.NumpressSlofZLib:
                return DecodeCombined( array, "MS:1002314" );
            case BinaryDataCompressionType.NumpressPicZLib:
                return DecodeCombined( array, "MS:1002313" );
            default:
                throw new TopDownException( $"Cannot process compression type: {array.CompressionType}." );
        }
    }

    /// <summary>
    /// Inflates the zlib-compressed bytes by writing them through a ZOutputStream built without a
    /// compression level into a memory stream, then numpress-decodes the result with the given
    /// accession.
    /// </summary>
    private static double[] DecodeCombined( IBinarySpectrumDataArray array, string accession )
    {
        byte[] tempResultByteArray;

        using (var tempResultStreamWriter = new MemoryStream())
        {
            using (var zOutputStream = new ZOutputStream(tempResultStreamWriter))
            {
                using (var tempByteReader = new MemoryStream(array.Data))
                {
                    tempByteReader.CopyTo(zOutputStream);

                    // finish flushes the remaining inflated bytes into the memory stream; calling
                    // ToArray before it could miss the tail of the data.
                    zOutputStream.finish();

                    tempResultByteArray = tempResultStreamWriter.ToArray();
                }
            }
        }

        return MSNumpress.decode( accession, tempResultByteArray, tempResultByteArray.Length );
    }
    
    /// <summary>
    /// m/z and intensity are always written; resolution is added only for centroid spectra that
    /// report one, and noise arrays only when sampled noise exists.
    /// </summary>
    public static IBinarySpectrum CreateBinarySpectrum( this IMzSpectrum spectrum, mzMLCompressionModes compressionMode = mzMLCompressionModes.Numpress )
    {
        var mz = spectrum.GetMz();
        var intensity = spectrum.GetIntensity();

        var result = new BinarySpectrum();

        AddDataArray( mz, result, compressionMode, true, DataArrayType.MzArray );
        AddDataArray( intensity, result, compressionMode, false, DataArrayType.IntensityArray );

        if ( spectrum is ICentroidSpectrum centroid )
        {
            var resolution = centroid.GetResolution();

            if ( resolution != null )
            {
                AddDataArray( resolution, result, compressionMode, false, DataArrayType.ResolutionArray );
            }
        }

        if ( spectrum.SampledNoise != null )
        {
            // Noise arrays never use numpress: any mode other than Uncompressed, including
            // Numpress and Zlib_Numpress, writes them with plain zlib.
            mzMLCompressionModes compression = compressionMode == mzMLCompressionModes.Uncompressed
                                                   ? mzMLCompressionModes.Uncompressed
                                                   : mzMLCompressionModes.Zlib;

            var noiseMz = spectrum.SampledNoise.GetMz();
            var noiseIntensity = spectrum.SampledNoise.GetIntensity();
            var noiseBaseline = spectrum.SampledNoise.GetBaseline();

            AddDataArray( noiseMz, result, compression, true, DataArrayType.NoiseMzArray );
            AddDataArray( noiseIntensity, result, compression, false, DataArrayType.NoiseIntensityArray );
            AddDataArray( noiseBaseline, result, compression, false, DataArrayType.NoiseBaselineArray );
        }

        return result;
    }

    /// <summary>
    /// Builds one array in two stages, encoding and then optional zlib, and records the matching
    /// compression label. For example, Zlib_Numpress on m/z gives linear numpress bytes, then zlib,
    /// labelled NumpressLinearZLib; Zlib on intensity gives raw doubles, then zlib, labelled ZLib.
    /// </summary>
    private static void AddDataArray( double[] input, BinarySpectrum result, mzMLCompressionModes compressionMode, bool isMz,
                                      DataArrayType dataArrayType )
    {
        byte[] tempResultByteArray;

        if ( compressionMode == mzMLCompressionModes.Uncompressed || compressionMode == mzMLCompressionModes.Zlib )
        {
            tempResultByteArray = input.ConvertToByteArray();
        }
        else if ( isMz )
        {
            // m/z values use the linear numpress accession; every other array uses the slof one.
            tempResultByteArray = MSNumpress.encode( "MS:1002312", input, input.Length );
        }
        else
        {
            tempResultByteArray = MSNumpress.encode( "MS:1002314", input, input.Length );
        }
        
        if ( compressionMode == mzMLCompressionModes.Zlib || compressionMode == mzMLCompressionModes.Zlib_Numpress )
        {
            tempResultByteArray = CompressionUtility.CompressZlib( tempResultByteArray );
        }

        BinaryDataCompressionType compressionType = BinaryDataCompressionType.NoCompression;

        if ( compressionMode == mzMLCompressionModes.Zlib )
        {
            compressionType = BinaryDataCompressionType.ZLib;
        }
        else if ( compressionMode == mzMLCompressionModes.Numpress )
        {
            compressionType = isMz ? BinaryDataCompressionType.NumpressLinear : BinaryDataCompressionType.NumpressSlof;
        }
        else if ( compressionMode == mzMLCompressionModes.Zlib_Numpress )
        {
            compressionType = isMz ? BinaryDataCompressionType.NumpressLinearZLib : BinaryDataCompressionType.NumpressSlofZLib;
        }
        
        // The data type is always recorded as Float64, and input.Length is the element count, not
        // the byte count.
        result.AddDataArray( dataArrayType, BinaryDataType.Float64, tempResultByteArray, input.Length, compressionType );
    }
}
