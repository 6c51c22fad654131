/*
 * Base for drawables that span several traces at once. Callers hand it the trace list and the two
 * axes through SetTraces and SetAxes before calling Draw. Subclasses then read them through the
 * protected getters, which stay null until those setters have run.
 */
using System.Collections.Generic;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    public abstract class SuperTraceBase
    {
        //region Methods

        public abstract void Draw(IPlotRender graphics);

        /// <summary>
        /// The list reference is stored as given, so later changes the caller makes to that list
        /// are seen through Traces.
        /// </summary>
        public virtual void SetTraces(List<TraceBase> traces, int offset, int traceCount)
        {
            _traces = traces;
        }

        public virtual void SetAxes(Axis axisX, Axis axisY)
        {
            _xaxis = axisX;
            _yaxis = axisY;
        }

        //region Properties

        protected List<TraceBase> Traces
        {
            get { return _traces; }
        }

        protected Axis Xaxis
        {
            get { return _xaxis; }
        }

        protected Axis Yaxis
        {
            get { return _yaxis; }
        }

        //region Fields

        private List<TraceBase> _traces;

        private Axis _xaxis;

        // ReSharper disable once InconsistentNaming
        private Axis _yaxis;
    }
}
