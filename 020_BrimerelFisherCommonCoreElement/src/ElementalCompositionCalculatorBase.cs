/*
 * Shared machinery for the composition calculators. InitializeSearchParameters validates and
 * stores the parameters, then copies every setting and the enabled element isotopes into this
 * instance's Composition engine. Subclasses run searches on that engine and turn its raw rows into
 * ElementalCompositionResult collections through the two ElementalCompositionResults overloads.
 * The spectrum helpers read the scan's preferred mass, intensity, resolution and noise arrays.
 * They find the data point at or just below a requested mass and walk down from it to the lowest
 * peak of an isotope chain. Parameters must be initialized before results are built or the
 * monoisotopic search runs, since both read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.FilterEnums;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// ElementalCompositionCalculatorBase contains numerous functions that are used by all of Element calculator's
    /// </summary>
    internal class ElementalCompositionCalculatorBase
    {
        /// <summary>
        /// Created once and shared by every instance. InitializeSearchParameters uses it when no
        /// custom table is given and UseRepresentativeElements is false.
        /// </summary>
        [CoreDataElementAttribute(Ignore = true)]
        private static readonly IElementTable ProteinsTable = new ProteinElements();

        /// <summary>
        /// The other shared default, used when UseRepresentativeElements is true and no custom
        /// table is given.
        /// </summary>
        [CoreDataElementAttribute(Ignore = true)]
        private static readonly IElementTable RepresentativeTable = new RepresentativeElements();

        /// <summary>
        /// Each calculator instance owns its own engine, so settings applied by
        /// InitializeSearchParameters are not shared with other instances.
        /// </summary>
        private readonly Composition _compositionCalculator = new Composition();

        private Scan _spectrum;
        private Scan _spectrumMsMs;
        /// <summary>
        /// Stays null until InitializeSearchParameters runs. Result building and the monoisotopic
        /// search both dereference it.
        /// </summary>
        private ElementalCompositionParameters _parameters;

        protected Scan Spectrum
        {
            get { return _spectrum; }
            set { _spectrum = value; }
        }

        protected Scan SpectrumMsMs
        {
            get { return _spectrumMsMs; }
            set { _spectrumMsMs = value; }
        }

        /// <summary>
        /// Read-only to subclasses. The only assignment is in InitializeSearchParameters.
        /// </summary>
        protected ElementalCompositionParameters Parameters
        {
            get{return _parameters;}
        }

        /// <summary>
        /// The fundamental elemental composition calculator.
        /// </summary>
        protected internal Composition CompositionCalculator
        {
            get { return _compositionCalculator; }
        }
        
        protected void InitializeSearchParameters(ElementalCompositionParameters parameters, IElementTable customElementTable)
        {
            // Validation runs first, before any field or engine setting is changed.
            parameters.Validate();
            _parameters = parameters;
            // A caller-supplied table takes priority; otherwise the flag chooses between the two
            // shared defaults. The same table feeds the engine's abundance data and the isotope
            // lookups below, so both work from one element set.
            var elementTable = customElementTable ?? (parameters.UseRepresentativeElements ? RepresentativeTable : ProteinsTable);
            
            _compositionCalculator.Charge = _parameters.Charge;
            _compositionCalculator.KeepBest = _parameters.KeepBest;
            _compositionCalculator.MassTolerance.Value = _parameters.MassToleranceValue;
            _compositionCalculator.MassTolerance.Mode = _parameters.MassToleranceMode;
            _compositionCalculator.NitrogenRuleUsed = _parameters.NitrogenRule;
            _compositionCalculator.RDBLimits = new RDBLimit { RDBHigh = _parameters.MaxRdbLimit, RDBLow = _parameters.MinRdbLimit };
            _compositionCalculator.Sd0PercentFitInStddev = _parameters.ZeroFitExpectedError;
            _compositionCalculator.Sd100PercentFitInStddev = _parameters.HundredFitExpectedError;
            _compositionCalculator.SdAbsoluteIntensityErrors = _parameters.AbsoluteIntensityError;
            _compositionCalculator.SdAbundanceWeightedIntensityError = _parameters.WeightIntensityErrorByAbundance;
            _compositionCalculator.SdAbundanceWeightedMassError = _parameters.WeightMassErrorByAbundance;
            _compositionCalculator.SdAutomaticIntensityThreshold = _parameters.AutomaticIntensityThreshold;
            _compositionCalculator.AutomaticDynamicRange = _parameters.AutomaticDynamicRange;
            _compositionCalculator.SdCentroidAlgorithm = _parameters.CentroidAlgorithm;
            _compositionCalculator.SamplesPerPeak = _parameters.SamplesPerPeak;
            _compositionCalculator.SdExpectedIntensityErrorStddev = _parameters.ExpectedIntensityError;
            _compositionCalculator.SdExpectedMassErrorStddev = _parameters.ExpectedMassError;
            _compositionCalculator.SdIntensityThresholdPercentTheory = _parameters.IntensityThresholdPercentTheory;
            _compositionCalculator.SdMissingPacketPenaltyMode = _parameters.MissingPacketPenaltyMode;
            _compositionCalculator.SdNormalizationMode = _parameters.NormalizationMode;
            _compositionCalculator.SdResolutionForSimulation = _parameters.Resolution;
            // The list is cleared before the subset loop below adds this call's elements.
            _compositionCalculator.ClearIsotopeList();
            _compositionCalculator.SdAbundanceData = elementTable;
            _compositionCalculator.DynamicA0Recalibration = _parameters.DynamicA0Recalibration;
            _compositionCalculator.MsMsSignalToNoiseThreshold = _parameters.MsMsSignalToNoiseThreshold;
            _compositionCalculator.MsMsMassTolerance.Mode = _parameters.MsMsMassToleranceMode;
            _compositionCalculator.MsMsMassTolerance.Value = _parameters.MsMsMassToleranceValue;
            _compositionCalculator.SetIsotopeConsolidation = _parameters.SetIsotopeConsolidation;

            _compositionCalculator.SFitWeight = _parameters.SpectralFitWeight;
            _compositionCalculator.MsCoverageWeight = _parameters.MsCoverageWeight;
            _compositionCalculator.PatternCoverageWeight = _parameters.PatternCoverageWeight;
            _compositionCalculator.MsMsCoverageWeight = _parameters.MsMsCoverageWeight;
            _compositionCalculator.MsMsShiftMeasureWeight = _parameters.MsMsShiftMeasureWeight;
            _compositionCalculator.ReRankSpectralDistanceResults = _parameters.ReRankSpectralDistanceResults;

            _compositionCalculator.MsMsCharge = _parameters.MsMsCharge;
            _compositionCalculator.MsMsSFitCutoff = _parameters.MsMsSFitCutoff;

            var subset = _parameters.ElementsSubset;
            // A null subset adds no isotopes at all, and entries with InUse false are skipped.
            if (subset != null)
            {
                foreach (var item in subset)
                {
                    if (item.InUse)
                    {
                        // With UseRatio the bounds are passed through unchanged. Otherwise they
                        // are cast to int, dropping any fraction, so a Maximum of 2.7 becomes 2.
                        var isotope = item.UseRatio
                            ? Isotope.FromSymbol(elementTable, item.Sign, item.NominalMass, item.Minimum, item.Maximum)
                            : Isotope.FromSymbol(elementTable, item.Sign, item.NominalMass, (int) item.Minimum, (int) item.Maximum);
                        _compositionCalculator.AddIsotope(isotope);
                    }
                }
            }
        }

        /// <summary>
        /// Create the ElementalCompositionResult collection
        /// </summary>
        protected internal ItemCollection<ElementalCompositionResult> ElementalCompositionResults(LinkedList<CompositionResult> foundationResults)
        {
            var results = new ItemCollection<ElementalCompositionResult>();

            // A null list gives an empty collection, and rows without a Formula are dropped, so
            // the output can be shorter than the input.
            if (foundationResults != null)
            {
                foreach (var row in foundationResults)
                {
                    if (row.Formula != null)
                    {
                        // MassDeviation is expressed in the stored tolerance mode. Score converts
                        // SpectralDistance through the engine configured in
                        // InitializeSearchParameters, so that method must have run first.
                        var newResult = new ElementalCompositionResult
                        {
                            CombinedFit = row.CombinedFit,
                            DeltaMass = row.DeltaMass,
                            Formula = SpectralDistanceIntermediateResult.ParseFormula(row.Formula),
                            Mass = row.Mass,
                            MassDeviation = row.MassDeviation(_parameters.MassToleranceMode),
                            PatternFit = row.PatternFit,
                            RdbEquivalents = row.RDBEquivalents,
                            SpectralDistance = row.SpectralDistance,
                            Score = _compositionCalculator.SdConvertDistanceToFit(row.SpectralDistance)
                        };
                        // Set after the initializer because it formats the Formula that was just
                        // parsed.
                        newResult.Composition = FormulaFormat.ToStringWithSubscripts(newResult.Formula);
                        results.Add(newResult);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Create the ElementalCompositionResult collection
        /// </summary>
        protected internal ItemCollection<ElementalCompositionResult> ElementalCompositionResults(List<SpectralDistanceIntermediateResult> foundationResults, IElementTable elementTable)
        {
            var results = new ItemCollection<ElementalCompositionResult>();

            if (foundationResults != null)
            {
                foreach (var row in foundationResults)
                {
                    // Filters the same way as the other overload. Building each result is left to
                    // the row, which receives the stored parameters, the engine's distance-to-fit
                    // conversion as a delegate and the caller's table.
                    if (row.Formula != null)
                    {
                        results.Add(row.ToCompositionResult(_parameters, _compositionCalculator.SdConvertDistanceToFit, elementTable));
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Returns the spectra data point closest to the mass.  No interpolation is performed.
        /// </summary>
        internal FitPoint GetSpectraDataPointForMass(double mass, out int indexOfSpectraPoint)
        {
            var smallestDistance = Double.MaxValue;
            // Spectrum must be set before this is called.
            var masses = _spectrum.PreferredMasses;
            var intensities = _spectrum.PreferredIntensities;
            var resolutions = _spectrum.PreferredResolutions;
            var noises = _spectrum.PreferredNoises;
            var returnIndex = -1;

            // A missing mass array yields null with the index set to -1.
            if (masses == null)
            {
                indexOfSpectraPoint = returnIndex;
                return null;
            }

            // Assumes masses ascend. The loop keeps the last point at or below the target and
            // stops at the first point above it, so a closer point just above is never chosen.
            // Example: masses 100.0, 100.5, 101.0 and target 100.9 give index 1 (100.5), even
            // though 101.0 is nearer.
            for (var index = 0; index < masses.Length; index++)
            {
                var newDistance = Math.Abs(masses[index] - mass);
                // The <= on distance lets a later point with the same mass replace an earlier one.
                if (masses[index] <= mass && newDistance <= smallestDistance)
                {
                    returnIndex = index;
                    smallestDistance = newDistance;
                }
                else
                {
                    break;
                }
            }
            indexOfSpectraPoint = returnIndex;
            // An empty array, or a first mass already above the target, leaves the index at -1 and
            // returns null.
            if (returnIndex >= 0)
            {
                return CreateSpectrumPoint(masses, intensities, resolutions, noises, returnIndex);
            }
            return null;
        }

        internal static FitPoint CreateSpectrumPoint(double[] masses, double[] intensities, double[] resolutions, double[] noises, int returnIndex)
        {
            // The resolution and noise arrays may be shorter than the mass array; a missing entry
            // becomes 0, and resolution is truncated to an int. Masses and intensities are indexed
            // directly, so returnIndex must be valid for both arrays.
            var resolution = 0;
            if (returnIndex < resolutions.Length)
            {
                resolution = (int) resolutions[returnIndex];
            }

            var noise = 0.0;
            if (returnIndex < noises.Length)
            {
                noise = noises[returnIndex];
            }
            
            return new FitPoint
            {
                Mass = masses[returnIndex],
                Intensity = intensities[returnIndex],
                Resolution = resolution,
                Noise = noise
            };
        }

        /// <summary>
        /// Returns the lowest point of the chain of peaks spaced by the isotope spacing in front of the Mass,
        /// or the point matched for the Mass when there is no such peak.
        /// </summary>
        internal FitPoint GetMonoIsotopicMassSpectralPoint(double mass)
        {
            // Stays null when no spectrum is set or no point lies at or below the mass.
            FitPoint spectraPoint = null;

            var goodMono = -1;
            if (_spectrum != null)
            {
                var masses = _spectrum.PreferredMasses;
                var intensities = _spectrum.PreferredIntensities;
                var resolutions = _spectrum.PreferredResolutions;
                var noises = _spectrum.PreferredNoises;
                 
                var basePeak = Spectrum.PreferredBasePeakIntensity;

                // endIndex is the matched point, and the downward walk starts one index below it.
                // An index of -1 skips the walk entirely.
                spectraPoint = GetSpectraDataPointForMass(mass, out var endIndex);

                // Set the search thresholds
                var mzLowerThreshold = _parameters.AmuValue - _parameters.MonoIsotopicSearchMassThreshold;
                // Accepted gaps lie within AmuValue plus or minus MonoIsotopicSearchMassThreshold.
                // For example, 1.0 and 0.01 give a window of 0.99 to 1.01.
                var mzHigherThreshold = _parameters.AmuValue + _parameters.MonoIsotopicSearchMassThreshold;
                
                // This is going to walk through the spectrum data working down from the
                // matched point and if it is within the thresholds then it will use it
                // as its monoisotopic point, and will continue until it drops out of the range
                var compareMass = mass;
                for (var spectrumPointIndex = endIndex - 1; spectrumPointIndex >= 0; spectrumPointIndex--)
                {
                    var currentMass = masses[spectrumPointIndex];
                    // Intensity as a percentage of the preferred base peak. Points below the
                    // threshold are skipped without ending the walk and never move compareMass.
                    var currentPercentIntensity = intensities[spectrumPointIndex] / basePeak * 100.0;

                    // If this point is above the intensity threshold then keep going
                    if (currentPercentIntensity >= _parameters.MonoIsotopicSearchIntensityThreshold)
                    {
                        var research = compareMass - currentMass;

                        // If it falls between the boundaries then use this point as the last good point
                        if (research >= mzLowerThreshold && research <= mzHigherThreshold)
                        {
                            // Worked example with the 0.99 to 1.01 window, starting from mass
                            // 502.0. A peak at 501.003 (gap 0.997) is accepted, then 500.0 (gap
                            // 1.003) is accepted. Then 499.5 (gap 0.5) ends the walk, so the
                            // result is the point at 500.0.
                            goodMono = spectrumPointIndex;
                            compareMass = currentMass;
                        }
                        else
                        {
                            // otherwise break out of the loop, we have found our last good point
                            break;
                        }
                    }
                }
                // Without any accepted peak, the matched point from GetSpectraDataPointForMass is
                // returned unchanged.
                if (goodMono >= 0)
                {
                    spectraPoint = CreateSpectrumPoint(masses, intensities, resolutions, noises, goodMono);
                }
            }
            return spectraPoint;
        }
    }
    
}
