/*
 * Builds kernel-density profile spectra from ion lists and sends them to a spectral chart or a CSV
 * file. CreateSpectrum hands the ions to the KDE spectrum creator, using a binner whose ppm
 * tolerance depends on the middle of the mass range. The non-quantized path converts each ion's
 * m/z and slope to a raw-charge mass and adds one kernel per ion, in parallel, to a single shared
 * PPM binner before reading back its x and y values. Both paths trim zeros and divide x by 1000
 * when the service's kilodalton flag is set. AddOrUpdateSpectrum adds for a null id, updates for a
 * real id and ignores Guid.Empty.
 */
using Welveza.I2MS.SpectrumCreation;
using Welveza.MassSpectrometry;
using Welveza.SpectralViewing.ViewModels;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Welveza.KernelDensityEstimation.Binner;
using Welveza.SpectralProcessing;
using Welveza.I2MS;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading.Tasks;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.Kernel;

namespace Welveza.Oso;

/// <summary>
/// Utility to allow viewing spectra of a give ion list
/// </summary>
public static class SpectrumUtility
{
    /// <summary>
    /// Cut-off sigma given to the single binner of the non-quantized path, so it applies to every
    /// kernel that path adds.
    /// </summary>
    static double NonQuantizedCutOffSigma = 5;

    /// <summary>
    /// Both spectrum paths build their normal-distribution kernel factory from this calculator, so
    /// the weight acts on kernel widths in the same way everywhere.
    /// </summary>
    public static IBandwidthCalculator GetBandwidthCalculator(double resolutionWeight = 1.0)
        => new ResolutionBandwidthCalculator(140000, 200, resolutionWeight);

    public static IProfileSpectrum CreateSpectrum<T>(ReadOnlyMemory<T> ions, bool isMzSpectrum = false, double resolutionWeight = 1)
        where T: ISpectralIon
    {
        bool displayKilodaltons = UtilityService.Service.DisplayKilodaltons;

        var creatorParams = new KdeMassSpectrumCreator.Parameters();
        // Leaves one core free, with a floor of one: 8 processors give 7 workers and a single
        // processor gives 1.
        var opts = new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = System.Math.Max(1, System.Environment.ProcessorCount - 1) };
        INoiseCalculator? noiseCalculator = null;
        IBandwidthCalculator bandwdithCalculator = GetBandwidthCalculator(resolutionWeight);

        //to change binder PPM window size modify this
        BinnerFactory binnerFactory = new BinnerFactory(delegate (double minMass, double maxMass, double cutOffSigma)
        {
            // The midpoint of the range picks the tolerance, e.g. 1000 to 2000 gives 1500, so 0.45
            // ppm; a midpoint of 500000 or more gives 2.5 ppm.
            double ppmTolerance = (minMass + (maxMass - minMass) / 2.0) < 500000 ? 0.45 : 2.5;

            // A zero or negative weight leaves the tolerance unscaled; weight 2 turns 0.45 into
            // 0.9 ppm.
            if (resolutionWeight > 0)
            {
                ppmTolerance *= resolutionWeight;
            }

            return new PPMBinner(ppmTolerance, minMass, maxMass, cutOffSigma);
        });

        var kdeMassSpectrumCreator = new KdeMassSpectrumCreator(creatorParams, new NormalDistributionFactory(bandwdithCalculator), binnerFactory, opts, noiseCalculator);


        // The creator is built before this check, but empty input returns an empty spectrum
        // without ever calling it.
        if (ions.IsEmpty)
            return new Welveza.MassSpectrometry.ProfileSpectrum(System.Array.Empty<double>(), System.Array.Empty<double>());

        IProfileSpectrum spectrum = isMzSpectrum
            ? kdeMassSpectrumCreator.CreateMz(ions)
            : kdeMassSpectrumCreator.Create(ions);

        if (spectrum.Length > 1) spectrum = Welveza.SpectralProcessing.SpectrumUtility.TrimZeros(spectrum, 1);

        // m/z spectra are never rescaled; for masses, each x value returned by GetMz is divided by
        // 1000, e.g. 25000 becomes 25.
        if (!isMzSpectrum && displayKilodaltons)
        {
            double[] mz = spectrum.GetMz();
            for (int i = 0; i < mz.Length; i++)
                mz[i] /= 1000.0;
        }

        return spectrum;
    }

    /// <summary>
    /// The ion's mass with its raw charge, slope / calibration coefficient, which is not rounded to
    /// an integer. For example, m/z 2001.007 with slope 100000 and coefficient 50000 gives 4000.
    /// </summary>
    public static double GetMass(this IMzSlope ion, double calibrationCoefficient)
        => (ion.Mz - 1.007276466) * ion.Slope / calibrationCoefficient;

    public static double GetSlope(this IMzSlope ion) => ion.Slope;

    /// <summary>
    /// Spans the raw-charge masses of the ions themselves; no ions give an empty spectrum.
    /// </summary>
    public static IProfileSpectrum CreateNonQuantizedSpectrum<T>(ReadOnlyMemory<T> ions, double calibrationCoefficient,
        double resolutionWeight, bool applyDisplayKilodaltons, double mzScale = 1)
        where T : IMzSlope
    {
        // Returning early here keeps the min/max scan below from passing double.MaxValue and
        // double.MinValue on as bounds.
        if (ions.IsEmpty)
            return new Welveza.MassSpectrometry.ProfileSpectrum(System.Array.Empty<double>(), System.Array.Empty<double>());

        // The bounds start at the opposite extremes so the first ion sets both; a single ion gives
        // minMass equal to maxMass.
        double minMass = double.MaxValue, maxMass = double.MinValue;
        foreach (var ion in ions.Span)
        {
            double mass = ion.GetMass(calibrationCoefficient);
            minMass = Math.Min(minMass, mass);
            maxMass = Math.Max(maxMass, mass);
        }

        return CreateNonQuantizedSpectrum(ions, minMass, maxMass, calibrationCoefficient, resolutionWeight, applyDisplayKilodaltons, mzScale);
    }

    public static IProfileSpectrum CreateNonQuantizedSpectrum<T>(
        ReadOnlyMemory<T> ions,
        double minMass,
        double maxMass,
        double calibrationCoefficient,
        double resolutionWeight,
        bool applyDisplayKilodaltons,
        double mzScale = 1,
        bool addMatchingNoise = false)
        where T : IMzSlope
    {
        NormalDistributionFactory kernelFactory = new NormalDistributionFactory(GetBandwidthCalculator(resolutionWeight));

        return CreateNonQuantizedSpectrum<T>(ions, minMass, maxMass, calibrationCoefficient, resolutionWeight, mzScale, kernelFactory, applyDisplayKilodaltons, addMatchingNoise);
    }

    private static IProfileSpectrum CreateNonQuantizedSpectrum<T>(
        ReadOnlyMemory<T> ions,
        double minMass,
        double maxMass,
        double calibrationCoefficient,
        double resolutionWeight,
        double mzScale,
        IKernelFactory kernelFactory,
        bool applyDisplayKilodaltons,
        bool addMatchingNoise)
        where T : IMzSlope
    {
        bool displayKilodaltons = UtilityService.Service.DisplayKilodaltons;
        var opts = new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = System.Math.Max(1, System.Environment.ProcessorCount - 1) };

        //to change binder PPM window size modify this
        double ppmTolerance = 2.5;
        // Unlike CreateSpectrum, the tolerance does not depend on mass; weight 0.5 gives 1.25 ppm,
        // and a zero or negative weight keeps 2.5.
        if (resolutionWeight > 0)
            ppmTolerance *= resolutionWeight;

        // One binner covers the whole mass range and receives kernels from every parallel
        // partition.
        var binner = new PPMBinner(ppmTolerance, minMass, maxMass, NonQuantizedCutOffSigma);

        // Partitioner.Create splits 0..Length into [Item1, Item2) ranges; the Memory is captured
        // and Span taken per access, because a Span cannot be captured by a lambda.
        Parallel.ForEach(Partitioner.Create(0, ions.Length), opts, (t) =>
        {
            for(int i = t.Item1; i < t.Item2; i++)
            {
                // Each kernel sits at the ion's raw-charge mass and carries its slope, e.g. m/z
                // 2001.007, slope 100000 and coefficient 50000 give a kernel at 4000.
                double fcr = ions.Span[i].GetMass(calibrationCoefficient);
                double slope = ions.Span[i].GetSlope();

                ConvertedMassKernel kernel = new ConvertedMassKernel(fcr, slope, kernelFactory);

                binner.AddKernel(kernel);
            }
        });

        double[] mz = binner.GetXValues();
        double[] intensities = binner.GetYValues();

        IProfileSpectrum spectrum;

        // With the default of 1 the loop is skipped; an mzScale of 1000 turns an x value of 4000
        // into 4.
        if(mzScale != 1)
        {
            for(int i = 0; i < mz.Length; i++)
            {
                mz[i] /= mzScale;
            }
        }

        spectrum = new Welveza.MassSpectrometry.ProfileSpectrum(mz, intensities);

        if (spectrum.Length > 1) spectrum = Welveza.SpectralProcessing.SpectrumUtility.TrimZeros(spectrum, 1);

        // The noise uses the trimmed spectrum's own x values and intensities, plus a zero array of
        // the same length, so it matches the spectrum point for point.
        if (addMatchingNoise)
        {
            ISampledNoise noise = new SampledNoise(spectrum.GetMz(), new double[spectrum.Length], spectrum.GetIntensity());
            spectrum = new ProfileSpectrum(spectrum.GetMz(), spectrum.GetIntensity(), noise);
        }

        // Both the service flag and the caller's flag are needed, so a caller can keep masses
        // unscaled even when kilodaltons are displayed.
        if (displayKilodaltons && applyDisplayKilodaltons) 
        {
            double[] mzCopy = spectrum.GetMz();
            for (int i = 0; i < mzCopy.Length; i++) mzCopy[i] /= 1000;
        }

        return spectrum;
    }
    /// <summary>
    /// Adds or updates a spectrum, 
    /// </summary>
    /// <param name="stroke">If spectrum already exists in the chart, the color is overridden by its default</param>
    public static async Task<Guid?> AddOrUpdateSpectrum(
        Guid? spectrumId, 
        SpectralChartViewModel spectralChartViewModel, 
        IMzSpectrum spectrum,
        bool includeNoise = false,
        Color? stroke = null)
    {
        // A null id adds the spectrum and returns the chart's new id; Guid.Empty takes neither
        // branch and is returned unchanged.
        if(spectrumId == null)
        {
            //add a spectrum to the view
            spectrumId = Guid.Empty;
            spectrumId = await spectralChartViewModel.AddSpectralData(spectrum, name: "Spectrum", includeNoise: includeNoise, stroke: stroke);

            //animate zoom to the extents of the data
            await Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // The zoom is queued on the UI dispatcher and runs only after the add has
                // completed.
                spectralChartViewModel.AnimateZoomExtents();
            });
        }
        else if(spectrumId != Guid.Empty)
        {
            //update the spectrum
            await spectralChartViewModel.UpdateSpectralData(spectrumId.Value, spectrum);
        }

        // The caller stores this id and passes it back on later calls, so those calls update the
        // spectrum instead of adding another one.
        return spectrumId;
    }

    public static void ExportSpectrumCSV(IMzSpectrum spectrumToExport, string fileName, bool isCentroid = false)
    {
        // Only profile spectra are centroided; any other spectrum is exported as it is, even when
        // centroid output was asked for.
        if(isCentroid)
        {
            if(spectrumToExport is IProfileSpectrum fullSpectrum)
            {
                Centroider dataCentroider = new Centroider();
                spectrumToExport = dataCentroider.CalculateCentroidData(fullSpectrum, null);
            }
        }

        var mz = spectrumToExport.GetMz();
        var intensity = spectrumToExport.GetIntensity();

        try
        {
            using (StreamWriter sw = new StreamWriter(fileName))
            {
                sw.WriteLine("Neutral Mass" + "," + "Intensity");

                // Invariant culture keeps the decimal point a period, so commas stay field
                // separators under any locale.
                for (int i = 0; i < mz.Length; i++)
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}" + "," + "{1}", mz[i], intensity[i]));
            }
        }
        catch (Exception ex)
        {
            // Any failure in opening or writing the file is shown to the user and not rethrown, so
            // the caller cannot tell whether the export succeeded.
            System.Windows.MessageBox.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }
}
