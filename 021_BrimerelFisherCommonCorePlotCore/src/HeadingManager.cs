using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Sets headers on all four potential positions for a TextBlock header
    /// </summary>
    public class HeadingManager
    {
        /// <summary>
        /// Identifies the desired position of the header
        /// </summary>
        public enum HeaderPosition
        {
            /// <summary>
            /// Desired position is top of rectangle
            /// </summary>
            Top,
            /// <summary>
            /// Desired position is bottom of rectangle
            /// </summary>
            Bottom,
            /// <summary>
            /// Desired position is right of rectangle
            /// </summary>
            Right,
            /// <summary>
            /// Desired position is left of rectangle
            /// </summary>
            Left
        }
        /// <summary>
        /// The header settings are cached so SetHeader() can reapply them, for example after
        /// GraphPlot has been replaced.
        /// </summary>
        private GraphPlotBase _graphPlot;
        private TextBlock _topHeader;
        private TextBlock _bottomHeader;
        private TextBlock _rightHeader;
        private TextBlock _leftHeader;
        private bool _leftToTop;
        private bool _leftToBottom;
        private bool _rightToTop;
        private bool _rightToBottom;

        /// <summary>
        /// Graph to receive headers
        /// </summary>
        public GraphPlotBase GraphPlot { get { return _graphPlot; } set { _graphPlot = value; } }

        /// <summary>
        /// Constructor 
        /// </summary>
        public HeadingManager():this(null)
        {
            
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graphPlot">Graph to receive headers</param>
        public HeadingManager(GraphPlotBase graphPlot)
        {
            _graphPlot = graphPlot;
        }

        /// <summary>
        /// Set a particular header to a particular position
        /// </summary>
        /// <param name="headerPosition">Desired position of header</param>
        /// <param name="textBlock">Text block to display</param>
        /// <param name="toTop">If set to one of the sides and true, will ensure the header is at the top of the graph</param>
        /// <param name="toBottom">If set to one of the sides and  true, will ensure the header is at the bottom of the graph</param>
        public virtual void SetHeader(HeaderPosition headerPosition, TextBlock textBlock, bool toTop, bool toBottom)
        {
            switch (headerPosition)
            {
                case HeaderPosition.Bottom:
                    _graphPlot?.SetBottomHeader(textBlock);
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
                // Top and any unknown position both end up here.
                default:
                    _graphPlot?.SetTopHeader(textBlock);
                    _topHeader = textBlock;
                    break;
            }
        }

        /// <summary>
        /// Re-apply all headings if they have been assigned
        /// </summary>
        public virtual void SetHeader()
        {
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
