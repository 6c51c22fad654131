/*
 * Trace type used for each mass band of a map plot: a FloatTrace whose x-value type is set through
 * SetXType and whose y-value type is always CursorNone.
 */
using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
  /// <summary>
  /// This trace flavor uses a SetData method of float[]
  /// </summary>
  [CLSCompliant(false)]
  internal class MapTrace : FloatTrace
  {
    protected CursorRegion.CursorInputType m_XType;
    public override CursorRegion.CursorInputType TraceXValueType() => m_XType;
    public override CursorRegion.CursorInputType TraceYValueType()
    {
      return CursorRegion.CursorInputType.CursorNone;
    }
    public CursorRegion.CursorInputType SetXType(CursorRegion.CursorInputType XType)
    {
      return m_XType = XType;
    }
  }
}
