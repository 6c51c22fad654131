namespace Welveza.SpectralProcessing
{
  /// <summary>
  /// One centroid found in profile data.
  /// </summary>
  public interface ICentroidPeak
  {
    double Mz { get; set; }
    double Intensity { get; set; }
    double Baseline { get; set; }
    double Noise { get; set; }
    int NumPointsMerged { get; set; }
    double Resolution { get; set; }
    double Score { get; set; }
  }
}
