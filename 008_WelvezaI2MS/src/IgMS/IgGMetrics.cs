/*
 * Builds a profile spectrum from the ion table of a SQLite file, centroids it with the supplied
 * centroider, and runs three analyses on the result: titer areas from IgGTiterCalculator, a
 * degree-of-clonality result, and a simpler clonality value, all packed into an IgMSResult. The
 * three public methods share GetSpectrum and the same fixed m/z windows, but they differ in how
 * they estimate noise and which calculator entry points they call. Each step feeds the next: the
 * centroided spectrum drives the titer and noise steps, and the noise level drives the threshold
 * predicate handed to the clonality calls. Most analysis calls are wrapped so that a failure
 * leaves its part of the result null instead of aborting.
 */
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.Kernel;
using Welveza.I2MS.SpectrumCreation;
using Welveza.KernelDensityEstimation.Binner;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TopDownProteomics.Tools;

namespace Welveza.I2MS.IgMS;

/// <summary>
/// This is very not-statically friendly. Methodologically, this work is very sequentially derived. Wherein a previous step
/// of analysis is depedent for the next.
/// </summary>
public class IgGMetrics
{
    /// <summary>
    /// Computes the titer with CalculateTiter2, a 5 percent cutoff and a signal-to-noise factor of
    /// 2.5, and takes the clonality noise from a NoiseCalculator run. The titer call is not
    /// wrapped, so its exceptions reach the caller, while clonality failures are swallowed.
    /// </summary>
    public static IgMSResult NewGetSingleTiterResult(string dmtFile, ICoreInformationProvider coreInformationProvider, ICentroider centroider, double standardWeightInMicroGrams = 0)
    {
        var spectrum = GetSpectrum(dmtFile);

        IProfileSpectrum profile = spectrum;
        ICentroidSpectrum cspec = centroider.CalculateCentroidData(profile);

        IgGTiterCalculatorParamters titerCalcParam = new ();
        // Inside CalculateTiter2 a PercentCutOff of 5 becomes 0.05, so a point must exceed 5
        // percent of the highest intensity found in the standard windows.
        titerCalcParam.SetParameter(IgGTiterCalculatorParamters.PercentCutOff, 5);
        var lcPeaks = new Tuple<double, double>(22000, 30000);
        var stdPeaks = new Tuple<double, double>(45000, 55000);
        // These narrow windows go to CalculateTiter2 as the standard peaks. The first one, 24226
        // to 24349, lies inside the light-chain window, and because the standard check runs first,
        // a qualifying point there counts as standard, not light chain.
        var fragStdPeaks = new List<Tuple<double, double>>
        {
            new Tuple<double, double>(24226, 24349),
            new Tuple<double, double>(48837.71, 48879.10),
            new Tuple<double, double>(48962.55, 49000),
            new Tuple<double, double>(50400, 50485),
            new Tuple<double, double>(50536, 50620.89),
            new Tuple<double, double>(50685.41, 50704.36),
            new Tuple<double, double>(50718.36, 50786.85),
            new Tuple<double, double>(50835.75, 50925.99)
        };

        var titerCalc = new IgGTiterCalculator(titerCalcParam);
        // Arguments are positional: lcPeaks is the LC range, the 45000 to 55000 window goes in as
        // the Fd range, and fragStdPeaks goes in as the standard windows. The value 2.5 multiplies
        // the averaged noise into the subtraction threshold.
        TiterResults titerResults = (titerCalc.CalculateTiter2(
                        cspec, lcPeaks, stdPeaks, fragStdPeaks,
                        standardWeightInMicroGrams, 2.5
                    ));

        var clonality = new DegreeOfClonality();

        // Noise is estimated over the light-chain window widened by 500 on each side, which is
        // 21500 to 30500, and the maximum of the returned noise intensities is kept as the level.
        var noiseLevel = new NoiseCalculator(1000, 1000, 100)
            .CalculateNoise(cspec.GetMz(), cspec.GetIntensity(), lcPeaks.Item1 - 500, lcPeaks.Item2 + 500);
        var averageNoiseLevel = noiseLevel.GetIntensity().Max();
        // StoN is 0, so the threshold in fx2 is averageNoiseLevel times 0, which is 0, and any
        // intensity of zero or more passes.
        var StoN = 0;

        Func<double, bool> fx2 = (double intensity) =>
        {
            if (intensity >= averageNoiseLevel * StoN)
            {
                return true;
            }
            return false;
        };


        double? acResult = null;

        DOCResult? docResult = null;
        try
        {
            // Degree of clonality over the light-chain window; any exception leaves docResult
            // null.
            docResult = clonality.Calculate(
               spectrum, cspec, lcPeaks.Item1, lcPeaks.Item2, 16, 39, new Mercury7(1e-26, 1.007276466), coreInformationProvider,
               NoiseRemovalFunction: fx2
            );
        }
        catch { }

        try
        {

            // Uses the same window and predicate. A failure leaves acResult null, so the result
            // can carry either value, both, or neither.
            acResult = clonality.CalculateSimple(spectrum, cspec, lcPeaks.Item1, lcPeaks.Item2, NoiseRemovalFunction: fx2);
        }
        catch { }

        return new IgMSResult(docResult, acResult, titerResults, averageNoiseLevel);
    }

    /// <summary>
    /// Skips the noise estimate and filters by a fraction of the maximum intensity instead:
    /// percentCutoff 10 goes to the titer parameters as a percent and, as 0.1, to the clonality
    /// calls. This variant always returns a null AC value and an average noise of 0.
    /// </summary>
    public static IgMSResult NewGetSingleTiterResultJared(string dmtFile, ICoreInformationProvider coreInformationProvider, ICentroider centroider, double standardWeightInMicroGrams = 0)
    {
        var spectrum = GetSpectrum(dmtFile);

        IProfileSpectrum profile = spectrum;
        ICentroidSpectrum cspec = centroider.CalculateCentroidData(profile);

        int percentCutoff = 10;

        // 10 / 100 gives 0.1; the cast to double prevents integer division, which would give 0.
        var filter = (double)percentCutoff / 100;

        IgGTiterCalculatorParamters titerCalcParam = new ();
        titerCalcParam.SetParameter(IgGTiterCalculatorParamters.PercentCutOff, percentCutoff);
        var lcPeaks = new Tuple<double, double>(22000, 30000);
        var stdPeaks = new Tuple<double, double>(45000, 55000);
        var fragStdPeaks = new List<Tuple<double, double>>
        {
            new Tuple<double, double>(24226, 24349),
            new Tuple<double, double>(48837.71, 48879.10),
            new Tuple<double, double>(48962.55, 49000),
            new Tuple<double, double>(50400, 50485),
            new Tuple<double, double>(50536, 50620.89),
            new Tuple<double, double>(50685.41, 50704.36),
            new Tuple<double, double>(50718.36, 50786.85),
            new Tuple<double, double>(50835.75, 50925.99)
        };

        // null! suppresses the nullable warning; if CalculateTiter2 throws, the result carries
        // null titer results.
        TiterResults titerResults = null!;
        try
        {
            var titerCalc = new IgGTiterCalculator(titerCalcParam);
            titerResults = titerCalc.CalculateTiter2(
                            cspec, lcPeaks, stdPeaks, fragStdPeaks,
                            standardWeightInMicroGrams, 2.5
                        );
        }
        catch
        {
        }

        var clonality = new DegreeOfClonality();

        DOCResult? docResult = null;
        try
        {
            clonality.CalculateSimple(spectrum, cspec, lcPeaks.Item1, lcPeaks.Item2, filter);
        }
        catch
        {
        }

        try
        {
            // CalculateNew takes the fraction filter instead of a predicate and gets no centroid
            // spectrum.
            docResult = clonality.CalculateNew(spectrum, lcPeaks.Item1, lcPeaks.Item2, 16, 39, new Mercury7(1e-26, 1.007276466), coreInformationProvider, filter);
        }
        catch
        {
        }

        return new IgMSResult(docResult, null, titerResults, 0.0);
    }

    /// <summary>
    /// Derives noise from the mean centroid intensity between 21500 and 22000, just below the
    /// light-chain window. The same threshold then builds both a subtracting filter for
    /// CalculateTiter3 and a pass/fail predicate for the clonality calls.
    /// </summary>
    public static IgMSResult NewGetSingleTiterResultRafa(string dmtFile, ICoreInformationProvider coreInformationProvider, ICentroider centroider, double standardWeightInMicroGrams = 0)
    {
        var spectrum = GetSpectrum(dmtFile);

        IProfileSpectrum profile = spectrum;
        ICentroidSpectrum cspec = centroider.CalculateCentroidData(profile);

        IgGTiterCalculatorParamters titerCalcParam = new ();
        titerCalcParam.SetParameter(IgGTiterCalculatorParamters.PercentCutOff, 5);
        var lcPeaks = new Tuple<double, double>(22000, 30000);
        var stdPeaks = new Tuple<double, double>(45000, 55000);
        var fragStdPeaks = new List<Tuple<double, double>>
        {
            new Tuple<double, double>(24226, 24349),
            new Tuple<double, double>(48837.71, 48879.10),
            new Tuple<double, double>(48962.55, 49000),
            new Tuple<double, double>(50400, 50485),
            new Tuple<double, double>(50536, 50620.89),
            new Tuple<double, double>(50685.41, 50704.36),
            new Tuple<double, double>(50718.36, 50786.85),
            new Tuple<double, double>(50835.75, 50925.99)
        };

        var lowEndMzRange = 21500;
        var highendMzRange = 22000;
        var mz = cspec.GetMz();
        var intensity = cspec.GetIntensity();
        List<double> foo = new List<double>();
        // Bounds here are inclusive at both ends, unlike the (low, high] checks in the titer
        // calculator.
        for (int i = 0; i < intensity.Length; i++)
        {
            if (mz[i] >= lowEndMzRange && mz[i] <= highendMzRange)
            {
                foo.Add(intensity[i]);
            }
        }

        // figure out noise
        var averageNoiseLevel = foo.DefaultIfEmpty(0).Average();
        // If no centroid falls in 21500 to 22000, DefaultIfEmpty makes the average 0, so the
        // threshold is 0. With a mean of 100 and StoN 2.5, the threshold is 250.
        var StoN = 2.5;

        // fx reports how far an intensity exceeds the threshold: with a threshold of 250, an
        // intensity of 400 gives 150 and 200 gives 0, so only the excess is summed as area.
        Func<double, double> fx = (double intensity) =>
        {
            if (intensity >= averageNoiseLevel * StoN)
            {
                return intensity - averageNoiseLevel * StoN;
            }
            return 0;
        };

        // fx2 applies the same threshold as a yes/no test. An intensity of exactly 250 passes fx2
        // because the comparison is >=, but fx returns 0 for it, so CalculateTiter3 does not count
        // it.
        Func<double, bool> fx2 = (double intensity) =>
        {
            if (intensity >= averageNoiseLevel * StoN)
            {
                return true;
            }
            return false;
        };

        TiterResults titerResults = null!;
        try
        {
            var titerCalc = new IgGTiterCalculator(titerCalcParam);
            // CalculateTiter3 uses fx in place of a noise calculator, so the returned NoiseLevel
            // stays 0; averageNoiseLevel is reported separately in IgMSResult.
            titerResults = titerCalc.CalculateTiter3(cspec, lcPeaks, stdPeaks, fragStdPeaks, standardWeightInMicroGrams, fx);
        }
        catch
        {
        }


        var clonality = new DegreeOfClonality();

        double? acResult = null;
        // This call is not wrapped in try, so an exception here propagates and no result is
        // returned.
        acResult = clonality.CalculateSimple(spectrum, cspec, lcPeaks.Item1, lcPeaks.Item2, NoiseRemovalFunction: fx2);


        DOCResult? docResult = null;
        try
        {
            docResult = clonality.Calculate(spectrum, cspec, lcPeaks.Item1, lcPeaks.Item2, 16, 39, new Mercury7(1e-26, 1.007276466), coreInformationProvider, NoiseRemovalFunction: fx2);
        }
        catch
        {

        }



        return new IgMSResult(docResult, acResult, titerResults, averageNoiseLevel);
    }

    /// <summary>
    /// AverageNoise holds whatever level the chosen variant used: the noise profile maximum, the
    /// low-window mean, or 0.
    /// </summary>
    public record IgMSResult(DOCResult? DOCResult, double? ACResult, TiterResults TiterResults, double AverageNoise);

    /// <summary>
    /// Reads every ion with a positive charge from the Ion table and turns the ions into a profile
    /// spectrum by kernel density estimation.
    /// </summary>
    private static IProfileSpectrum GetSpectrum(string dmtFile)
    {
        // using var disposes the connection when the method returns, after the KDE spectrum has
        // been built.
        using var conn = new SQLiteConnection(dmtFile, true);
        var ions = conn.Query<I2msIon>($"Select * from Ion Where Charge > 0");

        var p = new KdeMassSpectrumCreator.Parameters();
        var resolutionAt400Mz = 140_000;
        var minimumMasSFilter = 200;
        // Leaves one core free: 8 processors give 7 workers, and a single processor still gets 1.
        var parallelOption = new ParallelOptions() { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1) };

        INoiseCalculator? noiseCalc = null;

        var bwc = new ResolutionBandwidthCalculator(resolutionAt400Mz, minimumMasSFilter);
        var dFac = new NormalDistributionFactory(bwc);
        // Every binner samples at a fixed spacing of 0.05 across the mass range it is given.
        var bf = new BinnerFactory((minMass, maxMass, cutOffSigma) =>
        {
            return new FixedSampleRateBinner(0.05, minMass, maxMass, cutOffSigma);
        });

        var kde = new KdeMassSpectrumCreator(p, dFac, bf, parallelOption, noiseCalc);

        var spectralIons = ions.ToArray();

        var profileSpectrum = kde.Create(spectralIons);

        return profileSpectrum;
    }
}
