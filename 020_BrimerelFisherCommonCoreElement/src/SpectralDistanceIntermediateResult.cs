/*
 * Holds one candidate formula from a spectral distance search together with its packet-by-packet
 * isotope comparison, and turns it into the public ElementalCompositionResult. ToCompositionResult
 * cleans the formula through ParseFormula and copies the scores and each SpecialPacket into the
 * result. It then re-simulates the stripped composition to get the simulated formula and converts
 * the MS/MS fragments. CalculateNormalizationFactor reduces the isotope pattern to one scale
 * factor between theoretical and measured intensities. It marks results with too few non-zero
 * measured packets with a spectral distance of 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.ElementalCompositionSearch;
using BrimerelFisher.CommonCore.Data.Interfaces;
using static BrimerelFisher.CommonCore.Data.Business.ElementalCompositionResult;

namespace BrimerelFisher.CommonCore.Element {
    /// <summary>
    /// The Intermediate result for SpectralDistance holder.
    /// </summary>
    /// <seealso cref="BrimerelFisher.CommonCore.Element.CompositionResult"/>
    public class SpectralDistanceIntermediateResult : CompositionResult
    {
        /// <summary>
        /// If fewer non-zero measured packets than this are present, CalculateNormalizationFactor
        /// gives up on the pattern.
        /// </summary>
        private const int MinNumberCommonPackets = 1;
        /// <summary>
        /// Holds the isotopic pattern
        /// </summary>
        private List<SpecialPacket> _isotopePattern;

        /// <summary>
        /// normalization factor
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public double NormalizationFactorTheoryAbsToTheoryPercent { get; set; }

        /// <summary>
        /// normalization factor: ratio theory/intensityMeasured
        /// </summary>
        public double NormalizationFactorTheoryAbsToMeasuredAbs { get; set; }

        /// <summary>
        /// Gets or sets the isotope pattern summary for this composition.
        /// </summary>
        /// <remarks>
        /// Useful for doing chiTheory statistics to determine a good threshold value.
        /// </remarks>
        public List<SpecialPacket> IsotopePattern
        {
            get {
                return this._isotopePattern;
            }

            set {
                this._isotopePattern = value;
            }
        }

        /// <summary>
        /// Gets or sets the stripped composition
        /// </summary>
        public string StrippedComposition { get; set; }

        /// <summary>
        /// Gets or sets the resolution used for this composition.
        /// </summary>
        public int Resolution { get; set; }

        /// <summary>
        /// Gets or sets the number of packets that are non zero in the spectrum.
        /// </summary>
        public int MeasuredNonZeroIntensityPackets { get; set; }

        /// <summary>
        /// Gets or sets the number of matched peaks
        /// </summary>
        public int MatchedPeaks { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SpectralDistanceIntermediateResult() {
            // Formula and StrippedComposition start empty rather than null, so ToCompositionResult
            // can pass Formula to ParseFormula on a fresh instance.
            this._isotopePattern = new List<SpecialPacket>(3);
            this.Formula = string.Empty;
            this.StrippedComposition = string.Empty;
        }

        /// <summary>
        /// Parses libchargeDistanceOpt formatted string into the correct format
        /// </summary>
        /// <param name="formula">The formula</param>
        /// <returns>The parsed string</returns>
        internal static string ParseFormula(string formula) {
            // Copies the formula into a buffer of the same length, which is enough because output
            // is never longer than input. Dots are dropped, and so are count digits that are
            // exactly '1', while text between '[' and ']' passes through unchanged. Example:
            // 'C6.H12.O1' becomes 'C6H12O' and '[13]C1' becomes '[13]C'.
            int formulaLength = formula.Length;
            char[] formulaBuffer = new char[formula.Length];
            char[] numberBuffer = new char[formulaLength];

            bool inBrackets = false;
            int outputIndex = 0;

            for (int formulaIndex = 0; formulaIndex < formula.Length; formulaIndex++) {
                char formulaChar = formula[formulaIndex];

                if (formulaChar == '[') {
                    inBrackets = true;
                }
                else if (formulaChar == ']') {
                    inBrackets = false;
                }

                if (inBrackets) {
                    // just pass anything through bracketed
                    formulaBuffer[outputIndex++] = formulaChar;
                }
                else {
                    // process dots, numbers, and everything else
                    if (formulaChar == '.') {
                        // get rid of the extra dot
                    }
                    else if (char.IsDigit(formulaChar)) {
                        // reformat the format
                        int numberBufferIndex = 0;

                        // Collects the whole run of digits and advances formulaIndex, so the outer
                        // loop resumes after the last digit. '10' is kept because only a lone '1'
                        // is dropped.
                        for (; ; ) {
                            numberBuffer[numberBufferIndex++] = formulaChar;
                            if (formulaIndex >= formulaLength - 1) {
                                break;
                            }
                            else {
                                formulaChar = formula[formulaIndex + 1];

                                if (!char.IsDigit(formulaChar)) {
                                    break;
                                }
                                else {
                                    formulaIndex++;
                                }
                            }
                        }

                        // only show the number if it is not '1'
                        if (numberBufferIndex != 1 || numberBuffer[0] != '1') {
                            // copy value to formatting buffer
                            for (int ii = 0; ii < numberBufferIndex; ii++) {
                                formulaBuffer[outputIndex++] = numberBuffer[ii];
                            }
                        }
                    }
                    else {
                        formulaBuffer[outputIndex++] = formulaChar;
                    }
                }
            }

            return new string(formulaBuffer, 0, outputIndex);
        }

        /// <summary>
        /// Null input gives null. Signal-to-noise is intensity divided by noise when noise is
        /// positive, otherwise the raw intensity; for example, intensity 500 with noise 0 gives
        /// 500.
        /// </summary>
        internal List<MsMsFragment> ConvertToMsMsFragments(List<MsMsFormula.FormulaOuts> fragments) {
            if (fragments is null) {
                return null;
            }

            List<MsMsFragment> returnFragments = new ();
            foreach (MsMsFormula.FormulaOuts formulaOut in fragments) {
                double signalToNoise;
                if (formulaOut.PeakInfo.Noise > 0) {
                    signalToNoise = formulaOut.PeakInfo.Intensity / formulaOut.PeakInfo.Noise;
                }
                else {
                    signalToNoise = formulaOut.PeakInfo.Intensity;
                }
                returnFragments.Add(new MsMsFragment(formulaOut.Mass, formulaOut.Formula, formulaOut.Error, formulaOut.PeakInfo.Intensity, signalToNoise));
            }
            return returnFragments;
        }
        /// <summary>
        /// Converts this into a CompositionResult.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <param name="convertDistanceToFit">
        /// The convert distance to fit.
        /// </param>
        /// <returns>
        /// The converted composition result.
        /// </returns>
        internal ElementalCompositionResult ToCompositionResult(ElementalCompositionParameters parameters, Func<double, double> convertDistanceToFit, IElementTable elementTable) {
            // The cleaned string feeds both the plain formula and its subscripted form, so the two
            // always agree.
            string formulaString = ParseFormula(Formula);
            ElementalCompositionResult composition = new(
                this.CombinedFit,
                this.DeltaMass,
                formulaString,
                Mass,
                this.MassDeviation(parameters.MassToleranceMode),
                PatternFit,
                RDBEquivalents,
                this.SpectralDistance,
                convertDistanceToFit(this.SpectralDistance),
                MatchedPeaks,
                MatchedWithNoPenalty,
                MeasuredNonZeroIntensityPackets,
                IsotopePattern.Count,
                FormulaFormat.ToStringWithSubscripts(formulaString));

            // Each packet of the isotope pattern is copied into the result in list order, keeping
            // its match mode and the index of its original peak.
            foreach (SpecialPacket packet in this.IsotopePattern) {
                composition.AddIsotope(packet.IntensityMeasured, packet.IntensityTheory, packet.MassMeasured,
                    packet.MassTheory, packet.Matched, packet.MatchMode, packet.OriginalPeakIndex);
            }

            // The stripped composition is re-simulated against the supplied element table. The
            // elements reported by that analysis give the formula as simulated, which can differ
            // from the cleaned formula above.
            FormulaStatistics formulaStats = new Simulation {
                AbundanceData = elementTable,
                FormulaToSimulate = this.StrippedComposition
            }.Analyze();
            composition.FormulaAsSimulated = FormulaFormat.ToStringWithSubscripts(formulaStats.Elements);
            // The remaining MS and MS/MS scores are copied across unchanged. Fragments are
            // converted last and stay null when there are none.
            composition.MsCoverage = MsCoverage;
            composition.MsMsCoverage = MsMsCoverage;
            composition.MsMsShiftMeasure = MsMsShiftMeasure;
            composition.MsMsMatchedPeaks = MsMsMatchedPeaks;
            composition.CombinedScore = CombinedScore;
            composition.PatternCoverage = PatternCoverage;
            composition.Rank = Rank;
            composition.MsMsMatchedFragments = ConvertToMsMsFragments(MsMsMatchedFragments);
            return composition;
        }

        /// <summary>
        /// Calculates normalization factor
        /// </summary>
        /// <param name="normalizationMode">Normalization mode for spectral distance calculations</param>
        public void CalculateNormalizationFactor(PatternNormalizationMode normalizationMode) {
            // Gathers sums and maxima over the isotope pattern in a single pass, then derives the
            // theory-to-measured factor according to the chosen mode.
            double crossCorrelationSum = 0.0;
            double theorStrongestSignalSum = 0.0;
            double intensityMeasuredSum = 0.0;
            double intensitySum = 0.0;
            double intensityMeasuredStrongestSignal = 0.0;
            double theorStrongestSignal = 0.0;

            // With too few non-zero measured packets, the spectral distance is forced to 100 and
            // the factor to 0, and no sums are computed.
            if (this.MeasuredNonZeroIntensityPackets < MinNumberCommonPackets) {
                this.SpectralDistance = 100.0;
                this.NormalizationFactorTheoryAbsToMeasuredAbs = 0.0;
                return;
            }

            foreach (var packet in this.IsotopePattern) {
                double intensityMeasured = packet.IntensityMeasured;
                double intensity = packet.IntensityTheory;

                // Do the calculations
                intensityMeasuredSum += intensityMeasured;
                intensitySum += intensity;
                // These two sums give Σ measured×theory and Σ theory², whose ratio is the
                // least-squares scale that fits the theoretical pattern to the measured one.
                crossCorrelationSum += intensityMeasured * intensity;
                theorStrongestSignalSum += intensity * intensity;

                // Both maxima start at 0, so negative or all-zero intensities leave them at 0.
                if (intensityMeasured > intensityMeasuredStrongestSignal) {
                    intensityMeasuredStrongestSignal = intensityMeasured;
                }

                if (intensity > theorStrongestSignal) {
                    theorStrongestSignal = intensity;
                }
            }

            // Example with theory 100 and 50 and measured 90 and 30: ByIntensityTheory gives (9000
            // + 1500) / (10000 + 2500) = 0.84, ByIntensityMeasured gives 120 / 150 = 0.8, and
            // ByMostAbundantIonTheory gives 90 / 100 = 0.9. Any other mode leaves the factor
            // unchanged.
            switch (normalizationMode) {
                case PatternNormalizationMode.ByIntensityTheory:
                    this.NormalizationFactorTheoryAbsToMeasuredAbs = crossCorrelationSum / theorStrongestSignalSum;
                    break;
                case PatternNormalizationMode.ByIntensityMeasured:
                    this.NormalizationFactorTheoryAbsToMeasuredAbs = intensityMeasuredSum / intensitySum;
                    break;
                case PatternNormalizationMode.ByMostAbundantIonTheory:
                    this.NormalizationFactorTheoryAbsToMeasuredAbs = intensityMeasuredStrongestSignal / theorStrongestSignal;
                    break;
            }
        }
    }
}
