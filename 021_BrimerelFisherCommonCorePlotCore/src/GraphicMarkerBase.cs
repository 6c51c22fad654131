using System;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    public abstract class GraphicMarkerBase
    {
        #region Properties


        /// This is the intensity where the line or shape will start.
        public double StartIntensity { get; set; }

        /// This is the intensity where the line or shape will end.
        public double EndIntensity { get; set; }

        /// This is the position where the line or shape will start.
        public double StartPosition { get; set; }

        /// This is the position that the line or shape will end.
        public double EndPosition { get; set; }


        /// Gets or sets the symbol at markers ends.
        public ISymbol SymbolAtMarkerEnds { get; set; }

        public int TraceMarkerDrawnOn { get; set; }

        public int IdValue { get; set; }

        public string GroupName { get; set; }

        public bool ExcludeFromScaling { get; set; }

        #endregion

        /// <summary>
        /// Compares position and intensity with exact double equality. It throws if marker is null.
        /// </summary>
        public bool SameLocation(GraphicMarkerBase marker) {
            return StartIntensity == marker.StartIntensity
              && EndIntensity == marker.EndIntensity
              && StartPosition == marker.StartPosition
              && EndPosition == marker.EndPosition;
        }

        /// <summary>
        /// Only the end points inside the closed range [startRange, endRange] count. If neither is
        /// inside, maximum is returned unchanged.
        /// </summary>
        internal virtual double GetMaximumOverXRange(double startRange, double endRange, double maximum) {
            if (StartPosition >= startRange && StartPosition <= endRange) {
                maximum = Math.Max(maximum, StartIntensity);
            }

            if (EndPosition >= startRange && EndPosition <= endRange) {
                maximum = Math.Max(maximum, EndIntensity);
            }

            return maximum;
        }


        #region Protected methods

        /// <summary>
        /// Implementations return true when they handled this marker in this pass.
        /// </summary>
        internal abstract bool DrawMarker(
            IPlotRender plotRender,
            bool behind,
            DataScaler scalerX,
            DataScaler scalerY,
            Amplify amplify,
            int traceMarkerDrawnOn,
            SavedPen cache
        );

        internal abstract bool HitTest(int x, int y, Amplify amplify, CursorRegion region,
          double leftPosition, double rightPosition,
          double bottomIntensity, double topIntensity, int traceId);

        #endregion
    }
}
