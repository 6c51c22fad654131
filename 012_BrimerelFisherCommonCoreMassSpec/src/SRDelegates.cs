using System;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Interface for having other functions draw lines
    /// </summary>
    internal interface IBufferedLine
    {
        /// <summary>
        /// Starts collecting points for PathTo; any points deferred from an earlier path are drawn
        /// first.
        /// </summary>
        void BeginPath();
        /// <summary>
        /// Ends the deferred path and fills it with the given brush.
        /// </summary>
        void ClosePath(Graphics graphics, Brush brush);

        void FlushLine();

        /// <summary>
        /// GetCurrentPosition
        /// </summary>
        /// <returns>current position</returns>
        Point GetCurrentPosition();

        /// <summary>
        /// Draws with the given pen from the current position to the end point.
        /// </summary>
        void LineTo(Graphics graphics, Pen pen, int endX, int endY);

        /// <summary>
        /// Sets the current position without drawing anything.
        /// </summary>
        void MoveTo(int startX, int startY);

        // PathTo is like LineTo, but defers drawing until ClosePath (or until BeginPath is called).
        void PathTo(int x, int y);
    }

    /// <summary>
    /// Picks the pen for each flagged peak label. The pens it hands out are owned by the flagger,
    /// so dispose the flagger only after drawing is done.
    /// </summary>
    internal interface IPeakFlagger : IDisposable
    {
        /// <summary>
        /// GetDrawPen
        /// </summary>
        /// <param name="drawPen">Normal pen</param>
        /// <param name="flagText">Flag text</param>
        /// <param name="index">current index of text</param>
        /// <param name="indexOfTallest">index of tallest item</param>
        /// <param name="specialPenUsed">Special pen is used</param>
        /// <returns>Pen to use</returns>
        Pen GetDrawPen(Pen drawPen, char[] flagText, ref int index, int indexOfTallest, bool specialPenUsed);

        /// <summary>
        /// Regular pen
        /// </summary>
        /// 
        Pen RegularPen { get; }
    }

    /// <summary>
    /// Supplies one pen per label index. Hand each pen from GetPen back through FreePen, and check
    /// IsInitialized before asking for a pen.
    /// </summary>
    internal interface IPeakPen : IDisposable
    {
        /// <summary>
        /// Gets the pen for given index
        /// </summary>
        /// <param name="index">current index of text</param>
        /// <returns>Pen to use</returns>
        Pen GetPen(int index);

        /// <summary>
        /// FreePen
        /// </summary>
        /// <param name="pen">Pen to free</param>
        void FreePen(Pen pen);

        /// <summary>
        /// Gets whether pen was initialized
        /// </summary>
        /// 
        bool IsInitialized { get; }
    }

    /// <summary>
    /// Callback that fills in a TextBlock.
    /// </summary>
    public delegate void Create(TextBlock block);
}
