/*
 * Averages centroid spectra whose peaks do not share m/z positions. Empty spectra are dropped, and
 * the rest are merged into one m/z-sorted list. Runs of neighbouring peaks that fall within each
 * peak's resolution-based tolerance are then collapsed into one peak each. A collapsed peak gets
 * an intensity-weighted m/z, its summed intensity divided by the scan count, and the smallest
 * resolution in its run. Sampled noise is averaged only when every non-empty spectrum carries
 * noise.
 */
using Welveza.MassSpectrometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welveza.Tools;

namespace Welveza.SpectralProcessing;
public class NonLinedUpDataAverager : ICentroidAverager
{
    public async Task<ICentroidSpectrum> Average(IAsyncEnumerable<ICentroidSpectrum> scanData, CancellationToken cancellationToken = default)
    {
        // Loads every scan into memory first, then reuses the synchronous overload.
        var scanDataList = await scanData.ToListAsync();
        return Average(scanDataList, cancellationToken);
    }

    public ICentroidSpectrum Average(IEnumerable<ICentroidSpectrum> spectra, CancellationToken cancellationToken = default)
    {
        var spectra_list = spectra.Where(x => x.Length > 0).ToList();
        if (!spectra_list.Any()) throw new ArgumentException("All spectra are empty.");
        // A single non-empty spectrum is returned as the same instance, with no grouping or noise
        // averaging.
        if (spectra_list.Count == 1) return spectra_list[0];
        var merged_mzs = SpectrumUtility.Merge(spectra_list, cancellationToken);

        if (merged_mzs.Length == 0) return merged_mzs;

        int numScans = spectra_list.Count;

        ISampledNoise? averagedNoise = null;
        //get a sampled noise arr

        var noise_arrs = new List<ISampledNoise>();
        foreach (ICentroidSpectrum oneScan in spectra_list)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Collection stops at the first spectrum without noise, so the count check below is
            // met only when every spectrum has noise.
            if (oneScan.SampledNoise == null) break;
            noise_arrs.Add(oneScan.SampledNoise);
        }

        if (noise_arrs.Count == spectra_list.Count)
        {
            averagedNoise = new SampledNoiseAverager().Average(noise_arrs);
        }
        
        return GroupAndAveragePeaks(merged_mzs, averagedNoise!, numScans, cancellationToken);
    }

    private ICentroidSpectrum GroupAndAveragePeaks(
        ICentroidSpectrum mzIntensityData,
        ISampledNoise sampledNoise,
        int numScans, CancellationToken cancellationToken = default)
    {
        var mz = mzIntensityData.GetMz();
        var intensity = mzIntensityData.GetIntensity();
        var resolution = mzIntensityData.GetResolution();
        
        // Grouping needs a resolution for every merged peak, so a merged spectrum without
        // resolution is rejected.
        if (resolution == null) throw new NoResolutionException("Resolution can't be null to average peaks.");

        int startIndex = 0, endIndex = 0;
        var finalMzArray = new double[mz.Length];
        var finalIntensityArray = new double[mz.Length];
        var finalResolutionArray = new double[mz.Length];
        var finalArrayPointer = 0;

        // Both indices start at 0 and the loop starts at 1, so the first group begins with peak 0;
        // the call after the loop flushes the last open group, including when there is only one
        // peak.
        for (var i = 1; i < mzIntensityData.Length; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            //Because of the sorted order of our arrays (in order of increasing m/z)
            //we can test the value of the next mz to determine whether it should be grouped with 
            //the previous m/z
            if (ShouldBeGrouped(mz, resolution, i))
            {
                //the peak should be grouped with the last peak.  Just advance in the array.
                //the final index
                endIndex = i;
            }
            else
            {
                //average the peaks between start and end
                //move to the final array
                PopulateFinalSpectrumArrays(mz, intensity, resolution, startIndex, endIndex, finalMzArray,
                    finalIntensityArray, finalResolutionArray, ref finalArrayPointer, numScans, cancellationToken);
                startIndex = i;
                endIndex = i;
            }
        }

        //get the last peak group
        PopulateFinalSpectrumArrays(mz, intensity, resolution, startIndex, endIndex, finalMzArray, finalIntensityArray,
            finalResolutionArray, ref finalArrayPointer, numScans, cancellationToken);

        // Each group writes one entry, so finalArrayPointer holds the number of groups.
        Array.Resize(ref finalMzArray, finalArrayPointer);
        Array.Resize(ref finalIntensityArray, finalArrayPointer);
        Array.Resize(ref finalResolutionArray, finalArrayPointer);

        return new CentroidSpectrum(finalMzArray, finalIntensityArray, finalResolutionArray, sampledNoise);
    }

    private static void PopulateFinalSpectrumArrays(double[] mz, double[] intensity, double[] resolution,
        int startIndex, int endIndex, double[] finalMz, double[] finalIntensity, double[] finalResolution,
        ref int finalIndex, int numScans, CancellationToken cancellationToken = default)
    {
        double runningTotalIntensity = 0;
        double runningMz = 0;
        double runningMzIntensityProduct = 0;
        double minResolution = double.PositiveInfinity;
        var groupSize = 0;

        for (var j = startIndex; j <= endIndex; j++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            runningTotalIntensity += intensity[j];
            MathUtility.ReplaceIfLess(resolution[j], ref minResolution);
            runningMzIntensityProduct += mz[j] * intensity[j];
            runningMz += mz[j];
            groupSize++;
        }

        // When a group has no total intensity, the plain mean m/z is used so there is no division
        // by zero.
        if (runningTotalIntensity == 0)
        {
            finalMz[finalIndex] = (runningMz) / groupSize;
        }
        else
        {
            // For example, peaks 1000.00 (intensity 10) and 1000.01 (intensity 30) give (10000 +
            // 30030.3) / 40 = 1000.0075.
            finalMz[finalIndex] = (runningMzIntensityProduct) / (runningTotalIntensity);
        }

        // Divides by the number of scans rather than the group size, so a peak found in only one
        // of three scans keeps a third of its intensity.
        finalIntensity[finalIndex] = runningTotalIntensity / numScans;
        finalResolution[finalIndex] = minResolution;
        finalIndex++;
    }

    private bool ShouldBeGrouped(double[] mz, double[] resolution, int i)
    {
        var currentMz = mz[i];
        var previousMz = mz[i - 1];
        var previousResolution = resolution[i - 1];

        if (previousResolution <= 0)
        {
            return currentMz == previousMz;
        }
        // Each peak is compared with its immediate predecessor, so groups can chain; at m/z 1000
        // with resolution 100000, the tolerance is 0.01, and 1000.008 joins the group.
        return currentMz <= (previousMz + (previousMz / previousResolution));
    }
}
