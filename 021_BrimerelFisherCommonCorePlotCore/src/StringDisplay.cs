/*
 * Adds vertical layout state to the width-based text splitting of StringSplit: the row spacing,
 * the current row, whether to draw, and an optional vertical clip point. Xstart and Ystart are
 * read and written from outside, and NextLine simply reports Ystart.
 */
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    internal abstract class StringDisplay : StringSplit
    {
        //region Constructors

        public StringDisplay(string fullString, string delimiter, IPlotRender graphics, int xwidth, int distancey,
                             int newCurrentRow, bool draw, bool isYclipped, int newYclipPoint)
            : base(fullString, delimiter, graphics, xwidth)
        {
            _ydistance = distancey;
            _currentRow = newCurrentRow;
            _shouldDraw = draw;
            _yclip = isYclipped;
            if (isYclipped)
            {
                // _yclipPoint is assigned only when clipping is on; otherwise it keeps the field
                // default 0.
                _yclipPoint = newYclipPoint;
            }
        }

        //region Properties

        public int NextLine { get { return Ystart; } }

        public int Xstart { get; set; }

        /// <summary>
        /// NextLine returns this value, so changing Ystart also changes what NextLine reports.
        /// </summary>
        public int Ystart { get; set; }

        //region Fields

        protected int _ydistance;

        protected int _currentRow;

        protected int _yclipPoint;

        protected bool _shouldDraw;

        protected bool _yclip;
    }
}
