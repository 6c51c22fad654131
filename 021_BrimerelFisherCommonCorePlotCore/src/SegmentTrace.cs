using System.Linq;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
  // A class to represent a segment trace used for 
  // display of data from multiple segments.
  class SegmentTrace : PeaksTrace
  {
    /// <summary>
    /// When set, the master trace decides whether segmented display is used, and this trace follows
    /// it.
    /// </summary>
    public SpectrumTrace m_masterTrace = null;

    public override bool CanHaveNegativePeaks
    {
      get { return false; }
    }

    public override CursorRegion.CursorInputType TraceXValueType()
    {
      // Segment data is aligned to the mass axis
      return CursorRegion.CursorInputType.CursorMass;
    }

    /// <summary>
    /// In segmented display the x range is the segment's mass range, not the extent of the data.
    /// </summary>
    public override double TraceMinimumXdata()
    {
      if (DoSegmentedDisplay())
        return StartRange;
      else
        return base.TraceMinimumXdata();
    }
    public override double TraceMaximumXdata()
    {
      if (DoSegmentedDisplay())
        return EndRange;
      else
        return base.TraceMaximumXdata();
    }

    public override bool DoSegmentedDisplay()
    {
      if (m_masterTrace == null)
        return base.DoSegmentedDisplay();
      else
        return m_masterTrace.DoSegmentedDisplay();
    }
  }
}
