/*
 * Runs a spectral distance composition search around one peak of a scan. The public entry points
 * find the peak position for the requested mass and take that peak's resolution and noise from the
 * scan's per-peak arrays, falling back to the search parameters or to the caller's noise. They
 * then slice the scan to a window around the peak, copy the tuning settings onto the shared
 * CompositionCalculator and let it score candidates. The MS/MS path also hands the MS/MS scan's
 * masses, intensities and noises to the calculator. Both paths read the calculator's
 * SpectralDistanceResults and convert them with ElementalCompositionResults.
 */
using System.Collections.Generic;

using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;
using static BrimerelFisher.CommonCore.Data.Business.ElementalCompositionResult;

namespace BrimerelFisher.CommonCore.Element {
    /// <summary>
    /// Explains what a <see cref="BrimerelFisher.CommonCore.Data.ElementalCompositionSearch.SpectralDistance"/>
    /// calculator is.
    /// </summary>
    internal class SpectralDistanceCompositionCalculator : ElementalCompositionCalculatorBase {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SpectralDistanceCompositionCalculator"/> class.
        /// </summary>
        /// <param name="spectrumData">
        /// The spectrum data.
        /// </param>
        /// <param name="searchParameters">
        /// The search parameters.
        /// </param>
        internal SpectralDistanceCompositionCalculator(Scan spectrumData, ElementalCompositionParameters searchParameters, IElementTable customElementTable) {
            // Search parameters and the element table are set up first, and the scan is stored
            // afterwards; the MS/MS constructor keeps the same order.
            this.InitializeSearchParameters(searchParameters, customElementTable);
            this.Spectrum = spectrumData;
        }

        /// <summary>
        /// Calculate depends on this constructor, because GetCompositionWithMsMs reads the arrays
        /// of SpectrumMsMs without checking it for null.
        /// </summary>
        internal SpectralDistanceCompositionCalculator(Scan spectrumData, Scan spectrumMsMsData, ElementalCompositionParameters searchParameters, IElementTable customElementTable) {
            this.InitializeSearchParameters(searchParameters, customElementTable);
            this.Spectrum = spectrumData;
            this.SpectrumMsMs = spectrumMsMsData;
        }

        #endregion Public Constructors

        /// <summary>
        /// Gets or sets the mass range above the target mass
        /// </summary>
        public double IsotopeWindowAbove { get; set; }

        /// <summary>
        /// Gets or sets the mass range below the target mass
        /// </summary>
        public double IsotopeWindowBelow { get; set; }

        #region Public Methods

        /// <summary>
        /// Calculates the composition results using the spectral distance calculator with MS/MS data.
        /// </summary>
        /// <param name="mass">
        /// The mass.
        /// </param>
        /// <param name="noise">
        /// The noise.
        /// </param>
        /// <param name="tuning"></param>
        /// <returns>
        /// The composition results.
        /// </returns>
        public ItemCollection<ElementalCompositionResult> Calculate(double mass, double noise, SpectralDistanceTuningParameters tuning) {
            // The index that Nearest returns for the requested mass becomes the peak position for
            // everything below. A result of -1 ends the search with null rather than an empty
            // collection, so callers must handle null.
            int position = this.Spectrum.PreferredMasses.Nearest(mass);

            if (position == -1) {
                return null;
            }

            // Resolution and noise recorded for this peak take priority over the defaults; see
            // GetSearchResolution and GetSearchNoise for the fallbacks.
            double resolution = this.GetSearchResolution(position);
            double actualNoise = this.GetSearchNoise(position, noise);
            List<SpectralDistanceIntermediateResult> result = this.GetCompositionWithMsMs(position, actualNoise, resolution, tuning);
            // The intermediate list is converted using the calculator's SdAbundanceData as the
            // abundance table.
            return this.ElementalCompositionResults(result, CompositionCalculator.SdAbundanceData);
        }

        /// <summary>
        /// Follows the same flow as Calculate but uses no MS/MS data. The single-scan
        /// GetElementalComposition overload calls this, and so does the MS/MS overload when its
        /// MS/MS scan is null.
        /// </summary>
        public ItemCollection<ElementalCompositionResult> CalculateComposition(double mass, double noise, SpectralDistanceTuningParameters tuning) {
            int position = this.Spectrum.PreferredMasses.Nearest(mass);

            if (position == -1) {
                return null;
            }

            double resolution = this.GetSearchResolution(position);
            double actualNoise = this.GetSearchNoise(position, noise);
            List<SpectralDistanceIntermediateResult> result = this.GetComposition(position, actualNoise, resolution, tuning);
            return this.ElementalCompositionResults(result, CompositionCalculator.SdAbundanceData);
        }

        #endregion Public Methods

        /// <summary>
        /// Returns the given resolution unchanged when it is positive. Otherwise it derives one
        /// from the tolerance as mass divided by the full tolerance width, which is twice the
        /// tolerance value. Example: mass 500 with 0.005 Amu gives 500 / 0.01 = 50000, and 5 Mmu is
        /// first scaled to 5 * 2 / 1000 = 0.01, giving the same 50000.
        /// </summary>
        private static double GetResolutionForSimulation(MassTolerance massTolerance, double mass, double resolution) {
            double returnValue = resolution;

            if (returnValue <= 0.0D) {
                if (massTolerance.Mode is ToleranceMode.Amu) {
                    returnValue = mass / (massTolerance.Value * 2);
                }
                else if (massTolerance.Mode is ToleranceMode.Mmu) {
                    returnValue = mass / (massTolerance.Value * 2 / 1000);
                }
                else {
                    // Any other mode uses a width that does not depend on mass: 1000000 / (2 ×
                    // value), so a value of 2.5 gives 200000.
                    returnValue = 1000000.0 / (massTolerance.Value * 2);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Scores candidates against the MS scan alone. A null Spectrum gives null and an empty
        /// slice gives an empty list; otherwise the result is the list the calculator holds after
        /// CalculateSpectralDistance.
        /// </summary>
        private List<SpectralDistanceIntermediateResult> GetComposition(int position, double noise, double resolution, SpectralDistanceTuningParameters tuning) {
            if (this.Spectrum is null) {
                return null;
            }

            double[] masses = this.Spectrum.PreferredMasses;
            double[] intensities = this.Spectrum.PreferredIntensities;
            double mass = masses[position];
            double intensity = intensities[position];

            // The slice covers the configured window below and above the peak mass. The offset it
            // reports is passed to the calculator together with the sliced arrays.
            ScanSlicer scanSlicer = new () { WindowAbove = this.IsotopeWindowAbove, WindowBelow = this.IsotopeWindowBelow };
            int slicedCount = scanSlicer.SliceScan(masses, intensities, mass, out double[] outputMasses, out double[] outputIntensities, out int offset);

            if (slicedCount > 0) {
                // The resolution is truncated when it is handed to the calculator, so 50000.7
                // becomes 50000.
                double resolutionForSimulation = SpectralDistanceCompositionCalculator.GetResolutionForSimulation(this.CompositionCalculator.MassTolerance, mass, resolution);
                this.CompositionCalculator.KeepBest = this.Parameters.KeepBest;
                this.CompositionCalculator.SdResolutionForSimulation = (int)resolutionForSimulation;
                // Pass through settings that will control performance when scanning.
                this.CompositionCalculator.PeakShapeCutoff = tuning.PeakShapeCutoff;
                this.CompositionCalculator.DynamicRangeLimit = tuning.DynamicRangeLimit;
                this.CompositionCalculator.PowerSeriesOptimization = tuning.PowerSeriesOptimization;
                this.CompositionCalculator.UseBufferPooling = tuning.UseBufferPooling;
                this.CompositionCalculator.UseParallelism = tuning.UseParallelism;
                // The worker queue size is only set when parallelism is on; when it is off, the
                // calculator keeps its earlier value.
                if (this.CompositionCalculator.UseParallelism) {
                    this.CompositionCalculator.WorkersToQueue = 12;
                }

                // set buffer mode based on settings
                switch (tuning.BufferingMode) {
                // Sorted and Unsorted both switch pipelining off and differ only in
                // FastCentroidMode. Pipelined switches pipelining on and leaves FastCentroidMode
                // as it was.
                case PatternBufferingMode.Sorted:
                    this.CompositionCalculator.Pipeline = false;
                    this.CompositionCalculator.FastCentroidMode = false;
                    break;
                case PatternBufferingMode.Unsorted:
                    this.CompositionCalculator.Pipeline = false;
                    this.CompositionCalculator.FastCentroidMode = true;
                    break;
                case PatternBufferingMode.Pipelined:
                    this.CompositionCalculator.Pipeline = true;
                    break;
                default:
                    // should never happen
                    break;
                }

                this.CompositionCalculator.BinDivisions = tuning.BinDivisions;
                // This call fills the SpectralDistanceResults returned below, so every setting
                // above must be applied before it runs.
                this.CompositionCalculator.CalculateSpectralDistance(mass, intensity, noise, outputMasses, outputIntensities, offset);


                if (tuning.ClearCaches) {
                    // Cache clearing is optional per tuning and runs only after the calculation
                    // has finished.
                    Simulation.ClearCaches();
                }
            }
            else {
                // When no peaks fall inside the window the result is an empty list, not null, so
                // the caller's conversion still runs.
                return new List<SpectralDistanceIntermediateResult>();
            }

            return this.CompositionCalculator.SpectralDistanceResults;
        }

        /// <summary>
        /// Configures the calculator exactly as GetComposition does, but also passes the MS/MS
        /// scan's masses, intensities and noises. This slice is taken without an offset.
        /// </summary>
        private List<SpectralDistanceIntermediateResult> GetCompositionWithMsMs(int position, double noise, double resolution, SpectralDistanceTuningParameters tuning) {
            if (this.Spectrum is null) {
                return null;
            }

            double[] masses = this.Spectrum.PreferredMasses;
            double[] intensities = this.Spectrum.PreferredIntensities;
            double[] massesMsMs = this.SpectrumMsMs.PreferredMasses;
            double[] intensitiesMsMs = this.SpectrumMsMs.PreferredIntensities;
            double[] noisesMsMs = this.SpectrumMsMs.PreferredNoises;
            double mass = masses[position];
            double intensity = intensities[position];

            ScanSlicer scanSlicer = new () { WindowAbove = this.IsotopeWindowAbove, WindowBelow = this.IsotopeWindowBelow };
            int slicedCount = scanSlicer.SliceScan(masses, intensities, mass, out double[] outputMasses, out double[] outputIntensities);

            if (slicedCount > 0) {
                double resolutionForSimulation = SpectralDistanceCompositionCalculator.GetResolutionForSimulation(this.CompositionCalculator.MassTolerance, mass, resolution);
                this.CompositionCalculator.KeepBest = this.Parameters.KeepBest;
                this.CompositionCalculator.SdResolutionForSimulation = (int)resolutionForSimulation;
                // Pass through settings that will control performance when scanning.
                this.CompositionCalculator.PeakShapeCutoff = tuning.PeakShapeCutoff;
                this.CompositionCalculator.DynamicRangeLimit = tuning.DynamicRangeLimit;
                this.CompositionCalculator.PowerSeriesOptimization = tuning.PowerSeriesOptimization;
                this.CompositionCalculator.UseBufferPooling = tuning.UseBufferPooling;
                this.CompositionCalculator.UseParallelism = tuning.UseParallelism;
                if (this.CompositionCalculator.UseParallelism) {
                    this.CompositionCalculator.WorkersToQueue = 12;
                }

                // set buffer mode based on settings
                switch (tuning.BufferingMode) {
                case PatternBufferingMode.Sorted:
                    this.CompositionCalculator.Pipeline = false;
                    this.CompositionCalculator.FastCentroidMode = false;
                    break;
                case PatternBufferingMode.Unsorted:
                    this.CompositionCalculator.Pipeline = false;
                    this.CompositionCalculator.FastCentroidMode = true;
                    break;
                case PatternBufferingMode.Pipelined:
                    this.CompositionCalculator.Pipeline = true;
                    break;
                default:
                    // should never happen
                    break;
                }

                this.CompositionCalculator.BinDivisions = tuning.BinDivisions;
                this.CompositionCalculator.CalculateSpectralDistance(mass, intensity, noise, outputMasses, outputIntensities, massesMsMs, intensitiesMsMs, noisesMsMs);


                if (tuning.ClearCaches) {
                    Simulation.ClearCaches();
                }
            }
            else {
                return new List<SpectralDistanceIntermediateResult>();
            }

            return this.CompositionCalculator.SpectralDistanceResults;
        }

        #region Private Methods

        /// <summary>
        /// The scan's own noise at the peak wins whenever the noise array reaches that position,
        /// even when that value is zero. The caller's noise is used only when the array is shorter.
        /// </summary>
        private double GetSearchNoise(int position, double noise) {
            double[] noises = this.Spectrum.PreferredNoises;
            double defaultValue = noise;

            if (position < noises.Length) {
                defaultValue = noises[position];
            }
            return defaultValue;
        }

        /// <summary>
        /// A resolution from the scan is used only when the array exists, covers the position and
        /// truncates to a positive integer. For example, 0.6 truncates to 0 and falls back to
        /// Parameters.Resolution.
        /// </summary>
        private double GetSearchResolution(int position) {
            double[] resolutions = this.Spectrum.PreferredResolutions;
            if (resolutions is not null && position < resolutions.Length) {
                int fromResolutions = (int)resolutions[position];
                if (fromResolutions > 0) {
                    return fromResolutions;
                }
            }
            return this.Parameters.Resolution;
        }

        #endregion Private Methods
    }
}
