/*
 * Builds a GraphicsScan from a segmented scan, with the header taken from the statistics and
 * segmented data, and then attaches peaks either from a label stream or from the segmented data.
 */
using BrimerelFisher.CommonCore.Data.FilterEnums;
using BrimerelFisher.CommonCore.Data.Interfaces;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
  public class SpectrumConverters
  {
    public static GraphicsScan SegmentedScanToGraphicsScan(ISegmentedScanAccess segmentedScanData, IScanStatisticsAccess stats, ICentroidStreamAccess labelStream, bool plotLabelDataOnly, PlotColor[] peakColors = null)
    {
      //set the header data once
      var ret = GraphicsScan.InitializeHeader(stats, segmentedScanData);

      // Label sticks are used only when a stream exists and label-only plotting is requested; the
      // first mass range bounds them, and peakColors may be null.
      if (labelStream != null && plotLabelDataOnly)
      {
        var scanRangeForOneSegment = segmentedScanData.MassRanges[0];
        ret.AttachLabelDataSticks(labelStream, scanRangeForOneSegment, peakColors);
      }
      else
      {
        ret.AttachSegmentedScanData(segmentedScanData, peakColors);
      }
      return ret;
    }
  }
}
