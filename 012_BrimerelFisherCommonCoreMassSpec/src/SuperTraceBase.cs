/*
 * Base for plots drawn across several traces. SetTraces and SetAxes store the trace list and the X
 * and Y axes, and subclasses read them back through protected properties when they implement Draw.
 */
using System.Collections.Generic;
using System.Drawing;
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.MassSpecPlot;

// Neutral SuperTrace
internal abstract class SuperTraceBase
{
    private List<TraceBase> m_traces;
    private Axis m_xaxis;
    private Axis m_yaxis;

    protected List<TraceBase> Traces => m_traces;

    protected Axis Xaxis => m_xaxis;

    protected Axis Yaxis => m_yaxis;

    public abstract void Draw(Graphics graphics);

    public virtual void SetTraces(List<TraceBase> traces, int offset, int traceCount)
    {
        m_traces = traces;
    }

    public virtual void SetAxes(Axis xAxis, Axis yAxis)
    {
        m_xaxis = xAxis;
        m_yaxis = yAxis;
    }
}
