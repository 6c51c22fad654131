/*
 * Checks that spectra survive encoding into binary data arrays and decoding back through
 * GetSpectrum. It covers profile spectra in zlib and numpress modes, centroid spectra that carry
 * extra noise and baseline arrays, and empty or incomplete input. Each test either builds a
 * ProfileSpectrum and encodes it, or fills a BinarySpectrum by hand, then decodes it and compares
 * the arrays.
 */
using Welveza.MassSpectrometry;
using Welveza.Tools;
using Xunit;

namespace Welveza.Tests;

public class SpectrumEncodingTests
{
    private static readonly double[] Mz = { 500.0, 500.01, 500.02, 500.03, 500.04 };
    /// <summary>
    /// The zero at index 0 matters to the numpress bound below, where a purely relative tolerance
    /// would be zero.
    /// </summary>
    private static readonly double[] Intensity = { 0, 1000.5, 2500.25, 10, 3 };

    [Fact]
    public void ZlibAndNumpressRoundTrip()
    {
        var noise = new SampledNoise(new[] { 500.0, 500.04 }, new[] { 2.0, 3.0 }, new[] { 1.0, 1.5 });
        var spectrum = new ProfileSpectrum(Mz, Intensity, noise);

        // Zlib keeps every bit, so the m/z, intensity and baseline arrays are compared exactly.
        var zlib = spectrum.CreateBinarySpectrum(mzMLCompressionModes.Zlib).GetSpectrum();
        Assert.Equal(Mz, zlib.GetMz());
        Assert.Equal(Intensity, zlib.GetIntensity());
        // The baseline read back is the third array given to SampledNoise.
        Assert.Equal(new[] { 1.0, 1.5 }, zlib.SampledNoise!.GetBaseline());

        foreach (var mode in new[] { mzMLCompressionModes.Numpress, mzMLCompressionModes.Zlib_Numpress })
        {
            var numpress = spectrum.CreateBinarySpectrum(mode).GetSpectrum();
            for (int i = 0; i < Mz.Length; i++)
            {
                // Linear prediction keeps m/z to about 1e-6; short logged float keeps intensity to
                // about 1e-4 relative.
                Assert.Equal(Mz[i], numpress.GetMz()[i], 5);
                // The relative bound of 1e-3 leaves room over the expected 1e-4, and the added
                // 1e-9 is what lets the zero intensity pass.
                Assert.True(Math.Abs(numpress.GetIntensity()[i] - Intensity[i]) <= 1e-3 * Intensity[i] + 1e-9);
            }
        }
    }

    [Fact]
    public void CentroidArraysKeepNoiseAndBaselineApart()
    {
        var binary = new BinarySpectrum { PeakDataType = PeakDataType.Centroid };
        binary.AddDataArray(DataArrayType.MzArray, BinaryDataType.Float64, new[] { 400.0, 401.0 }.ConvertToByteArray());
        binary.AddDataArray(DataArrayType.IntensityArray, BinaryDataType.Float64, new[] { 50.0, 60.0 }.ConvertToByteArray());
        binary.AddDataArray(DataArrayType.BaselineArray, BinaryDataType.Float64, new[] { 1.0, 2.0 }.ConvertToByteArray());
        binary.AddDataArray(DataArrayType.MzContainsNoiseArray, BinaryDataType.Float64, new[] { 7.0, 8.0 }.ConvertToByteArray());

        // Noise and baseline arrays next to a centroid make GetSpectrum return a
        // FullCentroidSpectrum, and each array must come back in its own property, not swapped.
        var full = Assert.IsType<FullCentroidSpectrum>(binary.GetSpectrum());
        Assert.Equal(new[] { 7.0, 8.0 }, full.Noise);
        Assert.Equal(new[] { 1.0, 2.0 }, full.Baseline);
    }

    [Fact]
    public void EmptyAndIncompleteSpectra()
    {
        var empty = new ProfileSpectrum(Array.Empty<double>(), Array.Empty<double>()).CreateBinarySpectrum().GetSpectrum();
        Assert.Equal(0, empty.Length);
        // An empty spectrum decodes to length 0 with FirstMz 0 instead of throwing.
        Assert.Equal(0, empty.FirstMz);

        var onlyMz = new BinarySpectrum();
        onlyMz.AddDataArray(DataArrayType.MzArray, BinaryDataType.Float64, Mz.ConvertToByteArray());
        // An m/z array without an intensity array makes decoding throw TopDownException.
        Assert.Throws<TopDownException>(() => onlyMz.GetSpectrum());
    }
}
