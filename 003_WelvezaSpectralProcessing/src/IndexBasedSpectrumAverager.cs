/*
 * Averages profile spectra point by point, pairing points by index. The first spectrum becomes the
 * running sums, each later one is added in, and FinishAveraging divides the sums by the count. A
 * static overload does the same for raw m/z and integer intensity arrays. It keeps the intensity
 * sums in a pooled long buffer.
 */
using System.Buffers;
using Welveza.MassSpectrometry;

namespace Welveza.SpectralProcessing;

public class IndexBasedSpectrumAverager : IProfileAverager
{
    /// <summary>
    /// Holds the running totals for one averaging pass. Count is the number of spectra added so
    /// far.
    /// </summary>
    private class State
    {
        public int Count { get; set; }
        public double[] MzSums { get; set; } = [];
        public double[] IntensitySums { get; set; } = [];
    }
    
    
    public async Task<IProfileSpectrum> Average(IAsyncEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default)
    {
        var state = new State();
        // Cancellation is checked once per spectrum, inside ProcessSpectrum.
        await foreach (var spectrum in scanData)
        {
            ProcessSpectrum(state, spectrum, cancellationToken);
        }

        return FinishAveraging(state);
    }

    private void ProcessSpectrum(State state, IProfileSpectrum spectrum, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (state.Count == 0)
        {
            // ToArray gives new arrays, so summing into them later leaves the first spectrum
            // unchanged.
            state.MzSums = spectrum.GetMz().ToArray();
            state.IntensitySums = spectrum.GetIntensity().ToArray();
        }
        else
        {
            // Points are paired only by their index, so the spectra must share one sampling grid.
            // Only the length is checked.
            if (spectrum.Length != state.MzSums.Length)
            {
                throw new TopDownException("Cannot average spectra with different lengths");
            }
            var mzs = spectrum.GetMz();
            var intensities = spectrum.GetIntensity();
            var mzSums = state.MzSums;
            var intensitySums = state.IntensitySums;
            for (int i = 0; i < mzs.Length; i++)
            {
                mzSums[i] += mzs[i];
                intensitySums[i] += intensities[i];
            }
        }
        state.Count++;
    }

    /// <summary>
    /// With no spectra, Count stays 0 and the arrays stay empty, so the loop is skipped and an
    /// empty spectrum comes back.
    /// </summary>
    private IProfileSpectrum FinishAveraging(State state)
    {
        for (int i = 0; i < state.MzSums.Length; i++)
        {
            state.MzSums[i] /= state.Count;
            state.IntensitySums[i] /= state.Count;
        }
        return new ProfileSpectrum(state.MzSums, state.IntensitySums, null);
    }
    
    public IProfileSpectrum Average(IEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default)
    {
        var state = new State();
        foreach (var s in scanData)
        {
            ProcessSpectrum(state, s, cancellationToken);
        }

        return FinishAveraging(state);
    }
    

    /// <summary>
    /// Spectra whose length is 0 are skipped. A length that differs from the first kept spectrum
    /// throws.
    /// </summary>
    public static async Task<(double[] mzs, double[] intensities)> Average(IAsyncEnumerable<(double[] mz, int[] intensities, int length)> spectra, CancellationToken cancellationToken = default)
    {
        var count = 0;
        var mzSums = Array.Empty<double>();
        long[]? intensitySums = null;
        var newIntensities =Array.Empty<double>();

        try
        {
            await foreach (var (mz, intensities, arrayLength) in spectra)
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                if (arrayLength == 0) continue;

                if (count == 0)
                {
                    mzSums = new double[arrayLength];
                    // Rent can return a longer buffer than asked for, so only arrayLength entries
                    // are copied and read. Array.Copy widens each int to long.
                    intensitySums = ArrayPool<long>.Shared.Rent(arrayLength);
                    Array.Copy(mz, mzSums, arrayLength);
                    Array.Copy(intensities, intensitySums, arrayLength);
                }
                else
                {
                    if (mzSums.Length != arrayLength)
                    {
                        throw new TopDownException("Cannot average spectra with different lengths");
                    }

                    for (int i = 0; i < arrayLength; i++)
                    {
                        mzSums[i] += mz[i];
                        // Sums are held as long so that many intense spectra fit without wrapping.
                        intensitySums![i] += intensities[i];
                    }
                }

                count++;
            }

            // When no spectrum was kept, mzSums is still empty, so two empty arrays are returned.
            newIntensities = new double[mzSums.Length];
            for (int i = 0; i < mzSums.Length; i++)
            {
                mzSums[i] /= count;
                // The count is cast to double so the result keeps its fraction; a sum of 301 over
                // 2 spectra gives 150.5.
                newIntensities[i] = intensitySums![i] / (double)count;
            }
        }
        finally
        {
            // Because this runs in finally, the rented buffer goes back to the pool on every exit,
            // including exceptions and cancellation.
            ArrayPool<long>.Shared.Return(intensitySums ?? []);
        }

        return (mzSums, newIntensities);
    }

}
