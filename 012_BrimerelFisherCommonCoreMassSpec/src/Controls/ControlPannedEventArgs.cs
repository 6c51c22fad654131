using System;
using System.Drawing;
namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Immutable snapshot of one pan gesture: pixel end points plus the matching data values,
    /// tagged with the control that panned.
    /// </summary>
    public class ControlPannedEventArgs : EventArgs
    {
        private readonly Point m_start;
        private readonly Point m_end;
        private readonly double m_startValue;
        private readonly double m_endValue;
        private readonly ControlIdentification m_id;

        /// <summary>
        /// ControlPannedEventArgs
        /// </summary>
        /// <param name = "start"></param>
        /// <param name = "end"></param>
        /// <param name="startValue"></param>
        /// <param name="endValue"></param>
        /// <param name="id"></param>
        public ControlPannedEventArgs(Point start, Point end, double startValue, double endValue, ControlIdentification id)
        {
            // Start and end are kept in the order given, so a leftward pan can have a start pixel
            // to the right of its end pixel.
            m_start = start;
            m_end = end;
            m_startValue = startValue;
            m_endValue = endValue;
            // The id reference is shared with the caller, not copied, so later changes to it show
            // through this event.
            m_id = id;
        }

        /// <summary>
        /// Id
        /// </summary>
        public ControlIdentification Id => m_id;

        /// <summary>
        /// Start
        /// </summary>
        public Point Start => m_start;

        /// <summary>
        /// End
        /// </summary>
        public Point End => m_end;

        /// <summary>
        /// StartValue
        /// </summary>
        public double StartValue => m_startValue;

        /// <summary>
        /// EndValue
        /// </summary>
        public double EndValue => m_endValue;
    }
}
