namespace BrimerelFisher.CommonCore.PlotCore
{
  /// <summary>
  /// A common interface among objects that can provide Mass Map data.
  /// </summary>
  public abstract class MapDataSourceBase
  {
    // True if the data is filtered
    public bool FilteredData { get; protected set; }

    // To support Mass spec data
    public bool MassSpecData { get; set; }

    // Lowest mass value
    public double LowMass { get; protected set; }

    // Highest mass in spectra .
    public double HighMass { get; set; }

    /// <summary>
    /// Number of scans aquired.
    /// </summary>
    public int Scans { get; protected set; }

    /// <summary>
    /// First spectrum number
    /// </summary>
    public int FirstSpectrum { get; protected set; }

    /// <summary>
    /// Width of the mass band that each trace covers.
    /// </summary>
    public abstract double Bandwidth { get; set; }

    public double StartTime(int scan)
    {
      return GetIndex(scan).StartTime;
    }

    /// <summary>
    /// Request whether a given scan passes a filter.
    /// </summary>
    /// <param name="scan"> Which scan index in 0 .. Scans</param>
    /// <returns>Does it pass</returns>
    public abstract bool PassesFilter(int scan);

    /// <summary>
    /// Get A graphicsScan from its index.
    /// </summary>
    /// <param name="scan">Which scan index in 0 .. Scans</param>
    /// <returns>
    /// Selected graphics scan object
    /// </returns>
    public abstract GraphicsScan GetIndex(int scan);

    /// <summary>
    /// Unlike GetIndex, this takes a scan number rather than an index.
    /// </summary>
    public abstract GraphicsScan GetScan(int scan);
  }
}
