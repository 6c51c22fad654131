namespace Welveza.SpectralProcessing
{
  /// <summary>
  /// One centroid found in profile data.
  /// </summary>
  public interface ICentroidPeak
  {
  }
}
