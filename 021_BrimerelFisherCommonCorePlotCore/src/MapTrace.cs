using System;

namespace BrimerelFisher.CommonCore.PlotCore
{
  /// <summary>
  /// This trace flavor uses a SetData method of float[]
  /// </summary>
  [CLSCompliant(false)]
  internal class MapTrace : FloatTrace
  {
    protected CursorRegion.CursorInputType m_XType;
    /// <summary>
    /// The x type is whatever SetXType last stored; the y type is always CursorNone.
    /// </summary>
    public override CursorRegion.CursorInputType TraceXValueType() => m_XType;
    public override CursorRegion.CursorInputType TraceYValueType()
    {
      return CursorRegion.CursorInputType.CursorNone;
    }
    public CursorRegion.CursorInputType SetXType(CursorRegion.CursorInputType XType)
    {
      return m_XType = XType;
    }

    /// <summary>
    /// Gets or sets the mapping from scan index to time, as given to SetIndexToData.
    /// </summary>
    internal IndexToData XData { get; set; }

    public override bool CanHaveNegativePeaks => false;

    public override DoubleRange LimitsOfY() => new DoubleRange(MinimumYdataValue(), MaximumYdataValue());

    public override double MaximumYdataValueInDisplayedRange() => MaximumYdataValue();

    /// <summary>
    /// The time of the first scan; 0 without data.
    /// </summary>
    public override double TraceMinimumXdata()
    {
      GetData(out _, out int length);
      return XData != null && length > 0 ? XData.Convert(0) : 0;
    }

    /// <summary>
    /// The time of the last scan; 0 without data.
    /// </summary>
    public override double TraceMaximumXdata()
    {
      GetData(out _, out int length);
      return XData != null && length > 0 ? XData.Convert(length - 1) : 0;
    }
  }
}
