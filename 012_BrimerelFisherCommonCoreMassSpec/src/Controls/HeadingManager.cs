/*
 * Keeps the four headings of a graph (top, bottom, right, left) and passes each one to the
 * assigned plot. The first SetHeader overload applies one heading and remembers it. The
 * parameterless overload reapplies all four remembered headings, so they can be restored on a plot
 * assigned later through GraphPlot.
 */
namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    public class HeadingManager
    {
        /// <summary>
        /// May be null. Headings are then only remembered, and are applied by a later parameterless
        /// SetHeader call.
        /// </summary>
        private GraphPlotBase _graphPlot;
        private TextBlock _topHeader;
        private TextBlock _bottomHeader;
        private TextBlock _rightHeader;
        private TextBlock _leftHeader;
        /// <summary>
        /// The extend flags are kept only for the side headings, because the top and bottom plot
        /// calls take no such flags.
        /// </summary>
        private bool _leftToTop;
        private bool _leftToBottom;
        private bool _rightToTop;
        private bool _rightToBottom;

        public GraphPlotBase GraphPlot
        {
            get => _graphPlot;
            set => _graphPlot = value;
        }
        /// <summary>
        /// Top is 0, so a default HeaderPosition value is treated as Top.
        /// </summary>
        public enum HeaderPosition
        {
            Top = 0,
            Bottom,
            Right,
            Left
        }

        /// <summary>
        /// HeadingManager.
        /// </summary>
        public HeadingManager()
        {
        }

        /// <summary>
        /// HeadingManager.
        /// </summary>
        /// <param name="graphPlot"></param>
        public HeadingManager(GraphPlotBase graphPlot)
        {
            _graphPlot = graphPlot;
        }

        /// <summary>
        /// SetHeader.
        /// </summary>
        /// <param name="headerPosition"></param>
        /// <param name="textBlock"></param>
        /// <param name="toTop"></param>
        /// <param name="toBottom"></param>
        public virtual void SetHeader(HeaderPosition headerPosition, TextBlock textBlock, bool toTop, bool toBottom)
        {
            // The default branch handles Top and also any value outside the enum. For Top and
            // Bottom, toTop and toBottom are ignored.
            switch (headerPosition)
            {
                case HeaderPosition.Bottom:
                    _graphPlot?.SetBottomHeader(textBlock);
                    // The heading is stored whether or not a plot is assigned, so it can be
                    // reapplied later.
                    _bottomHeader = textBlock;
                    break;
                case HeaderPosition.Right:
                    _graphPlot?.SetRightHeader(textBlock, toTop, toBottom);
                    _rightHeader = textBlock;
                    _rightToTop = toTop;
                    _rightToBottom = toBottom;
                    break;
                case HeaderPosition.Left:
                    _graphPlot?.SetLeftHeader(textBlock, toTop, toBottom);
                    _leftHeader = textBlock;
                    _leftToTop = toTop;
                    _leftToBottom = toBottom;
                    break;
                default:
                    _graphPlot?.SetTopHeader(textBlock);
                    _topHeader = textBlock;
                    break;
            }
        }

        /// <summary>
        /// SetHeader.
        /// </summary>
        public virtual void SetHeader()
        {
            // All four sides are sent, including sides never set, which pass a null text block
            // with both flags false.
            if (_graphPlot != null)
            {
                _graphPlot.SetTopHeader(_topHeader);
                _graphPlot.SetBottomHeader(_bottomHeader);
                _graphPlot.SetRightHeader(_rightHeader, _rightToTop, _rightToBottom);
                _graphPlot.SetLeftHeader(_leftHeader, _leftToTop, _leftToBottom);
            }
        }
    }
}
