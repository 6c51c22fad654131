using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The override peak flagger is used only by override algorithms as it is never required if the 
    /// data system's algorithm is setting the peak colors.
    /// </summary>
    internal class DefaultPeakFlagger : IPeakFlagger
    {
        private PlotPen _regularPen;

        /// <summary>
        /// Gets the regular pen that would or would not be used depending on the algoprithm that the IPeakFlagger implements. 
        /// This is just an example of a pen.
        /// </summary>
        public PlotPen RegularPen => _regularPen;

        #region constructors
        /// <summary>
        /// Creates a new instance of the DefaultPeakFlagger class.
        /// </summary>
        /// <param name="regularColor">Sets the regular pen color to the given value.</param>
        public DefaultPeakFlagger(

            PlotColor regularColor)
        {
            _regularPen = new PlotPen(new PlotSolidColorBrush(regularColor));
        }
        #endregion constructors

        #region methods
        /// <summary>
        /// The implementation clears the text and returns the regular pen unless the special pen is used.
        /// </summary>
        /// <param name="drawPen">The pen used to draw the peak line.</param>
        /// <param name="flagText">Text, block values only used if forms coordinate system is used.</param>
        /// <param name="index">Data point to be examined. If the method returns true, the text is used to draw the peak.
        /// If the method returns false the peak is not drawn.</param>
        /// <param name="indexOfTallest">Used in the default algorithm to guarantee that one and only one 
        /// peak is marked.</param>
        /// <param name="specialPenUsed">True if the pen is the pen recommended by the caller.</param>
        /// <returns>The updated pen, to be used to draw the line.</returns>
        public PlotPen GetDrawPen(PlotPen drawPen, char[] flagText, ref int index, int indexOfTallest, bool specialPenUsed)
        {
            // Throws on a null or empty array. The first character is cleared, so no flag text is
            // produced.
            flagText[0] = '\0';

            if (!specialPenUsed)
            {
                // Returns the shared pen that this object owns; callers must not dispose it.
                drawPen = _regularPen;
            }
            return drawPen;
        }
        #endregion methods
    }
}
