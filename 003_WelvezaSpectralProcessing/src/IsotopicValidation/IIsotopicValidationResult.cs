/*
 * The settable score properties can be filled in after the result exists, while the measured
 * values, the window indices and the peak sets are read-only.
 */
namespace Welveza.SpectralProcessing.IsotopicValidation;

using System.Collections.Generic;
using TopDownProteomics.MassSpectrometry;

/// <summary>
/// Per-charge-state outcome of an isotopic distribution validation.
/// </summary>
public interface IIsotopicValidationResult
{
    double AverageMzError { get; }
    double FitScalar { get; }
    double FitScore { get; set; }
    double FitScoreMz { get; set; }
    double FitScoreSignal { get; set; }
    double ScoreEnvelope { get; set; }
    double AggregateScoreEnvelope { get; set; }
    /// <summary>
    /// A list of probabilities, with a separate display string alongside; this interface does not
    /// link the two.
    /// </summary>
    IList<double> FragmentProbability { get; set; }
    string FragmentProbabilityDisplay { get; set; }
    bool IsFragment { get; }
    double LScore { get; set; }
    int MostIntenseExperimentalIndex { get; }
    double Noise { get; }
    double SignaltoNoise { get; }
    int SpectrumWindowStartIndex { get; }
    double SumIntensity { get; }
    IChargedIsotopicDistribution TheoreticalChargedIsotopicDistribution { get; }
    IMzIntensityData WindowExperimentalPeaks { get; }
    IMzIntensityData WindowExprimentalFitPeaks { get; }
    /// <summary>
    /// Two theoretical peak sets and their sum are exposed side by side.
    /// </summary>
    IMzIntensityData WindowTheoreticalPeaks1 { get; }
    IMzIntensityData WindowTheoreticalPeaks2 { get; }
    IMzIntensityData WindowTheoreticalPeaksSum { get; }
}
