/*
 * Finds elemental compositions by spectral fit. For a requested mass, the calculator finds the
 * monoisotopic spectral point and gathers the centroids in a mass window around it. It passes that
 * point's mass, intensity and noise, with those centroids, to the composition calculator's
 * spectral distance routine. When the point has no positive resolution, one is derived from the
 * mass tolerance settings first. Results are converted only when the spectral distance call
 * reports success; otherwise the caller gets an empty collection.
 */
using System;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.Element
{
    internal class SpectralFitCompositionCalculator : ElementalCompositionCalculator
    {
        /// <summary>
        /// Returns the centroids whose mass lies in [point.Mass - low limit, point.Mass + high
        /// limit], both ends inclusive. For example, a point at 500.0 with limits 1 and 4 gives
        /// 499.0 to 504.0. The collection is empty when no monoisotopic point is found.
        /// </summary>
        private ItemCollection<FitPoint> GetCentroidDataForSpectralFit(double mass)
        {
            var centroidData = new ItemCollection<FitPoint>();

            FitPoint spectrumPoint = GetMonoIsotopicMassSpectralPoint(mass);

            if (spectrumPoint != null)
            {
                double lowerBound = spectrumPoint.Mass - Parameters.MonoIsotopicMassPacketLowLimit;
                double upperBound = spectrumPoint.Mass + Parameters.MonoIsotopicMassPacketHighLimit;

                double[] masses = Spectrum.PreferredMasses;
                double[] intensities = Spectrum.PreferredIntensities;
                double[] resolutions = Spectrum.PreferredResolutions;
                double[] noises = Spectrum.PreferredNoises;

                int noOfCentroids = masses.Length;

                // The break at the first mass above the window relies on PreferredMasses being in
                // ascending order.
                for (int i = 0; i < noOfCentroids; i++)
                {
                    if (masses[i] >= lowerBound)
                    {
                        if (masses[i] > upperBound)
                        {
                            break;
                        }

                        // CreateSpectrumPoint reads index i from all four arrays, so they must be
                        // parallel to masses.
                        centroidData.Add(CreateSpectrumPoint(masses, intensities, resolutions, noises, i));
                    }
                }
            }

            return centroidData;
        }

        /// <summary>
        /// Derives resolution as mass divided by the full tolerance width, which is twice the
        /// tolerance value. A positive resolution, or a mode not listed, returns the input
        /// unchanged.
        /// </summary>
        private double GetResolutionForSpectralDistance(int currentResolution, double mass)
        {
            double newResolution = currentResolution;

            if (currentResolution <= 0)
            {
                switch (Parameters.MassToleranceMode)
                {
                    // Amu: mass 500 with tolerance 0.01 gives 500 / 0.02 = 25000.
                    case ToleranceMode.Amu:
                        newResolution = mass / (Parameters.MassToleranceValue * 2.0);
                        break;
                    // Mmu converts to amu first: tolerance 5 gives 0.01 amu, so mass 500 gives
                    // 50000.
                    case ToleranceMode.Mmu:
                        newResolution = mass / (Parameters.MassToleranceValue * 2.0 / 1000);
                        break;
                    // Ppm does not depend on mass: tolerance 2 gives 1000000 / 4 = 250000.
                    case ToleranceMode.Ppm:
                        newResolution = 1000000 / (Parameters.MassToleranceValue * 2.0);
                        break;
                }
            }

            return newResolution;
        }

        /// <summary>
        /// Initializes a new instance of the SpectralFitCompositionCalculator class.
        /// </summary>
        /// <param name="spectrumData">Spectrum extension of Scan class, which contains ms, ms2 ... or emsn scans in a single collection</param>
        /// <param name="searchParameters">Contains parameters used for computing output i.e. search results list</param>
        /// <param name="customElementTable">Custom Element List. If set to null, default Composition Calculator Element list is used</param>
        internal SpectralFitCompositionCalculator(Scan spectrumData, ElementalCompositionParameters searchParameters,
                                                  IElementTable customElementTable)
        {
            InitializeSearchParameters(searchParameters, customElementTable);

            Spectrum = spectrumData;
        }

        /// <summary>
        /// Also stores an MS/MS scan in SpectrumMsMs alongside the main spectrum.
        /// </summary>
        internal SpectralFitCompositionCalculator(Scan spectrumData, Scan spectrumMsMsData, ElementalCompositionParameters searchParameters,
                                          IElementTable customElementTable)
        {
            InitializeSearchParameters(searchParameters, customElementTable);

            Spectrum = spectrumData;
            SpectrumMsMs = spectrumMsMsData;
        }

        /// <summary>
        /// Proceeds only when mass exactly equals a value in PreferredMasses. A mass that differs
        /// by rounding returns an empty collection.
        /// </summary>
        internal override ItemCollection<ElementalCompositionResult> CalculateCompositionForMass(double mass)
        {
            bool IsInSpectralDataRange = false;
            ItemCollection<ElementalCompositionResult> compositionResults = new ItemCollection<ElementalCompositionResult>();

            foreach (double item in Spectrum.PreferredMasses)
            {
                if (item == mass)
                {
                    IsInSpectralDataRange = true;
                    break;
                }
            }

            if (IsInSpectralDataRange)
            {
                compositionResults = GetSpectralFitResults(mass);
            }

            return compositionResults;
        }

        private ItemCollection<ElementalCompositionResult> GetSpectralFitResults(double massSpectrum)
        {
            var results = new ItemCollection<ElementalCompositionResult>();

            FitPoint spectrumPoint = GetMonoIsotopicMassSpectralPoint(massSpectrum);

            if (spectrumPoint != null)
            {
                // The window is centred on the monoisotopic point's own mass, so the lookup
                // repeats inside GetCentroidDataForSpectralFit.
                var centroidData = GetCentroidDataForSpectralFit(spectrumPoint.Mass);

                double spdmass = spectrumPoint.Mass;
                double spdintensity = spectrumPoint.Intensity;
                double spdnoise = spectrumPoint.Noise;
                double[] masses;
                double[] intensities;

                // With no centroids in the window, the whole spectrum is passed instead.
                if (centroidData.Count == 0)
                {
                    masses = Spectrum.PreferredMasses;
                    intensities = Spectrum.PreferredIntensities;
                }
                else
                {
                    // Copies the window into new parallel arrays, keeping collection order.
                    masses = new double[centroidData.Count];
                    intensities = new double[centroidData.Count];
                    int i = 0;
                    foreach (FitPoint item in centroidData)
                    {
                        masses[i] = item.Mass;
                        intensities[i] = item.Intensity;
                        i++;
                    }
                }

                var spdresolution = GetResolutionForSpectralDistance(spectrumPoint.Resolution, spectrumPoint.Mass);

                // Assigned on the shared CompositionCalculator before CalculateSpectralDistance so
                // the value is in place for that call. Convert.ToInt32 rounds to nearest. A value
                // outside Int32 range, such as the infinity from a zero tolerance, throws
                // OverflowException.
                CompositionCalculator.SdResolutionForSimulation = Convert.ToInt32(spdresolution);

                if (CompositionCalculator.CalculateSpectralDistance(spdmass, spdintensity, spdnoise, masses, intensities, 0))
                {
                    // ResultList is read only after a successful calculation.
                    results = ElementalCompositionResults(CompositionCalculator.ResultList);
                }
            }

            return results;
        }

        /// <summary>
        /// Returns a collection of ElementalCompositionResults for the BasePeak.
        /// </summary>
        /// <returns>The collection of ElementalCompositionResults for the base peak.</returns>
        internal override ItemCollection<ElementalCompositionResult> CalculateCompositionForBasePeak()
        {
            ItemCollection<ElementalCompositionResult> compositionResults = new ItemCollection<ElementalCompositionResult>();
            // Unlike CalculateCompositionForMass, this path checks for null and does not require
            // an exact match against PreferredMasses.
            if (Spectrum != null && Parameters != null)
            {
                compositionResults = GetSpectralFitResults(Spectrum.PreferredBasePeakMass);
            }

            return compositionResults;
        }
    }
}
