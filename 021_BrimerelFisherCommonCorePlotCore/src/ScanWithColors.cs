/*
 * Pairs a scan with a colour array by assigning the source scan's property values to a new
 * Scan-derived object.
 */
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
  public class ScanWithColors : Scan
  {
    public ScanWithColors(Scan scan, PlotColor[] colors)
    {
      CentroidScan = scan.CentroidScan;
      IsUserTolerance = scan.IsUserTolerance;
      MassResolution = scan.MassResolution;
      PreferCentroids = scan.PreferCentroids;
      ScanStatistics = scan.ScanStatistics;
      ScanType = scan.ScanType;
      SegmentedScan = scan.SegmentedScan;
      ToleranceUnit = scan.ToleranceUnit;


      // Stored as given; may be null.
      Colors = colors;
    }

    public PlotColor[] Colors { get; set; }
  }
}
