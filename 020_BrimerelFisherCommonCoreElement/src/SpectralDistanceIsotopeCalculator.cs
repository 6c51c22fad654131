using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Calculates the spectral distance between simulated isotope patterns and measured centroids.
    /// </summary>
    public class SpectralDistanceIsotopeCalculator : IComparer<SimplePacket>
    {
        #region Private fields

        private readonly IElementTable _elementTableInUse;
        private readonly FormulaParser _localFormulaParser;
        private List<SimplePacket> _measuredCentroids = new List<SimplePacket>(10);
        private const int MinNumberCommonPackets = 1;

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// SpectralDistanceCalculator constructor
        /// </summary>
        /// <param name="elementLibrary">element library</param>
        public SpectralDistanceIsotopeCalculator(IElementTable elementLibrary)
        {
            if (elementLibrary is null)
            {
                throw new ArgumentNullException(nameof(elementLibrary));
            }

            _elementTableInUse = elementLibrary;
            _localFormulaParser = new FormulaParser(_elementTableInUse);
            PeakShapeCutoff = 1.0e-8;
            FastCentroidMode = false;
            DynamicRangeLimit = 1.0e9;
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Gets or sets a value indicating whether to use intensity errors in absolute units instead of relative in percent
        /// </summary>
        public bool AbsoluteIntensityErrors { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether intensities are used as weight function for intensity errors 
        /// </summary>
        public bool AbundanceWeightedIntensityError { private get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether intensities are used as weight function for mass errors
        /// </summary>
        public bool AbundanceWeightedMassError { get; set; }

        /// <summary>
        /// Gets or sets a BinDivisions property for number of intermediate bins to speed up peak shape calculation in this calculator
        /// </summary>
        public int BinDivisions { get; set; }

        /// <summary>
        /// Gets or sets a DynamicRangeLimit property for calculating isotopic distribution in this calculator
        /// </summary>
        public double DynamicRangeLimit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an ElementIsotopeCutoffTableOptimization property that improves performance at a slight cost of absolute abundance accuracy in this calculator
        /// </summary>
        public bool ElementIsotopeCutoffTableOptimization { get; set; }

        /// <summary>
        /// Gets or sets a value ExpectedIntensityErrorStddev property for indicating the expected intensity error
        /// </summary>
        public double ExpectedIntensityErrorStddev { get; set; }

        /// <summary>
        /// Gets or sets a value ExpectedPpmMassErrorStddev property for indicating the expected mass error in ppm
        /// </summary>
        public double ExpectedPpmMassErrorStddev { get; set; }

        /// <summary>
        /// Gets or sets a FastCentroidMode property for speeding up the simulations at some precision cost
        /// </summary>
        public bool FastCentroidMode { get; set; }

        /// <summary>
        /// Gets or sets the experimental intensity (counts at the top peak) to match the simulation
        /// </summary>
        public double InputIntensity { get; set; }

        /// <summary>
        /// Gets or sets the experimental mass (m/z value) to match the simulation
        /// </summary>
        public double InputMass { get; set; }

        /// <summary>
        /// Gets or sets a InputNoise property for level of experimental spectrum baseline noise
        /// </summary>
        public double InputNoise { get; set; }

        /// <summary>
        /// Gets or sets a IntensityThresholdPercentTheoryInternal property for intensity threshold percent in theory
        /// </summary>
        public double IntensityThresholdPercentTheoryInternal { get; set; }

        /// <summary>
        /// Gets a reference to experimental data for matching, curently implemented only as an array list
        /// </summary>
        public List<SimplePacket> MeasuredCentroids
        {
            get { return _measuredCentroids; }
            internal set { _measuredCentroids = value; }
        }

        /// <summary>
        /// Gets or sets a MissingPacketPenaltyMode property for designating the method used for penalizing missed packets.
        /// Each isotope pattern or theoretical packet is compared to experimental data.
        /// Missing packets represent a missed expectation of a “detection” at that packet’s position.
        /// </summary>
        public MissingPacketPenaltyMode MissingPacketPenaltyMode { get; set; }

        /// <summary>
        /// Gets or sets a <see cref="PatternNormalizationMode"/> property
        /// </summary>
        public PatternNormalizationMode NormalizationMode { get; set; }

        /// <summary>
        /// Gets or sets a PeakShapeCutoff property for relative intensity cutoff for the profile peak shape in the calculator
        /// </summary>
        public double PeakShapeCutoff { get; set; }

        /// <summary>
        /// Gets or sets a Pipeline property for use of the multiprocessor pipeline pattern for the calculator
        /// </summary>
        public bool Pipeline { get; set; }

        /// <summary>
        /// Gets or sets a PowerSeriesOptimization property for use of the power series optimization for the calculator
        /// </summary>
        public int PowerSeriesOptimization { get; set; }

        /// <summary>
        /// Gets or sets a absolute scale (histogram X dimension) for 0% fit - see fit calculation
        /// Has to be redefined if per isotope or other error model is changed
        /// </summary>
        public double Sd0PercentFitInStddev { get; set; }

        /// <summary>
        /// Gets or sets a absolute scale (histogram X dimension) for 100% fit
        /// Has to be redefined if per isotope or other error model is changed
        /// </summary>
        public double Sd100PercentFitInStddev { get; set; }

        /// <summary>
        /// Gets or sets a SetIsotopeConsolidation property for indicating whether to use Consolidate mode, or not for performing the calculator
        /// </summary>
        public IsotopeConsolidation SetIsotopeConsolidation { get; set; }

        /// <summary>
        /// Gets or sets a SimulationPeakShape property for indicating the peak shape type for simulation in the calculator
        /// </summary>
        public PeakShape SimulationPeakShape { get; set; }

        /// <summary>
        /// Gets or sets a UseBufferPooling property for use of the buffer pooling to speed up pattern creation for the calculator
        /// </summary>
        public bool UseBufferPooling { get; set; }

        /// <summary>
        /// Gets or sets 0%  fit limit - see fit calculation
        /// </summary>
        public double ZeroPercentFitInStddev { get; set; }

        #endregion Public properties

        #region Internal properties

        internal bool DynamicA0Recalibration { get; set; }
        internal int Resolution { get; set; }

        #endregion Internal properties

        #region Private properties

        private IElementTable ElementTableInUse => _elementTableInUse;

        #endregion Private properties

        #region Private methods

        /// <summary>
        /// Creates a simulator with the given configurations 
        /// </summary>
        public static Simulation CreateSimulator(CentroidAlgorithm centroidAlgorithm, double peakCharge, int resolutionForSimulation, PeakShape shape, IProfileCreator mode, double intensityThreshold, IElementTable abundanceData, int samplesPerPeak = 8)
        {
            // Truncates the charge toward zero for both signs, so 2.7 becomes 2 and -2.7 becomes
            // -2.
            int intChg = peakCharge < 0 ? -(int)(-peakCharge) : (int)(peakCharge);

            return new Simulation
            {
                ProfileCreator = mode,
                AbundanceData = abundanceData,
                CentroidAlgorithm = centroidAlgorithm,
                Charge = intChg,
                PeakShape = shape,
                ResolvingPower = resolutionForSimulation,
                SamplesPerPeak = samplesPerPeak,
                Style = Simulation.OutputStyle.Centroid,
                ExponentialScan = true,
                IntensityThresholdPercentTheoryInternal = intensityThreshold
            };
        }

        /// <summary>
        /// Gets max intensity in the array set
        /// </summary>
        /// <param name="simulationResults">Array of packets</param>
        /// <returns>Max intensity in the array</returns>
        public static double GetMaxIntensity(SimulationResult[] simulationResults)
        {
            // Starts at zero, so an empty array or all non-positive abundances return 0.
            double intensity = 0.0;
            foreach (SimulationResult isotope in simulationResults)
            {
                if (isotope.Abundance > intensity)
                {
                    intensity = isotope.Abundance;
                }
            }

            return intensity;
        }

        /// <summary>
        /// Converts distance metric to 0..100 fit (percent) according to absolute scale (expected histogram)
        /// </summary>
        /// <param name="distance">Distance metric</param>
        /// <param name="sd0PercentFitInStddev">SD distance for 0% fit</param>
        /// <param name="sd100PercentFitInStddev">SD distance for 100% fit</param>
        /// <returns>0..100 fit in</returns>
        public static double SdConvertDistanceToFit(double distance, double sd0PercentFitInStddev, double sd100PercentFitInStddev)
        {
            // Linear map from distance to percent: distance equal to Sd100PercentFitInStddev gives
            // 100, equal to Sd0PercentFitInStddev gives 0. Example: sd0 = 3, sd100 = 1, distance 2
            // gives (2 - 1) * 100 / 2 = 50. Equal sd0 and sd100 divide by zero.
            double fit = ((sd0PercentFitInStddev - sd100PercentFitInStddev) - (distance - sd100PercentFitInStddev)) * 100.0 / (sd0PercentFitInStddev - sd100PercentFitInStddev);

            // Distances outside the two scale points are clamped, so the result always lies in
            // 0..100.
            if (fit < 0.0)
            {
                fit = 0.0;
            }
            else if (fit > 100.0)
            {
                fit = 100.0;
            }

            return fit;
        }

        /// <summary>
        /// Creates, fills up, and evaluates the intermediate result object for each result
        /// </summary>
        /// <param name="simulation">Simulation object</param>
        /// <param name="result">Corresponding MAC results</param>
        /// <returns>Intermediate results</returns>
        public SpectralDistanceIntermediateResult CreateIntermediateResult(Simulation simulation, CompositionResult result)
        {
            SpectralDistanceIntermediateResult match = new()
            {
                StrippedComposition = StripFormula(result.Formula),
                Resolution = simulation.ResolvingPower,
            };
            result.CopyTo(match);

            ConfigureSimulator(simulation, match.StrippedComposition);
            match.IsotopePattern = CalculateIsotopePattern(simulation);

            // An empty simulated pattern leaves the distance and fit unset; matching and
            // normalisation would have nothing to work on.
            if (match.IsotopePattern.Count == 0)
            {
                return match;
            }

            // Matching must run before normalisation and scoring, because it sets
            // NormalizationFactorTheoryAbsToTheoryPercent and the measured values of each packet.
            FindMatchingPackets(match);

            double delta_amu;
            if (DynamicA0Recalibration)
            {
                // With recalibration the reported mass error is subtracted from every measured
                // mass, shifting the experiment back onto the theory.
                delta_amu = -result.DeltaMass;
            }
            else
            {
                delta_amu = 0.0;
            }

            match.CalculateNormalizationFactor(NormalizationMode);
            // The ion-statistic mode has its own scorer; CalculateSpectralDistanceIonStatistic
            // throws for any other mode, and CalculateSpectralDistance does not handle this one.
            if (MissingPacketPenaltyMode == MissingPacketPenaltyMode.PenaltyIonStatistic)
            {
                //pass original offset here, not the deltaMass, because we represent the experiment by the theory shape
                CalculateSpectralDistanceIonStatistic(match, null, delta_amu);
            }
            else
            {
                CalculateSpectralDistance(match, null, delta_amu);
            }

            // The fit is derived from the distance, so it must be computed after the distance is
            // set.
            match.SpectralFit = SdConvertDistanceToFit(match.SpectralDistance, Sd0PercentFitInStddev, Sd100PercentFitInStddev);

            return match;
        }

        /// <summary>
        /// Calculates SD metric for the current entry
        /// </summary>
        /// <param name="entry">The experimetn thing packet</param>
        /// <param name="spectrumDistanceDetails">Spectrum distance details object</param>
        /// <param name="offset">Offset amu if not 0.0</param>
        internal void CalculateSpectralDistance(SpectralDistanceIntermediateResult entry, SdSpectrumDistanceDetails? spectrumDistanceDetails, double offset)
        {
            double distance;
            double integralForContributions = 0.0;
            double newContribution;
            SpecialPacket dRow;
            int numberOfNonMatches = 0;
            double totalIntegral = 0.0;

            double totalWeightedDistances = 0.0;

            int numberTheoryPackets = entry.IsotopePattern.Count;
            int numberMeasuredPackets = MeasuredCentroids.Count;

            // walk both peak lists from the lowest to the highest mass
            for (int i = 0; i < numberTheoryPackets; i++)
            {
                dRow = entry.IsotopePattern[i];
                double theoMass = dRow.MassTheory;
                double theoAbs = dRow.IntensityTheory * entry.NormalizationFactorTheoryAbsToTheoryPercent;
                double massWeight = 1.0;
                double intWeight = 1.0;

                if (AbundanceWeightedMassError)
                {
                    massWeight = theoAbs / 100.0;
                }

                if (AbundanceWeightedIntensityError)
                {
                    intWeight = theoAbs / 100.0;
                }

                // Four sigma is the search radius: only a measured peak closer than four combined
                // sigmas can replace these defaults. The errors start at 2 so an unmatched packet
                // is always scored in penalty mode.
                double bestMassDistance = 4.0;
                double bestMatchMassError = 2;
                double bestMatchIntegralError = 2;
                // Before any match is found, the expected peak is placed this many sigmas away
                // from theory so the details show a plausible unsubstantiated position.
                double multiplierForSignalToNoise = GetMissedPacketPenalty(1.0, 100.0); // initial for unsubstantiated predictions
                double mass_of_peak_found = theoMass + (multiplierForSignalToNoise * ExpectedPpmMassErrorStddev) / 1e6 * theoMass;
                double integral_of_peak_found = AbsoluteIntensityErrors ? theoAbs + multiplierForSignalToNoise * ExpectedIntensityErrorStddev : theoAbs + multiplierForSignalToNoise * ExpectedIntensityErrorStddev * theoAbs / 100.0;
                double bestIntensity = 0.0;
                bool match = false;
                // Converts a measured intensity to theoretical percent units: measured times
                // (theory percent per theory unit) divided by (measured units per theory unit).
                double normalizationFactor = entry.NormalizationFactorTheoryAbsToTheoryPercent / entry.NormalizationFactorTheoryAbsToMeasuredAbs;
                bool absoluteErrors = AbsoluteIntensityErrors;
                // Turns a mass difference in amu into a count of sigmas. Example: theoMass 500 and
                // 2 ppm sigma give 1e6 / 1000 = 1000 per amu, so 0.002 amu is 2 sigma.
                double massDiffMul = 1e6 / (theoMass * ExpectedPpmMassErrorStddev); // take ppm to a multiplier
                int originalIndex = 0;
                for (int j = 0; j < numberMeasuredPackets; j++)
                {
                    SimplePacket r2 = MeasuredCentroids[j];

                    double massExp = r2.Mass + offset;

                    // diff for 1 ppm sigma
                    double massDiff = (theoMass - massExp) * massDiffMul;
                    // The measured centroids are treated as sorted by ascending mass: peaks more
                    // than 4 sigma below theory are skipped, and the first peak more than 4 sigma
                    // above ends the scan.
                    if (massDiff > 4)
                    {
                        continue;
                    }

                    if (massDiff < -4)
                    {
                        break;
                    }

                    double integralExp = r2.Intensity * normalizationFactor;

                    double integrationDiff;
                    if (absoluteErrors)
                    {
                        integrationDiff = theoAbs - integralExp;
                    }
                    else
                    {
                        // The relative error is a percent of the theory intensity; a theory
                        // intensity of zero would divide by zero.
                        integrationDiff = (theoAbs - integralExp) / theoAbs * 100.0;
                    }

                    integrationDiff = integrationDiff / ExpectedIntensityErrorStddev;

                    // diff for N sigma
                    double massIntensityDiff = Math.Sqrt((massDiff * massDiff) + (integrationDiff * integrationDiff)); // calculus standard

                    // Keeps the measured peak nearest in combined mass and intensity sigmas; on
                    // ties the earlier, lower-mass peak wins.
                    if (massIntensityDiff < bestMassDistance)
                    {
                        bestMassDistance = massIntensityDiff;
                        // store fraction values - they are ready for the next step 
                        bestMatchMassError = Math.Abs(massDiff);
                        bestMatchIntegralError = Math.Abs(integrationDiff);

                        // store actual values
                        mass_of_peak_found = massExp;
                        integral_of_peak_found = integralExp;

                        // store original data
                        bestIntensity = r2.Intensity;
                        originalIndex = r2.OriginalDataIndex;

                        match = true;
                    }
                }

                // A match counts as clean only if mass error, intensity error and combined
                // distance are all within one sigma; otherwise the packet is scored with the
                // penalty even though a peak was found.
                bool penaltyMode = bestMatchMassError > 1.0 || bestMatchIntegralError > 1.0 || bestMassDistance > 1.0;

                if (match)
                {
                    entry.MatchedPeaks++;
                    entry.IsotopePattern[i].Matched = true;
                    entry.IsotopePattern[i].OriginalPeakIndex = originalIndex;
                    entry.IsotopePattern[i].MatchMode = penaltyMode ? PacketMatchMode.Penalty : PacketMatchMode.LimitOk;
                }

                double multiplierForSignalToNoiseMass;
                double multiplierForSignalToNoiseIntegral;
                if (penaltyMode)
                {
                    // peak NOT found - penalty
                    double signalToNoiseTheoretical = dRow.IntensityTheory * entry.NormalizationFactorTheoryAbsToMeasuredAbs / InputNoise;

                    multiplierForSignalToNoiseMass = GetMissedPacketPenalty(bestMatchMassError, signalToNoiseTheoretical);
                    multiplierForSignalToNoiseIntegral = GetMissedPacketPenalty(bestMatchIntegralError, signalToNoiseTheoretical);
                    // A penalised packet reports no measured intensity in the details.
                    bestIntensity = 0.0;
                }
                else
                {
                    // peak found
                    multiplierForSignalToNoiseMass = bestMatchMassError;
                    multiplierForSignalToNoiseIntegral = bestMatchIntegralError;

                    // The counter holds packets matched within one sigma, not non-matches, and it
                    // decides below whether any distance is computed.
                    numberOfNonMatches++;
                }

                // Squared sigma errors, weighted per axis; the total distance is the root of their
                // sum over the root of the summed weights.
                newContribution = massWeight * multiplierForSignalToNoiseMass * multiplierForSignalToNoiseMass + intWeight * multiplierForSignalToNoiseIntegral * multiplierForSignalToNoiseIntegral;

                double intensityWeight = massWeight + intWeight;

                totalWeightedDistances += newContribution;
                totalIntegral += intensityWeight;

                if (spectrumDistanceDetails is not null)
                {
                    double sigmaIntensityAbsWeighted;
                    double sigmaMass;
                    double theoreticalIntAbs;
                    double sigmaIntensity;

                    // These are absolute, weighted values
                    theoreticalIntAbs = entry.IsotopePattern[i].IntensityTheory * entry.NormalizationFactorTheoryAbsToTheoryPercent;

                    spectrumDistanceDetails.PacketMatchMode(i, entry.IsotopePattern[i].MatchMode);
                    spectrumDistanceDetails.TheoreticalMass(i, theoMass);
                    spectrumDistanceDetails.Weight(i, theoreticalIntAbs);
                    spectrumDistanceDetails.OriginalDataIndex(i, entry.IsotopePattern[i].OriginalPeakIndex);

                    // Mass difference between theory and the found peak
                    distance = theoMass - mass_of_peak_found;
                    spectrumDistanceDetails.DeltaMass(i, distance);

                    // Intensity difference between the found peak and theory
                    distance = integral_of_peak_found - theoreticalIntAbs;
                    spectrumDistanceDetails.DeltaIntPercent(i, distance);

                    // Distance of the packet without weighting
                    distance = Math.Sqrt((multiplierForSignalToNoiseMass * multiplierForSignalToNoiseMass + multiplierForSignalToNoiseIntegral * multiplierForSignalToNoiseIntegral) / 2.0);
                    spectrumDistanceDetails.DistanceFullWeight(i, distance);

                    // 1 if the packet is missing (penalty), 0 if found
                    int mode = penaltyMode ? 1 : 0;
                    spectrumDistanceDetails.PacketMode(i, mode);

                    // Contribution percent to sum of all distances
                    distance = Math.Sqrt(newContribution);
                    // Raw square-root contributions are summed here and rescaled to percentages
                    // after the loop.
                    integralForContributions += distance;
                    spectrumDistanceDetails.ContributionPercent(i, distance);

                    // This part shows the "sigma of precision" for the packet inself
                    // Distance metric (sigma/peak width near expected value) for mass without weighting - n for expectation, not filtered p.d.f
                    sigmaMass = ExpectedPpmMassErrorStddev * theoMass / 1e6;

                    // Distance metric (sigma/peak width near expected value) for intensity without weighting - n for expectation, not filtered p.d.f
                    double errAbs;
                    if (absoluteErrors)
                    {
                        errAbs = ExpectedIntensityErrorStddev;
                    }
                    else
                    {
                        errAbs = (ExpectedIntensityErrorStddev * theoreticalIntAbs) / 100.0;
                    }

                    // Normalized intensity error to be in same units as measured intensity
                    sigmaIntensity = errAbs / entry.NormalizationFactorTheoryAbsToTheoryPercent;

                    // Intergrated total intensity
                    sigmaIntensityAbsWeighted = theoreticalIntAbs / entry.NormalizationFactorTheoryAbsToTheoryPercent;

                    MassIntensityBounds rect1 = MassIntensityBounds.FromCenterAndDeltas(entry.IsotopePattern[i].MassTheory,
                        sigmaIntensityAbsWeighted, sigmaMass, sigmaIntensity);

                    spectrumDistanceDetails.DistanceMass(i, multiplierForSignalToNoiseMass * massWeight);
                    spectrumDistanceDetails.DistanceIntensity(i, multiplierForSignalToNoiseIntegral * intWeight);
                    spectrumDistanceDetails.MeasuredIntAbs(i, bestIntensity);
                    spectrumDistanceDetails.ExpectationRect(i, rect1);
                }
            }

            // If no packet matched within one sigma, the distance is fixed at 1.0 regardless of
            // the accumulated errors.
            if (numberOfNonMatches >= 1)
            {
                double totalIntegralSqrt = Math.Sqrt(totalIntegral);
                distance = Math.Sqrt(totalWeightedDistances) / totalIntegralSqrt;
            }
            else
            {
                distance = 1.0;
            }

            if (spectrumDistanceDetails is not null)
            {
                spectrumDistanceDetails.OffsetAmu = offset;
                spectrumDistanceDetails.PatternDistance = distance;
                spectrumDistanceDetails.ThresholdTheoryPercent = IntensityThresholdPercentTheoryInternal;
                spectrumDistanceDetails.NormFactorMeasured = entry.NormalizationFactorTheoryAbsToMeasuredAbs;
                spectrumDistanceDetails.NormFactorTheory = entry.NormalizationFactorTheoryAbsToTheoryPercent;

                int iLoop = spectrumDistanceDetails.NumberPackets;
                // Rewrites each stored contribution as its share of the total, so the shares add
                // up to 100; skipped when all contributions are zero to avoid dividing by zero.
                if (integralForContributions > 0.0)
                {
                    for (int i = 0; i < iLoop; i++)
                    {
                        double share = spectrumDistanceDetails.ContributionPercent(i) * 100 / integralForContributions;
                        spectrumDistanceDetails.ContributionPercent(i, share);
                    }
                }

                spectrumDistanceDetails.MatchedWithNoPenalty = numberOfNonMatches;
            }

            // The contribution loop uses its own variable, so the distance written here is the
            // pattern distance.
            entry.SpectralDistance = distance;
            entry.MatchedWithNoPenalty = numberOfNonMatches;
        }

        internal void CalculateSpectralDistanceIonStatistic(SpectralDistanceIntermediateResult entry, SdSpectrumDistanceDetails? distanceDetails, double offset)
        {
            int indexInTheorValues;
            int numberFound = 0;
            double totalWeightedDistances = 0.0;
            double distance, normalizedIntensity;
            // total integral
            double newContribution, totalIntegral = 0.0;
            double integrationDiff;
            double massWeight = 1.0;
            double integrationWeight = 1.0;
            // The same percent-per-measured-unit ratio as in the general scorer, used here to
            // scale expected intensity errors.
            double normalizationFactor = entry.NormalizationFactorTheoryAbsToTheoryPercent / entry.NormalizationFactorTheoryAbsToMeasuredAbs;
            double contribThreshAbs;
            double totalContributions = 0.0;

            double mass_of_peak_found, expectedInt;
            double mass_error_threshold;

            if (MissingPacketPenaltyMode != MissingPacketPenaltyMode.PenaltyIonStatistic)
            {
                throw new ApplicationException("This function handles MissingPacketPenaltyMode.PenaltyIonStatistic only. All other modes must be hamdled in function CalculateSpectralDistance");
            }

            indexInTheorValues = 0;

            // Take the max theoretical value in the range. It is normalized to 100 percent at once below
            int maxTheoPacketIndex = -1;
            // Starts below any value, so any non-empty pattern yields an index; only an empty
            // pattern leaves it at -1.
            double maxTheoPacketIntensity = double.MinValue;
            for (int i = 0; i < entry.IsotopePattern.Count; i++)
            {
                if (entry.IsotopePattern[i].IntensityTheory > maxTheoPacketIntensity)
                {
                    maxTheoPacketIntensity = entry.IsotopePattern[i].IntensityTheory;
                    maxTheoPacketIndex = i;
                }
            }

            if (maxTheoPacketIndex < 0)
            {
                throw new ArgumentException("Theoretical pattern does not contain packets");
            }

            foreach (SpecialPacket dRow in entry.IsotopePattern)
            {
                // MassMeasured is zero for unmatched packets, so the offset alone is used as their
                // found mass in the details.
                mass_of_peak_found = dRow.MassMeasured + offset;

                {
                    // Intensities are rescaled so the most intense theoretical packet is 100
                    // before the ion-statistic error is estimated.
                    normalizedIntensity = dRow.IntensityTheory / maxTheoPacketIntensity * 100.0;

                    // Use normalized intensity here! Make sure you are using the right unit 
                    // of intensity! the result is in the same units as intensityOrNF
                    Tuple<double, double> dupA = GetExpectedIntensityError(normalizedIntensity, normalizationFactor, entry.Resolution);
                    expectedInt = dupA.Item1;
                    contribThreshAbs = dupA.Item2;
                    // One mass sigma in amu. Example: 500 amu at 2 ppm gives 0.001 amu.
                    mass_error_threshold = dRow.MassTheory / 1e6 * ExpectedPpmMassErrorStddev;
                }

                // obtaining the user-requested weights
                if (AbundanceWeightedMassError)
                {
                    massWeight = dRow.IntensityTheory * entry.NormalizationFactorTheoryAbsToTheoryPercent / 100.0;
                }

                if (AbundanceWeightedIntensityError)
                {
                    integrationWeight = dRow.IntensityTheory * entry.NormalizationFactorTheoryAbsToTheoryPercent / 100.0;
                }

                double massDiff;
                double massDistance, intensityDistance, intWeightedDistance;

                // Only a LimitOk packet adds to numberFound, but Outside and Low matches are still
                // scored with their real mass error.
                if (dRow.MatchMode == PacketMatchMode.LimitOk || dRow.MatchMode == PacketMatchMode.Outside || dRow.MatchMode == PacketMatchMode.Low)
                {
                    // peak found
                    massDiff = (dRow.MassTheory - mass_of_peak_found) / mass_error_threshold;
                    double denom = expectedInt;

                    if (dRow.MatchMode == PacketMatchMode.LimitOk)
                    {
                        integrationDiff = (dRow.IntensityTheory * entry.NormalizationFactorTheoryAbsToMeasuredAbs
                                        - dRow.IntensityMeasured) / denom;
                    }
                    else if (dRow.MatchMode == PacketMatchMode.Outside)
                    {
                        // An intensity above the upper limit is counted as exactly one sigma of
                        // intensity error.
                        integrationDiff = 1.0;
                    }
                    else
                    {
                        integrationDiff = (dRow.IntensityTheory * entry.NormalizationFactorTheoryAbsToMeasuredAbs - dRow.IntensityMeasured) / denom;
                    }

                    double massWeightedDistance = massWeight * massDiff * massDiff;
                    massDistance = massWeight * massDiff;
                    intWeightedDistance = integrationWeight * integrationDiff * integrationDiff;
                    intensityDistance = integrationWeight * integrationDiff;

                    // add the total contribution
                    newContribution = massWeightedDistance + intWeightedDistance;
                    totalWeightedDistances += newContribution;

                    totalIntegral = totalIntegral + massWeight + integrationWeight;
                    if (dRow.MatchMode == PacketMatchMode.LimitOk)
                    {
                        numberFound++;
                    }
                }
                else
                {   // peak not found
                    // For a missing packet both axes get the same error: the expected height
                    // divided by its expected error, so a tall missing peak costs more than one
                    // near noise.
                    double wlint = (integrationWeight + massWeight) / 2.0;

                    integrationDiff = dRow.IntensityTheory * entry.NormalizationFactorTheoryAbsToMeasuredAbs / expectedInt;
                    massDiff = integrationDiff;

                    massDistance = wlint * massDiff;
                    double massWeightedDistance = wlint * massDiff * massDiff;

                    intensityDistance = wlint * integrationDiff;
                    intWeightedDistance = wlint * integrationDiff * integrationDiff;

                    newContribution = massWeightedDistance + intWeightedDistance;
                    totalWeightedDistances += newContribution;

                    totalIntegral = totalIntegral + integrationWeight + massWeight;
                }

                if (distanceDetails is not null)
                {
                    // Max intensity internal values in counts
                    double maxIntensCounts = maxTheoPacketIntensity * entry.NormalizationFactorTheoryAbsToMeasuredAbs;

                    // Measured entry's intensity in percent
                    double measdIntPcnt = (dRow.IntensityMeasured / maxIntensCounts) * 100.0;

                    // Theoretical entry intensity in percent
                    double tvalsIntPcnt = dRow.IntensityTheory * entry.NormalizationFactorTheoryAbsToTheoryPercent;

                    distanceDetails.MeasuredIntAbs(indexInTheorValues, dRow.IntensityMeasured);
                    distanceDetails.PacketMatchMode(indexInTheorValues, dRow.MatchMode);
                    distanceDetails.TheoreticalMass(indexInTheorValues, dRow.MassTheory);
                    distanceDetails.Weight(indexInTheorValues, tvalsIntPcnt);

                    distance = dRow.MassTheory - mass_of_peak_found;
                    distanceDetails.DeltaMass(indexInTheorValues, distance);

                    // do not put weighted distance, in percent
                    if (AbsoluteIntensityErrors)
                    {
                        distance = tvalsIntPcnt - measdIntPcnt;
                    }
                    else
                    {
                        distance = (tvalsIntPcnt - measdIntPcnt) / tvalsIntPcnt * 100.0;
                    }

                    distanceDetails.DeltaIntPercent(indexInTheorValues, distance);
                    distance = Math.Sqrt((massDiff * massDiff + integrationDiff * integrationDiff) / 2);
                    distanceDetails.DistanceFullWeight(indexInTheorValues, distance);
                    int mode = dRow.MatchMode == PacketMatchMode.LimitOk ? 0 : 1;
                    distanceDetails.PacketMode(indexInTheorValues, mode);
                    distance = Math.Sqrt(newContribution);
                    totalContributions += distance;
                    distanceDetails.ContributionPercent(indexInTheorValues, distance);
                    distanceDetails.DistanceIntensity(indexInTheorValues, intensityDistance);
                    distanceDetails.DistanceMass(indexInTheorValues, massDistance);

                    // The expected peak height in measured units, used as the centre height of the
                    // rectangle and for expected signal to noise.
                    double threshWeight = normalizedIntensity / normalizationFactor;

                    MassIntensityBounds rect = MassIntensityBounds.FromCenterAndDeltas(dRow.MassTheory, threshWeight, mass_error_threshold, expectedInt);
                    distanceDetails.ExpectationRect(indexInTheorValues, rect);

                    double expectedSn;
                    // Zero or negative noise reports an expected signal to noise of 0 instead of
                    // dividing by it.
                    if (InputNoise <= 0.0)
                    {
                        expectedSn = 0.0;
                    }
                    else
                    {
                        expectedSn = threshWeight / InputNoise;
                    }
                    distanceDetails.SetExpectedSn(indexInTheorValues, expectedSn);
                    distanceDetails.IonStatisticalIntensityVariationAbs(indexInTheorValues, contribThreshAbs);
                    indexInTheorValues++;
                }
            }

            // SD is the average count of ion occupancy errors in stddev weighted by histsigma distribution 
            if (numberFound >= 1)
            {
                double a = Math.Sqrt(totalIntegral);
                distance = Math.Sqrt(totalWeightedDistances) / a;
            }
            else
            {
                distance = 1.0;
            }

            entry.SpectralDistance = distance;
            entry.MatchedWithNoPenalty = numberFound;
            // In this mode all three counters are derived from the LimitOk count.
            entry.MatchedPeaks = numberFound;
            entry.MatchedWithPenalty = entry.IsotopePattern.Count - numberFound;

            if (distanceDetails is not null)
            {
                distanceDetails.MatchedWithNoPenalty = numberFound;
                distanceDetails.OffsetAmu = offset;
                distanceDetails.PatternDistance = distance;
                distanceDetails.ThresholdTheoryPercent = IntensityThresholdPercentTheoryInternal;
                distanceDetails.NormFactorMeasured = entry.NormalizationFactorTheoryAbsToMeasuredAbs;
                distanceDetails.NormFactorTheory = entry.NormalizationFactorTheoryAbsToTheoryPercent;

                int iLoop = distanceDetails.NumberPackets;
                if (totalContributions > 0.0)
                {
                    for (int i = 0; i < iLoop; i++)
                    {
                        distance = distanceDetails.ContributionPercent(i) * 100 / totalContributions;
                        distanceDetails.ContributionPercent(i, distance);
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the statistical distance from a pattern given and list of known masses and intensities
        /// </summary>
        /// <param name="details">receives the per packet details</param>
        /// <param name="theoreticalMasses">m/z values</param>
        /// <param name="theoreticalIntensities">base peak relative intensities</param>
        internal SpectralDistanceIntermediateResult CompareTheoryWithMeasuredPattern(out SdSpectrumDistanceDetails details, double[] theoreticalMasses, double[] theoreticalIntensities)
        {
            SpectralDistanceIntermediateResult match = new()
            {
                StrippedComposition = "Formula",
                Resolution = Resolution,
            };

            // The theoretical pattern comes from the caller's arrays, not from a simulation, and
            // is cut at the same percent threshold.
            match.IsotopePattern = AddTheoreticalPattern(theoreticalMasses, theoreticalIntensities);

            if (match.IsotopePattern.Count == 0)
            {
                details = new SdSpectrumDistanceDetails(0);
                return match;
            }

            // Matching runs twice; the first call's results are overwritten, and
            // MeasuredNonZeroIntensityPackets is reset before the second.
            FindMatchingPackets(match);

            details = new SdSpectrumDistanceDetails(match.IsotopePattern.Count);
            match.MeasuredNonZeroIntensityPackets = 0;
            FindMatchingPackets(match);

            double delta_amu;
            if (DynamicA0Recalibration)
            {
                // Recalibration here uses the measured minus theoretical mass of the first packet;
                // an unmatched first packet has a measured mass of zero.
                delta_amu = -(match.IsotopePattern[0].MassMeasured - match.IsotopePattern[0].MassTheory);
            }
            else
            {
                delta_amu = 0.0;
            }

            match.CalculateNormalizationFactor(NormalizationMode);
            if (MissingPacketPenaltyMode == MissingPacketPenaltyMode.PenaltyIonStatistic)
            {
                //pass original offset here, not the deltaMass, because we represent the experiment by the theory shape
                CalculateSpectralDistanceIonStatistic(match, details, delta_amu);
            }
            else
            {
                CalculateSpectralDistance(match, details, delta_amu);
            }

            return match;
        }

        private static double GetMultiplierForSignalToNoise(double signalToNoiseRatio)
        {
            // Signal to noise below 10 gives 1, below 30 gives 2, and anything higher, including
            // infinity, gives 4.
            double multiplierForSignalToNoise = 4.0;

            if (signalToNoiseRatio < 10)
            {
                multiplierForSignalToNoise = 1.0;
            }
            else if (signalToNoiseRatio < 30)
            {
                multiplierForSignalToNoise = 2.0;
            }

            return multiplierForSignalToNoise;
        }

        /// <summary>
        /// Removes dots and bracketed isotope specifiers from an input string
        /// </summary>
        /// <param name="input">Initial string</param>
        /// <returns>String without dots and bracketed parts</returns>
        private static string RemoveDotsAndIsoSpecifier(string input)
        {
            // The output can only shrink, so a buffer of the input length is enough.
            char[] charArray = new char[input.Length];
            bool inBracket = false;
            int index = 0;
            foreach (char c in input)
            {
                // Brackets do not nest: the first ']' ends the skipped part, and the brackets
                // themselves are dropped.
                if (c == '[')
                {
                    inBracket = true;
                }
                else if (c == ']')
                {
                    inBracket = false;
                }
                else if (c != '.' && !inBracket)
                {
                    charArray[index++] = c;
                }
            }

            return new string(charArray, 0, index);
        }
        private List<SpecialPacket> AddTheoreticalPattern(double[] masses, double[] intensities)
        {
            double maxIntensity = 0.0;
            for (int i = 0; i < intensities.Length; i++)
            {
                if (intensities[i] > maxIntensity)
                {
                    maxIntensity = intensities[i];
                }
            }

            // Keeps packets at or above the threshold percent of the highest input intensity.
            // Example: a maximum of 200 and a threshold of 0.5 give a cutoff of 1.
            double intensityCutoff = (maxIntensity * IntensityThresholdPercentTheoryInternal) / 100;

            // Only a capacity hint; the list grows as needed.
            List<SpecialPacket> result = new(intensities.Length / 2);

            for (int j = 0; j < intensities.Length; j++)
            {
                if (intensities[j] >= intensityCutoff)
                {
                    result.Add(new SpecialPacket { MassTheory = masses[j], IntensityTheory = intensities[j] });
                }
            }

            return result;
        }

        /// <summary>
        /// Calculates simulations given the calculator parameters
        /// </summary>
        /// <param name="s">Simulation object</param>
        /// <returns>List of special packets</returns>
        private List<SpecialPacket> CalculateIsotopePattern(Simulation s)
        {
            // The simulation gets the same threshold as the cutoff applied below.
            s.IntensityThresholdPercentTheoryInternal = IntensityThresholdPercentTheoryInternal;
            SimulationResult[] results = s.Simulate();
            if (results is null)
            {
                return new List<SpecialPacket>();
            }

            double maxIntensity = GetMaxIntensity(results);
            double intensityCutoff = (maxIntensity * IntensityThresholdPercentTheoryInternal) / 100;

            // Counts the kept packets first so the list is allocated at its final size.
            int count = 0;
            foreach (SimulationResult r in results)
            {
                if (r.Abundance >= intensityCutoff)
                {
                    ++count;
                }
            }

            List<SpecialPacket> result = new(count);

            foreach (SimulationResult r in results)
            {
                if (r.Abundance >= intensityCutoff)
                {
                    result.Add(new SpecialPacket { MassTheory = r.Mass, IntensityTheory = r.Abundance });
                }
            }

            return result;
        }

        /// <summary>
        /// Applies a configuration to a simulation
        /// </summary>
        /// <param name="s">Simulator</param>
        /// <param name="formula">Formula with no charge and no adduct</param>
        private void ConfigureSimulator(Simulation s, string formula)
        {
            s.FastCentroidMode = FastCentroidMode;
            // Sorting before profiling is turned off only in fast centroid mode.
            s.SortBeforeProfile = !FastCentroidMode;

            s.PatternOptimizations.DynamicRangeLimit = DynamicRangeLimit;
            s.PeakShapeCutoff = PeakShapeCutoff;
            s.FormulaToSimulate = formula;
            s.ProfileGenerationPowerSeriesOptimization = PowerSeriesOptimization;
            s.UseBufferPooling = UseBufferPooling;
            s.PatternOptimizations.ElementIsotopeCutoffTableOptimization = ElementIsotopeCutoffTableOptimization;
            s.NoMixtureChecks = true;
            if (ElementIsotopeCutoffTableOptimization)
            {
                // The abundance count kept per element applies only when the cutoff table
                // optimisation is on.
                s.PatternOptimizations.ElementIsotopeCutoffKeepAbundances = 300;
            }

            // A power series setting of 0 or 1 turns the element optimisation off; any higher
            // setting uses 5.
            if (PowerSeriesOptimization > 1)
            {
                s.PatternOptimizations.ElementIsotopePowerSeriesOptimization = 5;
            }
            else
            {
                s.PatternOptimizations.ElementIsotopePowerSeriesOptimization = 0;
            }

            s.PipelinedMode = Pipeline;
            s.BinDivisions = BinDivisions;
        }

        /// <summary>
        /// Finds matching measured data packets to theorietical packets 
        /// </summary>
        /// <param name="entry">Intermediate result to fill</param>
        private void FindMatchingPackets(SpectralDistanceIntermediateResult entry)
        {
            // Must run first: it sets the theory-to-percent normalisation factor that the matchers
            // read.
            double reducedIntensity = FindTheoreticalPattern(entry);

            if (MissingPacketPenaltyMode == MissingPacketPenaltyMode.PenaltyIonStatistic)
            {
                FindMeasuredDataMatchingIsotopeIonStatistic(entry, reducedIntensity, false);
            }
            else
            {
                for (int i = 0; i < entry.IsotopePattern.Count; i++)
                {
                    SpecialPacket s = entry.IsotopePattern[i];
                    FindMeasuredDataMatchingIsotope(entry, s, reducedIntensity);
                }
            }
        }

        /// <summary>
        /// Compares theoretical packets to measured packets
        /// </summary>
        /// <param name="x">measured packet</param>
        /// <param name="y">theoretical packet</param>
        /// <returns>Integer of the comparison value</returns>
        public int Compare(SimplePacket x, SimplePacket y)
        {
            // A null on either side compares as equal rather than throwing.
            if (x is null || y is null) return 0;

            if (x.Mass > y.Mass)
            {
                return 1;
            }

            if (x.Mass < y.Mass)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Finds the particular isotope data packet that match a theory packet
        /// </summary>
        /// <param name="entry">MAC result entry</param>
        /// <param name="packet">Particular isotope packet</param>
        /// <param name="normFactorMeasuredAbsToTheoryPercent">Normalization factor, applicable to packet intensity of most intense normalized to value A0</param>
        private void FindMeasuredDataMatchingIsotope(SpectralDistanceIntermediateResult entry, SpecialPacket packet, double normFactorMeasuredAbsToTheoryPercent)
        {
            if (MissingPacketPenaltyMode == MissingPacketPenaltyMode.PenaltyIonStatistic)
            {
                throw new ApplicationException(
                    "MissingPacketPenaltyMode PenaltyIonStatistic must be handled in function FindMeasuredDataMatchingIsotopeIonStatistic");
            }

            // Find a closest matching pattern. 

            double m_sigma_ppm = 10.0;

            // The half-width of the search window is 10 times the 0%-fit limit times the mass
            // sigma, scaled by InputMass rather than by the packet's own mass.
            double massMeasuredDiffLowLimit = (m_sigma_ppm * ZeroPercentFitInStddev * ExpectedPpmMassErrorStddev * InputMass) / 1e6;

            double massMeasuredLow = packet.MassTheory - massMeasuredDiffLowLimit;
            double massMeasuredHigh = packet.MassTheory + massMeasuredDiffLowLimit;

            int bestMatchIndex = -1;
            // The start value is an upper bound on accepted distances, so a candidate at 1000
            // sigma or more is never chosen.
            double bestPackPenaltyPercent = 1000;

            int numberOfMeasuredPackets = MeasuredCentroids.Count;

            // "distance to mass diff PPM 1"
            double distanceLimitMass = ExpectedPpmMassErrorStddev * packet.MassTheory / 1e6;

            double internationalAbsIntensity;
            if (AbsoluteIntensityErrors)
            {
                internationalAbsIntensity = ExpectedIntensityErrorStddev;
            }
            else
            {
                internationalAbsIntensity = ExpectedIntensityErrorStddev * packet.IntensityTheory * entry.NormalizationFactorTheoryAbsToTheoryPercent / 100;
            }
            // Above 200 peaks a binary search jumps to the low edge of the window; this requires
            // MeasuredCentroids sorted by mass under Compare.
            if (numberOfMeasuredPackets > 200)
            {
                // Exp-data is large. Use search. Speeds up simulations, never affect the results.
                SimplePacket sPack = new SimplePacket { Mass = massMeasuredLow };
                int found = MeasuredCentroids.BinarySearch(sPack, this);

                // no exact match: take the insertion point
                if (found < 0)
                {
                    // The bitwise complement of a negative result is the index of the first
                    // element heavier than the search mass.
                    found = ~found;
                }

                // scan upwards from the start point
                for (int j = found; j < numberOfMeasuredPackets; j++)
                {
                    double massMeasured = MeasuredCentroids[j].Mass;

                    if (massMeasured < massMeasuredLow)
                    {
                        continue;
                    }

                    if (massMeasured > massMeasuredHigh)
                    {
                        break;
                    }

                    double intensityDiff = MeasuredCentroids[j].Intensity * normFactorMeasuredAbsToTheoryPercent - packet.IntensityTheory * entry.NormalizationFactorTheoryAbsToTheoryPercent;
                    double massDiff = massMeasured - packet.MassTheory;

                    intensityDiff = intensityDiff / internationalAbsIntensity;
                    massDiff = massDiff / distanceLimitMass;

                    double sumDistance = Math.Sqrt(intensityDiff * intensityDiff + massDiff * massDiff);

                    if (sumDistance < bestPackPenaltyPercent)
                    {
                        bestPackPenaltyPercent = sumDistance;
                        bestMatchIndex = j;
                    }
                }
            }
            else
            {
                // Data is small. Use linear search
                for (int j = 0, imax = numberOfMeasuredPackets; j < imax; j++)
                {
                    double massMeasured = MeasuredCentroids[j].Mass;

                    if (massMeasured < massMeasuredLow)
                    {
                        continue;
                    }

                    if (massMeasured > massMeasuredHigh)
                    {
                        break;
                    }

                    double intensityDiff = MeasuredCentroids[j].Intensity * normFactorMeasuredAbsToTheoryPercent
                        - packet.IntensityTheory * entry.NormalizationFactorTheoryAbsToTheoryPercent;
                    double massDiff = massMeasured - packet.MassTheory;

                    intensityDiff = intensityDiff / internationalAbsIntensity;
                    massDiff = massDiff / distanceLimitMass;

                    double sumDistance = Math.Sqrt(intensityDiff * intensityDiff + massDiff * massDiff);

                    if (sumDistance < bestPackPenaltyPercent)
                    {
                        bestPackPenaltyPercent = sumDistance;
                        bestMatchIndex = j;
                    }
                }
            }

            // peak found

            if (bestMatchIndex >= 0)
            {
                // Only the measured values are recorded here; the scorer rescans the centroids
                // itself.
                entry.MeasuredNonZeroIntensityPackets++;
                packet.IntensityMeasured = MeasuredCentroids[bestMatchIndex].Intensity;
                packet.MassMeasured = MeasuredCentroids[bestMatchIndex].Mass;
            }
        }

        /// <summary>
        /// Finds the measured packets matching each isotope, taking the noise into account
        /// through the ion statistic error model.
        /// </summary>
        /// <param name="entry">Match result</param>
        /// <param name="normFactMeasAbsToTheoryPcnt">Normalization factor</param>
        /// <param name="overrideTest">true to enable - testing only</param>
        private void FindMeasuredDataMatchingIsotopeIonStatistic(SpectralDistanceIntermediateResult entry, double normFactMeasAbsToTheoryPcnt, bool overrideTest)
        {
            if (!overrideTest && MissingPacketPenaltyMode != MissingPacketPenaltyMode.PenaltyIonStatistic)
            {
                throw new ApplicationException("This function handles MissingPacketPenaltyMode.PenaltyIonStatistic only. All other modes must be hamdled in function FindMeasuredDataMatchingIsotope");
            }

            // Find match point
            double maxTheoreticalIntensity = entry.IsotopePattern.Max(s => s.IntensityTheory);
            foreach (SpecialPacket isotope in entry.IsotopePattern)
            {
                // mass window
                double expMassError = ExpectedPpmMassErrorStddev * isotope.MassTheory / 1e6;
                double expMassLL = isotope.MassTheory - expMassError;
                double expMassHH = isotope.MassTheory + expMassError;

                // only the shape of the pattern matters here, so intensities are relative to the most intense packet
                double normIntensityTheoryPercent = (isotope.IntensityTheory / maxTheoreticalIntensity) * 100.0;

                Tuple<double, double> dupA = GetExpectedIntensityError(normIntensityTheoryPercent, normFactMeasAbsToTheoryPcnt, entry.Resolution);
                // in measured intensity
                double expIntensityError = dupA.Item1;

                // Linear approx works here well enough (split, +dInt, now -dInt)
                double expIntegralThreshD = normIntensityTheoryPercent / normFactMeasAbsToTheoryPcnt - dupA.Item1;
                double expIntegralThreshU = normIntensityTheoryPercent / normFactMeasAbsToTheoryPcnt + dupA.Item1;

                PacketMatchMode bestPackMatchMode = PacketMatchMode.Penalty;
                int bestMatchIndex = -1;
                double bestMatchDistance = double.MaxValue;

                int numberOfMeasuredPackets = MeasuredCentroids.Count;
                for (int j = 0; j < numberOfMeasuredPackets; j++)
                {
                    SimplePacket observed = MeasuredCentroids[j];
                    // MatchMode is overwritten for each candidate; the best mode is restored after
                    // the loop.
                    isotope.MatchMode = GetMatchMode(-entry.DeltaMass, observed, expMassLL, expMassHH, expIntegralThreshD, expIntegralThreshU);
                    // take the center
                    if (isotope.MatchMode == PacketMatchMode.LimitOk || isotope.MatchMode == PacketMatchMode.Outside || isotope.MatchMode == PacketMatchMode.Low)
                    {
                        // Take the best in histogram terms
                        // Best diff normalized to histogram sigma 
                        double diForMass = observed.Mass - isotope.MassTheory;
                        double diForInt = observed.Intensity
                            - isotope.IntensityTheory / entry.IsotopePattern[0].IntensityTheory / normFactMeasAbsToTheoryPcnt * 100.0;

                        // distance metrics here are n-sigma differences
                        double wdSection1 = diForMass / expMassError;
                        double wdSection2 = diForInt / expIntensityError;
                        double sum2 = wdSection1 * wdSection1 + wdSection2 * wdSection2;
                        if (sum2 < bestMatchDistance)
                        {
                            bestMatchDistance = sum2;
                            bestPackMatchMode = isotope.MatchMode;
                            bestMatchIndex = j;
                        }
                    }
                    else if (isotope.MatchMode == PacketMatchMode.NoisePeak || isotope.MatchMode == PacketMatchMode.Overflow || isotope.MatchMode == PacketMatchMode.Noise)
                    {
                        // Any peak above the mass window ends the scan, which relies on centroids
                        // sorted by ascending mass. The NoisePeak result from GetMatchMode is the
                        // one that applies.
                        break;
                    }
                }

                if (bestMatchIndex >= 0)
                {
                    isotope.MassMeasured = MeasuredCentroids[bestMatchIndex].Mass;
                    isotope.IntensityMeasured = MeasuredCentroids[bestMatchIndex].Intensity;
                    isotope.MatchMode = bestPackMatchMode;
                    entry.MeasuredNonZeroIntensityPackets++;
                }
                else
                {
                    // Unmatched packets are cleared so earlier values do not affect the scoring.
                    isotope.MassMeasured = 0.0;
                    isotope.IntensityMeasured = 0.0;
                    isotope.MatchMode = PacketMatchMode.Penalty;
                }
            }
        }

        /// <summary>
        /// Find the theoretical packet that matches the experimental whole form
        /// </summary>
        /// <param name="entry">MAC result</param>
        /// <returns>If the packet is found, return its relative intensity in percent</returns>
        private double FindTheoreticalPattern(SpectralDistanceIntermediateResult entry)
        {
            // Only packets within 10000 amu of InputMass can be chosen as the target.
            double minDistance = 10000;

            // normalized intensity in theoretical spectrum
            double maxInt = 0.0;
            double targetInt = 0.0;

            // find the packet closest to the input mass and the most intense packet
            foreach (SpecialPacket theory in entry.IsotopePattern)
            {
                double distance = Math.Abs(InputMass - (theory.MassTheory));
                double intensity = theory.IntensityTheory;
                if (distance < minDistance)
                {
                    minDistance = distance;
                    targetInt = intensity;
                }

                if (intensity > maxInt)
                {
                    maxInt = intensity;
                }
            }

            // A zero target intensity would make the normalisation meaningless, so it is reported
            // as an error.
            if (targetInt <= 0.0)
            {
                throw new InvalidOperationException(Properties.Resources.ZeroIntensityError);
            }

            // reducedIntensity = intensity normalized to top peak in theoretical pattern and to experimental top peak
            double reducedIntensity = (targetInt / maxInt) * 100.0 / InputIntensity;

            // Take the normalization factor for theoretical (normalized to top theory) relative (percent) AF to absolute abundance
            entry.NormalizationFactorTheoryAbsToTheoryPercent = 100.0 / maxInt;

            return reducedIntensity;
        }

        private Tuple<double, double> GetExpectedIntensityError(double intensityTheoryPercent, double normFactMeasAbsToTheoryPercent,
            int resolution)
        {
            // ASSUMPTION: normFact does not depend on intensity, but the point is not very important 

            // INITIAL SETTING X-axis UNITS: 1 is equal to 1 NSigma
            double stdevIntensity;
            double baseNoiseStatisticSigma = 0;
            if (AbsoluteIntensityErrors)
            {
                // The absolute error is a percent of the top-peak intensity; the relative error is
                // also scaled by the packet's percent height.
                stdevIntensity = InputIntensity * ExpectedIntensityErrorStddev / 100.0;
            }
            else
            {
                stdevIntensity = InputIntensity * intensityTheoryPercent / 100.0 * ExpectedIntensityErrorStddev / 100.0;
            }

            // Without positive noise, only the configured intensity error contributes.
            if (InputNoise > 0.0)
            {
                double baseNoiseCounts = InputIntensity / InputNoise;
                double anNoiseCounts = baseNoiseCounts * intensityTheoryPercent / 100.0;
                baseNoiseStatisticSigma = GetOneStdevIonStatisticError
                        (baseNoiseCounts,anNoiseCounts,
                        intensityTheoryPercent / normFactMeasAbsToTheoryPercent,resolution);
            }

            // Prediction for noise statistic
            double expectedIntensity = baseNoiseStatisticSigma * 3.0;

            return new Tuple<double, double>(stdevIntensity + expectedIntensity, expectedIntensity);
        }


        private PacketMatchMode GetMatchMode(double offsetAmu, SimplePacket simplePacket, double lowMassLimit, double highMassLimit, double lowAbsIntensityLimit,
            double highAbsIntensityLimit)
        {
            PacketMatchMode result;

            double massMatched;
            if (DynamicA0Recalibration)
            {
                massMatched = simplePacket.Mass + offsetAmu;
            }
            else
            {
                massMatched = simplePacket.Mass;
            }

            // Peaks below the window are not matches; peaks above it return NoisePeak, which ends
            // the caller's scan.
            if (massMatched < lowMassLimit)
            {
                result = PacketMatchMode.NoiseBase;
            }
            else if (massMatched >= lowMassLimit && massMatched <= highMassLimit)
            {
                if (simplePacket.Intensity < lowAbsIntensityLimit)
                {
                    result = PacketMatchMode.Low;
                }
                else if (simplePacket.Intensity >= lowAbsIntensityLimit && simplePacket.Intensity <= highAbsIntensityLimit)
                {
                    result = PacketMatchMode.LimitOk;
                }
                else
                {
                    result = PacketMatchMode.Outside;
                }
            }
            else
            {
                result = PacketMatchMode.NoisePeak;
            }

            return result;
        }

        private double GetMissedPacketPenalty(double calculatedSpectralDistance, double signalToNoise)
        {
            // Modes not listed, including PenaltyIonStatistic, give a penalty of 0.
            double result = 0.0;
            switch (MissingPacketPenaltyMode)
            {
                case MissingPacketPenaltyMode.PenaltyDistance:
                    result = calculatedSpectralDistance;
                    break;
                case MissingPacketPenaltyMode.Penalty1:
                    result = 1.0;
                    break;
                case MissingPacketPenaltyMode.Penalty2:
                    result = 2.0;
                    break;
                case MissingPacketPenaltyMode.Penalty3:
                    result = 4.0;
                    break;
                case MissingPacketPenaltyMode.PenaltyOne:
                    result = 1.0 * GetMultiplierForSignalToNoise(signalToNoise);
                    break;
            }

            return result;
        }

        private double GetOneStdevIonStatisticError(double signalToNoiseBase, double signalToNoiseAn, double intensity, int resolution)
        {
            // Signal to noise scaled according to the resolution
            double signalToNoiseBaseline = 6.0 * signalToNoiseBase * Math.Sqrt(60000.0 / resolution);
            double signalToNoisePeak = 6.0 * signalToNoiseAn * Math.Sqrt(60000.0 / resolution);

            // Relative ion statistic errors of baseline and peak
            double relErrorBase = Math.Sqrt(signalToNoiseBaseline) / signalToNoiseBaseline;
            double relErrorPeak = Math.Sqrt(signalToNoisePeak) / signalToNoisePeak;

            // Contributions are added using the square (Pythagorean) method
            double k30 = Math.Sqrt(relErrorBase * relErrorBase + relErrorPeak * relErrorPeak);

            // standard deviation of the ion absolute and proportional from the ion statistics
            double anContributionAbs = intensity * k30;
            return anContributionAbs;
        }

        private string StripFormula(string formula)
        {
            // Consolidate mode removes dots and all bracketed isotope labels as text; the other
            // path parses the formula and keeps only labels for isotopes that are not the table's
            // first.
            return SetIsotopeConsolidation == IsotopeConsolidation.Consolidate
                        ? RemoveDotsAndIsoSpecifier(formula)
                    : StripFormulaOriginal(formula);
        }

        private string StripFormulaOriginal(string formula)
        {
            // We only care if the formula contains brackets
            int formulaLength = formula.Length;
            bool hasBrackets = false;

            // So look for characters
            for (int i = 0; i < formulaLength; i++)
            {
                if (formula[i] == '[')
                {
                    hasBrackets = true;
                    break;
                }
            }

            if (!hasBrackets)
            {
                return formula;
            }

            StringBuilder result = new(100);
            ElementList? childlist = _localFormulaParser.DevelopElementStructuresFromString(formula);

            while (childlist is not null)
            {
                ElementIsotopes entableEntry = ElementTableInUse.FindIsotopes(childlist.IsotopeMnemonic);

                // The nominal mass is compared with the first weight rounded to an integer; a
                // match means the default isotope, so the bracket label is dropped.
                if (childlist.IsotopeNominalMass == (int)(entableEntry.Weights[0] + 0.5))
                {
                    _ = result.AppendFormat("{0}{1}", childlist.IsotopeMnemonic, childlist.Quantity);
                }
                else
                {
                    _ = result.AppendFormat("[{0}]{1}{2}", childlist.IsotopeNominalMass, childlist.IsotopeMnemonic, childlist.Quantity);
                }

                childlist = childlist.Next;
            }

            return result.ToString();
        }

        #endregion Private methods
    }
}
