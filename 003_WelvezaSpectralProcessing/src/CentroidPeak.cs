namespace Welveza.SpectralProcessing
{
  /// <summary>
  /// Mutable holder for one centroid. Centroider fills it with score -1 and with noise and baseline
  /// at 0, and sets NumPointsMerged to the number of profile points used.
  /// </summary>
  public class CentroidPeak : ICentroidPeak
  {
    public CentroidPeak(double mz, double intensity, double noise, double baseline, double resolution, double score = 0, int numPointsMerged = 0)
    {
      Mz = mz;
      Intensity = intensity;
      Noise = noise;
      Baseline = baseline;
      Resolution = resolution;
      Score = score;
      NumPointsMerged = numPointsMerged;
    }

    public double Mz { get; set; }
    public double Intensity { get; set; }

    /// <summary>
    /// Gets or sets the baseline.
    /// </summary>
    public double Baseline { get; set; }

    /// <summary>
    /// Gets or sets the noise.
    /// </summary>
    public double Noise { get; set; }

    /// <summary>
    /// Number of source data points folded into this peak; 0 unless the caller sets it.
    /// </summary>
    public int NumPointsMerged { get; set; }

    /// <summary>
    /// Gets or sets the resolution.
    /// </summary>
    public double Resolution { get; set; }

    /// <summary>
    /// Gets or sets the score.
    /// </summary>
    public double Score { get; set; }
  }
}
