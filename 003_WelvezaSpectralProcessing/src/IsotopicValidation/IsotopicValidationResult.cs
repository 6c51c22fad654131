/*
 * Carries the outcome of matching one charged theoretical distribution against a spectrum. It
 * holds the scores, intensity and noise figures, the experimental and theoretical peak windows
 * used for the fit, and the spectrum index where that window starts. Most values are fixed at
 * construction, while the score fields stay settable.
 */
namespace Welveza.SpectralProcessing.IsotopicValidation;

using System.Collections.Generic;
using TopDownProteomics.MassSpectrometry;
using MassSpectrometry;

public class IsotopicValidationResult : IIsotopicValidationResult
{
    /// <summary>
    /// The probability fields start as an empty list and the text "0". FitScoreMz, FitScoreSignal,
    /// ScoreEnvelope and AggregateScoreEnvelope are not set here and start at 0.
    /// </summary>
    public IsotopicValidationResult(double fitScalar, double fitScore, double lScore, double sumIntensity, double noise, double signaltoNoise, IMzIntensityData windowExperimentalPeaks, IMzIntensityData windowExperimentalFitPeaks, IMzIntensityData windowTheoreticalPeaks, int spectrumWindowStartIndex, double averageMzError, int mostIntenseExperimentalIndex, IChargedIsotopicDistribution theoreticalChargedIsotopicDistribution)
    {
        SpectrumWindowStartIndex = spectrumWindowStartIndex;
        AverageMzError = averageMzError;
        MostIntenseExperimentalIndex = mostIntenseExperimentalIndex;
        WindowTheoreticalPeaks1 = windowTheoreticalPeaks;
        WindowExperimentalPeaks = windowExperimentalPeaks;
        WindowExprimentalFitPeaks = windowExperimentalFitPeaks;
        SignaltoNoise = signaltoNoise;
        Noise = noise;
        SumIntensity = sumIntensity;
        FitScore = fitScore;
        LScore = lScore;
        FitScalar = fitScalar;
        TheoreticalChargedIsotopicDistribution = theoreticalChargedIsotopicDistribution;
        FragmentProbability = new List<double>();
        FragmentProbabilityDisplay = "0";
    }

    /// <summary>
    /// True only for a strictly positive FitScalar; zero, negative or NaN give false.
    /// </summary>
    public bool IsFragment => FitScalar > 0;
    public double FitScalar { get; }
    public double FitScore { get; set; }
    public double FitScoreMz { get; set; }
    public double FitScoreSignal { get; set; }
    public double ScoreEnvelope { get; set; }
    public double AggregateScoreEnvelope { get; set; }
    public IList<double> FragmentProbability { get; set; }
    public string FragmentProbabilityDisplay { get; set; }
    public double LScore { get; set; }
    public double SumIntensity { get; }
    public double Noise { get; }
    public double SignaltoNoise { get; }
    /// <summary>
    /// Callers feed this back as the start index of the next search along the spectrum.
    /// </summary>
    public int SpectrumWindowStartIndex { get; }
    public double AverageMzError { get; }
    public int MostIntenseExperimentalIndex { get; }
    
    public IMzIntensityData WindowExperimentalPeaks { get; }
    /// <summary>
    /// Read together with WindowTheoreticalPeaks1 as parallel intensity arrays when charge states
    /// are merged into one neutral-mass score.
    /// </summary>
    public IMzIntensityData WindowExprimentalFitPeaks { get; }
    public IMzIntensityData WindowTheoreticalPeaks1 { get; }
    public IMzIntensityData WindowTheoreticalPeaks2 { get; }
    public IMzIntensityData WindowTheoreticalPeaksSum { get; }
    public IChargedIsotopicDistribution TheoreticalChargedIsotopicDistribution { get; }
}
