/*
 * Immutable event data for a zoom on a control. It carries a zoomed flag, the pixel rectangle of
 * the zoom, the matching X and Y data ranges, and the identity of the control that raised it. All
 * values are fixed in the constructor.
 */
using System;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    public class ControlZoomedEventArgs : EventArgs
    {
        private readonly bool m_zoomed;
        private readonly ControlIdentification m_id;
        /// <summary>
        /// Start and end pixel points of the zoom area, kept as one pair.
        /// </summary>
        private readonly GenericRange<Point> m_pixelRange;
        /// <summary>
        /// The data ranges are stored exactly as passed. Unlike GraphRegionSelectedEventArgs, they
        /// are not reordered, so Low may be greater than High.
        /// </summary>
        private readonly DoubleRange m_dataRangeX;
        private readonly DoubleRange m_dataRangeY;

        /// <summary>
        /// ControlZoomedEventArgs
        /// </summary>
        /// <param name="zoomed"></param>
        /// <param name="pixelRange"></param>
        /// <param name="dataRangeX"></param>
        /// <param name="dataRangeY"></param>
        /// <param name="id"></param>
        public ControlZoomedEventArgs(bool zoomed, GenericRange<Point> pixelRange, DoubleRange dataRangeX,
            DoubleRange dataRangeY, ControlIdentification id)
        {
            m_zoomed = zoomed;
            m_pixelRange = pixelRange;
            m_dataRangeX = dataRangeX;
            m_dataRangeY = dataRangeY;
            // Only the reference is stored, so later edits to this ControlIdentification are
            // visible through Id.
            m_id = id;
        }

        /// <summary>
        /// Zoomed
        /// </summary>
        public bool Zoomed => m_zoomed;

        /// <summary>
        /// Id
        /// </summary>
        public ControlIdentification Id => m_id;

        /// <summary>
        /// Pixel Range
        /// </summary>
        public GenericRange<Point> PixelRange => m_pixelRange;

        /// <summary>
        /// DataRangeX
        /// </summary>
        public DoubleRange DataRangeX => m_dataRangeX;

        /// <summary>
        /// DataRangeY
        /// </summary>
        public DoubleRange DataRangeY => m_dataRangeY;
    }
}
