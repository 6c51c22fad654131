using System;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Region selection with both data ranges put into low-to-high order at construction.
    /// </summary>
    public class GraphRegionSelectedEventArgs : EventArgs
    {
        private readonly ControlIdentification _id;
        private readonly GenericRange<Point> _pixelRange;
        private readonly DoubleRange _dataRangeX;
        private readonly DoubleRange _dataRangeY;

        public GraphRegionSelectedEventArgs(GenericRange<Point> pixelRange, DoubleRange dataRangeX,
            DoubleRange dataRangeY, ControlIdentification id)
        {
            // The pixel range is kept as dragged, so comparing it with the ordered data ranges
            // shows whether the drag ran backwards.
            _pixelRange = pixelRange;
            // ensure ranges are low to high, so users of the event can
            // determine if a low high swap has occurred
            _dataRangeX = dataRangeX.Low > dataRangeX.High ? new DoubleRange(dataRangeX.High, dataRangeX.Low) : dataRangeX;
            // A Y range of 80 to 20 is stored as 20 to 80; equal ends are kept as given.
            _dataRangeY = dataRangeY.Low > dataRangeY.High ? new DoubleRange(dataRangeY.High, dataRangeY.Low) : dataRangeY;
            _id = id;
        }

        /// <summary>
        /// Id
        /// </summary>
        public ControlIdentification Id => _id;

        /// <summary>
        /// PixelRange
        /// </summary>
        public GenericRange<Point> PixelRange => _pixelRange;

        /// <summary>
        /// DataRangeX
        /// </summary>
        public DoubleRange DataRangeX => _dataRangeX;

        /// <summary>
        /// DataRangeY
        /// </summary>
        public DoubleRange DataRangeY => _dataRangeY;
    }
}
