using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Immutable pair of data coordinates for a point on the graph.
    /// </summary>
    public class GraphPointEventArgs : EventArgs
    {
        private readonly double _x;
        private readonly double _y;

        /// <summary>
        /// GraphPointEventArgs
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public GraphPointEventArgs(double x, double y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// X
        /// </summary>
        public double X => _x;

        /// <summary>
        /// Y
        /// </summary>
        public double Y => _y;
    }
}
