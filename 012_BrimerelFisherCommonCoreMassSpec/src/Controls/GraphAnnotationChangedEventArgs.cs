using System;
using System.Drawing;
namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Immutable record of an annotation made on one trace, built from two pixel corners and their
    /// data ranges.
    /// </summary>
    public class GraphAnnotationChangedEventArgs : EventArgs
    {
        private readonly GenericRange<Point> m_pixelRange;
        private readonly DoubleRange m_xDataRange;
        private readonly DoubleRange m_yDataRange;
        private readonly int m_selectedTrace;
        private readonly ControlIdentification m_id;

        /// <summary>
        /// GraphAnnotationChangedEventArgs
        /// </summary>
        /// <param name = "start"></param>
        /// <param name = "end"></param>
        /// <param name = "xDataRange"></param>
        /// <param name = "yDataRange"></param>
        /// <param name = "selectedTrace"></param>
        /// <param name = "id"></param>
        public GraphAnnotationChangedEventArgs(Point start, Point end, DoubleRange xDataRange, DoubleRange yDataRange,
            int selectedTrace, ControlIdentification id)
        {
            // The two corner points are packed into one range here, so callers supply loose points
            // while handlers read a range.
            m_pixelRange = new GenericRange<Point>(start, end);
            // Data ranges are kept in the order given and are not normalised.
            m_xDataRange = xDataRange;
            m_yDataRange = yDataRange;
            // Index of the trace the annotation belongs to, stored without range checking.
            m_selectedTrace = selectedTrace;
            m_id = id;
        }

        /// <summary>
        /// PixelRange
        /// </summary>
        public GenericRange<Point> PixelRange => m_pixelRange;

        /// <summary>
        /// XDataRange
        /// </summary>
        public DoubleRange XDataRange => m_xDataRange;

        /// <summary>
        /// YDataRange
        /// </summary>
        public DoubleRange YDataRange => m_yDataRange;

        /// <summary>
        /// SelectedTrace
        /// </summary>
        public int SelectedTrace => m_selectedTrace;

        /// <summary>
        /// Id
        /// </summary>
        public ControlIdentification Id => m_id;
    }
}
