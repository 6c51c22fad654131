using Welveza;
using Welveza.MassSpectrometry;
using Accord.Math;
using Accord.Statistics.Models.Regression.Fitting;
using System;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;

namespace Welveza.SpectralProcessing.IsotopicValidation
{
    /// <summary>
    /// Validator that uses isotopic distribution bins to handle shifts in peaks.
    /// The shifts are chosen using non-negative least squares (NNLS).
    /// </summary>
    public class ShiftsIsotopicDistributionValidator : IsotopicDistributionQualityValidator, IIsotopicDistributionQualityValidator
    {
        /// <summary>
        /// Number of bins the theoretical pattern may move toward lower m/z; also the count of
        /// padded bins added before the first theoretical peak.
        /// </summary>
        private int _negativeShifts;
        /// <summary>
        /// Number of bins the pattern may move toward higher m/z; also the count of padded bins
        /// added after the last theoretical peak.
        /// </summary>
        private int _positiveShifts;
        private bool _onlyAllowOneSignShifts;

        /// <summary>
        /// Primary constructor for ShiftsIsotopicDistributionValidator which sets up
        /// shift allowances.
        /// </summary>
        /// <param name="parameters">Validation parameters including error tolerances and 
        /// fit score thresholds.</param>
        /// <param name="negativeShifts">The number of negative bins that the original
        /// isotopic distribution can be shifted.</param>
        /// <param name="positiveShifts">The number of positive bins that the original
        /// isotopic distribution can be shifted.</param>
        /// <param name="onlyAllowOneSignShifts">If true, only allows shifts in one
        /// direction by selecting the bins with the greater cumulative abundance.</param>
        public ShiftsIsotopicDistributionValidator(IsotopicValidationParameters parameters,
            int negativeShifts, int positiveShifts, bool onlyAllowOneSignShifts = false) : base(parameters)
        {
            _negativeShifts = negativeShifts;
            _positiveShifts = positiveShifts;
            _onlyAllowOneSignShifts = onlyAllowOneSignShifts;
        }

        /// <summary>
        /// The result of an ShiftsIsotopicDistributionValidator validation.
        /// </summary>
        public class IsotopicValidationResult : IIsotopicValidationResult
        {
            /// <summary>
            /// Scores and window data are read from and written to this wrapped result, so setting
            /// a score here changes the original result too.
            /// </summary>
            private IIsotopicValidationResult _original;

            /// <summary>
            /// Constructor which wraps another isotopic validation result,
            /// but also includes additional isotopic distributions and shift information.
            /// </summary>
            /// <param name="original">Original isotopic validation result.</param>
            /// <param name="shiftDistribution">Distribution with shifts applied.</param>
            /// <param name="shifts">Shifts applied, index of each bin which scales the amount of shift.</param>
            /// <param name="nonShiftedDistribution">Distribution with expanded bins, but no shifts.
            /// (e.g. the original theoretical isotopic distribution)</param>
            public IsotopicValidationResult(IIsotopicValidationResult original,
                IChargedIsotopicDistribution shiftDistribution,
                IList<int> shifts,
                IChargedIsotopicDistribution nonShiftedDistribution)
            {
                _original = original;
                ShiftDistribution = shiftDistribution;
                Shifts = shifts;
                NonShiftedDistribution = nonShiftedDistribution;
            }

            /// <summary>
            /// Distribution with shifts applied.
            /// </summary>
            public IChargedIsotopicDistribution ShiftDistribution { get; private set; }

            /// <summary>
            /// Index of each bin which scales the amount of shift.
            /// </summary>
            public IList<int> Shifts { get; private set; }

            /// <summary>
            /// Distribution with expanded bins, but no shifts.
            /// (e.g. the original theoretical isotopic distribution)
            /// </summary>
            public IChargedIsotopicDistribution NonShiftedDistribution { get; private set; }

            public double AverageMzError
            {
                get
                {
                    return _original.AverageMzError;
                }
            }

            public double FitScalar
            {
                get
                {
                    return _original.FitScalar;
                }
            }

            public double FitScore
            {
                get
                {
                    return _original.FitScore;
                }
                set
                {
                    _original.FitScore = value;
                }
            }

            public double FitScoreMz
            {
                get
                {
                    return _original.FitScoreMz;
                }
                set
                {
                    _original.FitScoreMz = value;
                }
            }

            public double FitScoreSignal
            {
                get
                {
                    return _original.FitScoreSignal;
                }
                set
                {
                    _original.FitScoreSignal = value;
                }
            }

            public double ScoreEnvelope
            {
                get
                {
                    return _original.ScoreEnvelope;
                }
                set
                {
                    _original.ScoreEnvelope = value;
                }
            }

            public double AggregateScoreEnvelope
            {
                get
                {
                    return _original.AggregateScoreEnvelope;
                }
                set
                {
                    _original.AggregateScoreEnvelope = value;
                }
            }

            public IList<double> FragmentProbability
            {
                get
                {
                    return _original.FragmentProbability;
                }
                set
                {
                    _original.FragmentProbability = value;
                }
            }

            public string FragmentProbabilityDisplay
            {
                get
                {
                    return _original.FragmentProbabilityDisplay;
                }
                set
                {
                    _original.FragmentProbabilityDisplay = value;
                }
            }

            public bool IsFragment
            {
                get { return _original.IsFragment; }
            }

            public double LScore
            {
                get
                {
                    return _original.LScore;
                }
                set
                {
                    _original.LScore = value;
                }
            }

            public int MostIntenseExperimentalIndex
            {
                get { return _original.MostIntenseExperimentalIndex; }
            }

            public double Noise
            {
                get { return _original.Noise; }
            }

            public double SignaltoNoise
            {
                get { return _original.SignaltoNoise; }
            }

            public int SpectrumWindowStartIndex
            {
                get { return _original.SpectrumWindowStartIndex; }
            }

            public double SumIntensity
            {
                get { return _original.SumIntensity; }
            }

            public IChargedIsotopicDistribution TheoreticalChargedIsotopicDistribution
            {
                get { return _original.TheoreticalChargedIsotopicDistribution; }
            }

            public IMzIntensityData WindowExperimentalPeaks
            {
                get { return _original.WindowExperimentalPeaks; }
            }

            public IMzIntensityData WindowExprimentalFitPeaks
            {
                get { return _original.WindowExprimentalFitPeaks; }
            }

            public IMzIntensityData WindowTheoreticalPeaks1
            {
                get { return _original.WindowTheoreticalPeaks1; }
            }

            public IMzIntensityData WindowTheoreticalPeaks2
            {
                get { return _original.WindowTheoreticalPeaks2; }
            }

            public IMzIntensityData WindowTheoreticalPeaksSum
            {
                get { return _original.WindowTheoreticalPeaksSum; }
            }
        }

        /// <summary>
        /// Validate a theoretical isotopic distribution against an experimental spectrum
        /// using the specified shift allowances in the constructor.
        /// </summary>
        /// <param name="spectrum">Spectrum to search for the theoretical isotopic distribution (as either largest abundance
        /// peaks or as a fragment score).</param>
        /// <param name="theoreticalDistribution">Isotopic distribution to validate.</param>
        /// <param name="spectrumStartIndex">Index to start searching for the theoretical distribution
        /// within the spectrum.</param>
        /// <returns>Isotopic validation result with shfited distribution and shift information.</returns>
        public ShiftsIsotopicDistributionValidator.IsotopicValidationResult Validate(ICentroidSpectrumFullData spectrum,
            IChargedIsotopicDistribution theoreticalDistribution, int spectrumStartIndex = 0)
        {
            double[] mzs = theoreticalDistribution.GetMz();
            double[] intensities = theoreticalDistribution.GetIntensity();
            // One row per allowed shift, from the largest negative shift through zero to the
            // largest positive shift; row index j stands for shift j - _negativeShifts.
            double[][] inputMatrix = new double[_negativeShifts + _positiveShifts + 1][];
            double[] newMzs;
            double[] newIntensities;
            // Average spacing between theoretical peaks, used to extrapolate padded bins. With a
            // single peak this divides by zero, so at least two peaks are needed. Example: peaks
            // at 500.0 and 500.5 with 3 peaks give (501.0-500.0)/2 = 0.5.
            double deltaMz = (mzs[mzs.Length - 1] - mzs[0])/ (mzs.Length - 1);
            IChargedIsotopicDistribution shiftedTheoreticalDist;

            // Create the matrix used to apply the each shift so that it can be solved be the NNLS algorithm
            for (int j = 0; j < inputMatrix.Length; j++)
            {
                // Each row is the theoretical pattern placed at offset j in a vector of length
                // peaks + shifts. For example, 3 peaks with 1 negative and 1 positive shift give 3
                // rows of length 5.
                inputMatrix[j] = new double[intensities.Length + inputMatrix.Length - 1];
                for (int i = 0; i < intensities.Length; i++)
                    inputMatrix[j][i + j] = intensities[i];
            }

            // After the transpose, rows are expanded bins and columns are shifts, which is the A
            // in Ax = b that NNLS expects.
            inputMatrix = Accord.Math.Matrix.Transpose(inputMatrix);

            // Generate new isotopic cluster to use in the fragment response test to
            // determine if the peaks matching the theoretical distribution are a fragment

            // Expanded theoretical arrays
            newMzs = new double[theoreticalDistribution.Length 
                                + _negativeShifts + _positiveShifts];
            // The expanded arrays are the same length as the matrix rows, so NNLS targets and
            // matrix bins line up one to one.
            newIntensities = new double[newMzs.Length];

            // Preserve the current delta m/z (for the edges of the shifts, will just
            // extrapolate the current picture with the delta)
            

            // Construct a temporary shifted 
            for (int i = 0; i < newMzs.Length; i++)
            {
                // Leading padded bins repeat the first intensity, so the fragment test still sees
                // signal where a left-shifted pattern would sit.
                if (i < _negativeShifts)
                {
                    newMzs[i] = mzs[0] - deltaMz * (_negativeShifts - i);
                    newIntensities[i] = intensities[0];
                }
                else if (i < _negativeShifts + mzs.Length)
                {
                    newMzs[i] = mzs[i - _negativeShifts];
                    newIntensities[i] = intensities[i - _negativeShifts];
                }
                else
                {
                    // The offset runs from 1 to _positiveShifts across the trailing padded bins.
                    // For example, with length 7 and 2 positive shifts, i = 5 gives 1 and i = 6
                    // gives 2.
                    newMzs[i] = mzs[mzs.Length - 1] + deltaMz * (i - newMzs.Length
                                    + 1 + _positiveShifts);
                    newIntensities[i] =  intensities[intensities.Length - 1];
                }
            }

            // The monoisotopic m/z moves back to the first padded bin, so this window covers every
            // shifted position.
            shiftedTheoreticalDist = new ChargedIsotopicDistribution(
                theoreticalDistribution.MonoisotopicMz - deltaMz * _negativeShifts,
                newMzs, newIntensities, theoreticalDistribution.Charge,
                theoreticalDistribution.ChargeCarrier);

            // The fragment window is taken over the expanded distribution; its fit-peak
            // intensities become b and must match the expanded bin count.
            var fragResult = IsThisAFragment(spectrum, shiftedTheoreticalDist,
                shiftedTheoreticalDist.Charge, false, spectrumStartIndex);

            if (fragResult == null)
                return null; // Unable to process an isotopic cluster

            double[] windowIntensities = fragResult.WindowExprimentalFitPeaks.GetIntensity();

            // Compute the shifts, using x = N(SX+W) to find the best shifts and weights to fit
            // the observed isotopic distribution to the theoretical with a quality metric of sum(|o - t|)
            // Where we aim for an Ax = b eqution, A is the input matrix, x is our shifts, and b is the final values
            // S is the shift matrix, W is the weights, and N is normalization so weights are in terms of percents
            double[] pickedShifts = NonNegativeLeastSquares(inputMatrix, windowIntensities);

            // Additional step to only allow shifts in one direction if that has been selected

            if (_onlyAllowOneSignShifts)
            {
                // Skips the zero-shift column at index _negativeShifts, so neither sum includes
                // the unshifted weight.
                double sumPositive = pickedShifts.Skip(_negativeShifts + 1).Sum();

                if (pickedShifts.Take(_negativeShifts).Sum() > sumPositive)
                {
                    // Refits with only the negative and zero-shift columns, then pads zeros for
                    // the positive shifts so the weight vector keeps its full length and column
                    // order.
                    pickedShifts = NonNegativeLeastSquares(inputMatrix.GetColumns(Enumerable.Range(0, _negativeShifts + 1).ToArray()),
                        windowIntensities);

                    pickedShifts = pickedShifts.Concat(Enumerable.Repeat(0.0, _positiveShifts)).ToArray();
                }
                else
                {
                    // Refits with only the zero-shift and positive columns, then puts zeros in
                    // front for the negative shifts so the indices still match the matrix columns.
                    pickedShifts = NonNegativeLeastSquares(inputMatrix.GetColumns(Enumerable.Range(_negativeShifts, _positiveShifts + 1).ToArray()),
                        windowIntensities);

                    pickedShifts = Enumerable.Repeat(0.0, _negativeShifts).Concat(pickedShifts).ToArray();
                }
            }

            // Determine the abundances of each isotopic bin using the shifts

            double totalAbundance = pickedShifts.Sum();

            // NNLS should handle this condition
            if (pickedShifts.Any(w => w < 0))
            {
                // Clamps negatives to zero and rescales the positive weights so their sum stays
                // equal to totalAbundance.
                double totalPositive = pickedShifts.Where(a => a > 0).Sum();
                for (int i = 0; i < pickedShifts.Length; i++)
                {
                    if (pickedShifts[i] < 0)
                        pickedShifts[i] = 0;
                    else
                        pickedShifts[i] = pickedShifts[i] / totalPositive * totalAbundance;
                }
            }

            // Normalized weights sum to 1, so the shifted pattern keeps the theoretical intensity
            // scale rather than the observed one.
            double[] normalizedShifts = pickedShifts.Select(d => d / totalAbundance).ToArray();

            // Apply new isotopic distribution to the mz and intensity arrays

            double[] shiftedIntensities = Accord.Math.Matrix.Dot(inputMatrix, normalizedShifts);

            // Create final isotopic distribution

            var shiftedTheoreticalDistribution = new ChargedIsotopicDistribution(
                theoreticalDistribution.MonoisotopicMz, newMzs, shiftedIntensities,
                theoreticalDistribution.Charge, theoreticalDistribution.ChargeCarrier);

            // Score the new isotopic distribution to see how accurate the fit
            // is to the observed window

            var result = base.Validate(spectrum, shiftedTheoreticalDistribution);

            if (result == null)
                return null;

            // Use new isotopic distribution, store raw intensities of each bin to use in visualizations
            double[] newTheoMzs = new double[pickedShifts.Length],
                newTheoIntensities = new double[pickedShifts.Length];
            // These are signed bin offsets: index _negativeShifts maps to 0, lower indices are
            // negative and higher ones are positive.
            int[] floatingShifts = new int[pickedShifts.Length];

            for (int i = 0; i < newTheoMzs.Length; i++)
            {
                // One m/z per shift; for example, with deltaMz 0.5, shift -1 sits 0.5 below the
                // monoisotopic m/z.
                newTheoMzs[i] = theoreticalDistribution.MonoisotopicMz +
                    deltaMz * (i - _negativeShifts);
                floatingShifts[i] = i - _negativeShifts;
            }

            // Intensities are the raw, unnormalized NNLS weights, one per shift, not a peak
            // pattern.
            var resultDist = new ChargedIsotopicDistribution(theoreticalDistribution.MonoisotopicMz,
                newTheoMzs, pickedShifts,
                theoreticalDistribution.Charge, theoreticalDistribution.ChargeCarrier);

            return new ShiftsIsotopicDistributionValidator.IsotopicValidationResult(result,
                resultDist, floatingShifts, theoreticalDistribution);
        }

        /// <summary>
        /// The explicit interface method forwards to the public Validate so that interface callers
        /// get the shifted result type.
        /// </summary>
        IIsotopicValidationResult IIsotopicDistributionQualityValidator.Validate(ICentroidSpectrumFullData spectrum,
            IChargedIsotopicDistribution theoreticalDistribution, int spectrumStartIndex)
        {
            return Validate(spectrum, theoreticalDistribution, spectrumStartIndex);
        }

        /// <summary>
        /// Perform a NNLS regression to determine weights of each isotopic bin.
        /// </summary>
        /// <param name="distMatrix">Matrix made up of the normalized - picked isotopic distribution.</param>
        /// <param name="observedIntensities">Observed intensity values normalized by their respective mass spectrum window.</param>
        /// <returns>Array of weights corresponding to each isotopic bin.</returns>
        private static double[] NonNegativeLeastSquares(double[][] distMatrix, double[] observedIntensities)
        {
            // Caps the solver at 1000 iterations with tolerance 1e-4; the weights may be
            // approximate if it stops on the iteration limit.
            var learner = new NonNegativeLeastSquares()
            {
                MaxIterations = 1000,
                Tolerance = 0.0001
            };

            return learner.Learn(distMatrix, observedIntensities).Weights;
        }
    }
}
