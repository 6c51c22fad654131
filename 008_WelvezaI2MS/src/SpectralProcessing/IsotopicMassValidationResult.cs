/*
 * Holds one isotopic-distribution validation outcome, filled by
 * I2MSIsotopicDistributionMassQualityValidator; only BestScore can be changed afterwards.
 */
using TopDownProteomics.MassSpectrometry;

namespace Welveza.I2MS.SpectralProcessing;
public class IsotopicMassValidationResult
{
    public IsotopicMassValidationResult(double fitScalar,
                                        double fitScore,
                                        double bestScore,
                                        double lScore,
                                        double sumIntensity,
                                        double noise,
                                        double signaltoNoise,
                                        IMzIntensityData windowExperimentalPeaks1,
                                        IMzIntensityData windowExperimentalPeaks2,
                                        IMzIntensityData windowTheoreticalPeaks1,
                                        int spectrumWindowStartIndex,
                                        double averageMzError,
                                        int mostIntenseExperimentalIndex,
                                        IIsotopicDistribution isotopicDistribution)
    {
        FitScalar = fitScalar;
        FitScore = fitScore;

        LScore = lScore;
        SumIntensity = sumIntensity;

        Noise = noise;
        SignaltoNoise = signaltoNoise;

        WindowExperimentalPeaks1 = windowExperimentalPeaks1;
        WindowExperimentalPeaks2 = windowExperimentalPeaks2;
        WindowTheoreticalPeaks1 = windowTheoreticalPeaks1;

        SpectrumWindowStartIndex = spectrumWindowStartIndex;
        AverageMzError = averageMzError;
        MostIntenseExperimentalIndex = mostIntenseExperimentalIndex;

        IsotopicDistribution = isotopicDistribution;

        BestScore = bestScore;
    }

    public double FitScalar { get; }
    /// <summary>
    /// From ValidateMass this is the unshifted fit score discounted by the shifted-offset
    /// comparison; from Validate alone it equals BestScore.
    /// </summary>
    public double FitScore { get; }

    /// <summary>
    /// Undiscounted fit score of the unshifted distribution: 0 when no fit was made, otherwise
    /// between 0 and 1.
    /// </summary>
    public double BestScore { get; set; }
    /// <summary>
    /// 0 when a fit was scored and positive infinity when it was not.
    /// </summary>
    public double LScore { get; }
    public double SumIntensity { get; }

    public double Noise { get; }
    /// <summary>
    /// Fitted apex height above baseline divided by noise above baseline; 0 when no fit was made.
    /// </summary>
    public double SignaltoNoise { get; }

    public IMzIntensityData WindowExperimentalPeaks1 { get; }
    public IMzIntensityData WindowExperimentalPeaks2 { get; }
    /// <summary>
    /// Theoretical m/z with fitted intensities, or the unscaled theoretical distribution when no
    /// fit was made.
    /// </summary>
    public IMzIntensityData WindowTheoreticalPeaks1 { get; }

    public int SpectrumWindowStartIndex { get; }
    public double AverageMzError { get; }
    public int MostIntenseExperimentalIndex { get; }
    public IIsotopicDistribution IsotopicDistribution { get; }
}
