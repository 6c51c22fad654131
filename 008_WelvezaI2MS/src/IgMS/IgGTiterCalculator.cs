/*
 * Turns a centroided spectrum into titer areas: it sums noise-corrected intensities that fall in a
 * light-chain window, an Fd window and one or more standard windows, then returns the sums with
 * the standard mass so TiterResults can form ratios and a concentration. CalculateTiter reads the
 * first centroid scan of an mzML file and takes every window from the parameters. CalculateTiter2
 * and CalculateTiter3 take their windows as arguments and add a cutoff relative to the tallest
 * standard peak. The three differ in noise handling: an averaged noise profile, an averaged
 * profile scaled by a signal-to-noise factor, or a caller-supplied filter function. All three read
 * settings from the parameters object held since construction.
 */
using MathNet.Numerics.Statistics;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welveza.I2MS.IgMS;

public class IgGTiterCalculator
{

    /// <summary>
    /// Keys are looked up by literal strings, which must match the IgGTiterCalculatorParamters
    /// constants exactly, including the NosieRecalcDist spelling.
    /// </summary>
    IgGTiterCalculatorParamters _parameters;


    public IgGTiterCalculator(IgGTiterCalculatorParamters parameters)
    {
        _parameters = parameters;
    }

    public async Task<TiterResults> CalculateTiter(
        string mzmlFile, double standardWeightInMicroGrams = 0
    )
    {
        Centroider cent = new Centroider();
        var reader = await Welveza.IO.Mzml.MzmlFileReader.Create(mzmlFile, cent, new Averager(1), true, false);
        // Only scan 1 is read, as centroid data.
        var msData = await reader.GetCentroidScanData(1);

        var mz = msData.GetMz();
        var intensity = msData.GetIntensity();

        double lowEndLCRegionRange = _parameters.GetParameter<double>("LCRegionLowMz");
        double lowEndFdRegionRange = _parameters.GetParameter<double>("FdRegionLowMz");

        double highEndLCRegionRange = _parameters.GetParameter<double>("LCRegionHighMz");
        double highEndFdRegionRange = _parameters.GetParameter<double>("FdRegionHighMz");

        double lowEndStdRegionRange = _parameters.GetParameter<double>("StdRegionLowMz");
        double highEndStdRegionRange = _parameters.GetParameter<double>("StdRegionHighMz");

        var AvgwindowSize = _parameters.GetParameter<double>("NoiseWindow");
        var numAvgDatums = _parameters.GetParameter<double>("NosieRecalcDist");

        var noiseCalc = new NoiseCalculator(AvgwindowSize, numAvgDatums, 100);

        double[] minMzRanges = { lowEndLCRegionRange, lowEndFdRegionRange, lowEndStdRegionRange };
        double[] maxMzRanges = { highEndLCRegionRange, highEndFdRegionRange, highEndStdRegionRange };

        // Noise is computed once over the span from the lowest window start minus 500 to the
        // highest window end plus 500, which is 21500 to 30500 with the defaults. The mean of that
        // profile becomes one flat level.
        var noise = noiseCalc.CalculateNoise(mz, intensity, minMzRanges.Min() - 500, maxMzRanges.Max() + 500);

        var noiseLevel = noise.GetIntensity().Average();


        List<double> IntensitiesInLCRange = new List<double>();

        double IntSum_LCRr = 0;
        double IntSum_StdRr = 0;
        double IntSum_FdRr = 0;


        // Each point goes to at most one region, tested standard first, then LC, then Fd, with
        // bounds (low, high]. With the defaults the regions abut, so 24200 counts as LC and 24500
        // as standard.
        for (int i = 0; i < mz.Length; i++)
        {
            if (mz[i] > lowEndStdRegionRange && mz[i] <= highEndStdRegionRange)
            {
                if (intensity[i] - noiseLevel > 0)
                {
                    IntSum_StdRr += intensity[i] - noiseLevel;
                }
            }
            else
            if (mz[i] > lowEndLCRegionRange && mz[i] <= highEndLCRegionRange)
            {
                if (intensity[i] - noiseLevel > 0)
                {
                    IntSum_LCRr += intensity[i] - noiseLevel;
                }
                // Raw intensities are kept for the CV before noise subtraction, even when they are
                // at or below noise.
                IntensitiesInLCRange.Add(intensity[i]);
            }
            else if (mz[i] > lowEndFdRegionRange && mz[i] <= highEndFdRegionRange)
            {
                if (intensity[i] - noiseLevel > 0)
                {
                    IntSum_FdRr += intensity[i] - noiseLevel;
                }
            }
        }

        // If nothing in the standard window rose above noise, the raw intensities there are summed
        // instead, so the ratios get a nonzero denominator whenever the window holds positive
        // intensities.
        if (IntSum_StdRr == 0)
        {
            for (int i = 0; i < mz.Length; i++)
            {
                if (mz[i] > lowEndStdRegionRange && mz[i] <= highEndStdRegionRange)
                {
                    IntSum_StdRr += intensity[i];
                }
            }
        }

        // If no point falls in the light-chain range, the CV is left at 0.
        var doC_CV = IntensitiesInLCRange.Count == 0 ? 0 : Statistics.StandardDeviation(IntensitiesInLCRange) / IntensitiesInLCRange.Average();


        // A weight of 0 is read as not supplied and StdMass becomes 1, so Concentration equals
        // TotalRatio.
        if (standardWeightInMicroGrams == 0)
        {
            return new TiterResults() { NoiseLevel = noiseLevel, AreaFd = IntSum_FdRr, AreaLC = IntSum_LCRr, AreaStd = IntSum_StdRr, DoC_CV = doC_CV, StdMass = 1 };
        }
        else
        {
            return new TiterResults() { NoiseLevel = noiseLevel, AreaFd = IntSum_FdRr, AreaLC = IntSum_LCRr, AreaStd = IntSum_StdRr, DoC_CV = doC_CV, StdMass = standardWeightInMicroGrams };
        }
    }

    /// <summary>
    /// Averages noise as CalculateTiter does, then scales it by signalToNoiseCutoff. Only points
    /// above both that threshold and PercentCutOff percent of the tallest standard intensity are
    /// summed.
    /// </summary>
    public TiterResults CalculateTiter2(
        ICentroidSpectrum spectrum,
        Tuple<double, double> LCPeaksRange, Tuple<double, double> FdPeaksRange, List<Tuple<double, double>> StdPeaks,
        double standardWeightInMicroGrams = 0,
        double signalToNoiseCutoff = 2.5
    )
    {
        var percentfilter = _parameters.GetParameter<double>("PercentCutOff") / 100;
        var mz = spectrum.GetMz();
        var intensity = spectrum.GetIntensity();

        var AvgwindowSize = _parameters.GetParameter<double>("NoiseWindow");
        var numAvgDatums = _parameters.GetParameter<double>("NosieRecalcDist");

        var noiseCalc = new NoiseCalculator(AvgwindowSize, numAvgDatums, 100);

        // StdPeaks.Min and Max throw on an empty list, so at least one standard window is
        // required.
        double[] minMzRanges = { LCPeaksRange.Item1, FdPeaksRange.Item1, StdPeaks.Min(x => x.Item1) };
        double[] maxMzRanges = { LCPeaksRange.Item2, FdPeaksRange.Item2, StdPeaks.Max(x => x.Item2) };

        var noise = noiseCalc.CalculateNoise(mz, intensity, minMzRanges.Min() - 500, maxMzRanges.Max() + 500);
        var noiseLevel = noise.GetIntensity().Average();

        // The scaled value is both the threshold and the amount subtracted: average noise 40 with
        // a cutoff of 2.5 gives 100, so a point of 300 adds 200. This scaled value is what
        // NoiseLevel reports.
        noiseLevel = noiseLevel * signalToNoiseCutoff;

        List<double> IntensitiesInLCRange = new List<double>();

        double IntSum_LCRr = 0;
        double IntSum_StdRr = 0;
        double IntSum_FdRr = 0;

        int maxIntensityIndex = 0;
        double maxIntensity = 0;
        // Finds the highest intensity inside any standard window; the index serves only as a loop
        // counter. If no point falls in a window, maxIntensity stays 0 and the percent test
        // reduces to intensity > 0.
        for (; maxIntensityIndex < mz.Length; maxIntensityIndex++)
        {
            foreach (var stdRange in StdPeaks)
            {
                if (mz[maxIntensityIndex] > stdRange.Item1 && mz[maxIntensityIndex] <= stdRange.Item2)
                {
                    if (intensity[maxIntensityIndex] > maxIntensity)
                    {
                        maxIntensity = intensity[maxIntensityIndex];
                    }
                }
            }
        }


        for (int i = 0; i < mz.Length; i++)
        {
            bool isStd = false;
            foreach (var stdRange in StdPeaks)
            {
                if (mz[i] > stdRange.Item1 && mz[i] <= stdRange.Item2)
                {
                    // With PercentCutOff 5 and a tallest standard point of 10000, a point must
                    // exceed 500 as well as the noise threshold.
                    if (intensity[i] - noiseLevel > 0 && intensity[i] > percentfilter * maxIntensity)
                    {
                        IntSum_StdRr += intensity[i] - noiseLevel;
                        // isStd is set only when the point is actually added, so a point inside a
                        // standard window that fails the filters can still count as LC or Fd if it
                        // lies in those ranges.
                        isStd = true;
                    }
                }
            }
            // The else-if below binds to the LC check, so LC wins over Fd wherever the ranges
            // overlap.
            if (!isStd)
                if (mz[i] > LCPeaksRange.Item1 && mz[i] <= LCPeaksRange.Item2)
                {
                    var myIntensity = intensity[i];

                    if (intensity[i] - noiseLevel > 0 && intensity[i] > percentfilter * maxIntensity)
                    {
                        IntSum_LCRr += intensity[i] - noiseLevel;
                        IntensitiesInLCRange.Add(intensity[i]);
                    }
                }
                else if (mz[i] > FdPeaksRange.Item1 && mz[i] <= FdPeaksRange.Item2)
                {
                    if (intensity[i] - noiseLevel > 0 && intensity[i] > percentfilter * maxIntensity)
                    {
                        IntSum_FdRr += intensity[i] - noiseLevel;
                    }
                }
        }

        if (IntSum_StdRr == 0)
        {
            for (int i = 0; i < mz.Length; i++)
            {
                foreach (var stdRange in StdPeaks)
                {
                    if (mz[i] > stdRange.Item1 && mz[i] <= stdRange.Item2)
                    {
                        if (intensity[i] - noiseLevel > 0 && intensity[i] > percentfilter * maxIntensity)
                        {
                            IntSum_StdRr += intensity[i] - noiseLevel;
                        }
                    }
                }
            }
        }


        if (standardWeightInMicroGrams == 0)
        {
            return new TiterResults() { NoiseLevel = noiseLevel, AreaFd = IntSum_FdRr, AreaLC = IntSum_LCRr, AreaStd = IntSum_StdRr, StdMass = 1 };
        }
        else
        {
            return new TiterResults() { NoiseLevel = noiseLevel, AreaFd = IntSum_FdRr, AreaLC = IntSum_LCRr, AreaStd = IntSum_StdRr, StdMass = standardWeightInMicroGrams };
        }
    }

    /// <summary>
    /// Uses noiseFilter instead of a noise calculator: each intensity is mapped through it and only
    /// positive results are summed. With no filter every mapped value is 0, so all three areas come
    /// out 0. NoiseLevel and DoC_CV are not set and stay 0.
    /// </summary>
    public TiterResults CalculateTiter3(
        ICentroidSpectrum spectrum,
        Tuple<double, double> LCPeaksRange, Tuple<double, double> FdPeaksRange, List<Tuple<double, double>> StdPeaks,
        double standardWeightInMicroGrams = 0,
        Func<double, double>? noiseFilter = null
    )
    {
        var proportionOfMaxIntensity = _parameters.GetParameter<double>("PercentCutOff") / 100;
        var mz = spectrum.GetMz();
        var intensity = spectrum.GetIntensity();

        // StdPeaks must be non-empty here too, since Min and Max are evaluated.
        double[] minMzRanges = { LCPeaksRange.Item1, FdPeaksRange.Item1, StdPeaks.Min(x => x.Item1) };
        double[] maxMzRanges = { LCPeaksRange.Item2, FdPeaksRange.Item2, StdPeaks.Max(x => x.Item2) };

        List<double> IntensitiesInLCRange = new List<double>();

        double IntSum_LCRr = 0;
        double IntSum_StdRr = 0;
        double IntSum_FdRr = 0;

        int maxIntensityIndex = 0;
        double maxIntensity = 0;
        for (; maxIntensityIndex < mz.Length; maxIntensityIndex++)
        {
            foreach (var stdRange in StdPeaks)
            {
                if (mz[maxIntensityIndex] > stdRange.Item1 && mz[maxIntensityIndex] <= stdRange.Item2)
                {
                    if (intensity[maxIntensityIndex] > maxIntensity)
                    {
                        maxIntensity = intensity[maxIntensityIndex];
                    }
                }
            }
        }

        for (int i = 0; i < mz.Length; i++)
        {
            bool isStd = false;
            double filteredIntensity = noiseFilter == null ? 0 : noiseFilter(intensity[i]);
            foreach (var stdRange in StdPeaks)
            {
                if (mz[i] > stdRange.Item1 && mz[i] <= stdRange.Item2)
                {
                    // Standard points need only a positive filtered value; the percent-of-maximum
                    // test applies to LC and Fd points only.
                    if (filteredIntensity > 0)
                    {
                        IntSum_StdRr += filteredIntensity;
                        isStd = true;
                    }
                }
            }
            if (!isStd)
                if (mz[i] > LCPeaksRange.Item1 && mz[i] <= LCPeaksRange.Item2)
                {
                    var myIntensity = intensity[i];

                    // The percent cutoff compares the raw intensity, while the filtered value is
                    // what gets summed: with a filter threshold of 250, a raw 400 adds 150.
                    if (filteredIntensity > 0 && intensity[i] > proportionOfMaxIntensity * maxIntensity)
                    {
                        IntSum_LCRr += filteredIntensity;
                        IntensitiesInLCRange.Add(intensity[i]);
                    }
                }
                else if (mz[i] > FdPeaksRange.Item1 && mz[i] <= FdPeaksRange.Item2)
                {
                    if (filteredIntensity > 0 && intensity[i] > proportionOfMaxIntensity * maxIntensity)
                    {
                        IntSum_FdRr += filteredIntensity;
                    }
                }
        }

        if (standardWeightInMicroGrams == 0)
        {
            return new TiterResults()
            {
                AreaFd = IntSum_FdRr,
                AreaLC = IntSum_LCRr,
                AreaStd = IntSum_StdRr,
                StdMass = 1
            };
        }
        else
        {
            return new TiterResults()
            {
                AreaFd = IntSum_FdRr,
                AreaLC = IntSum_LCRr,
                AreaStd = IntSum_StdRr,
                StdMass = standardWeightInMicroGrams
            };
        }
    }




}
