namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Computes the points of a circle quadrant and its right-hand bounds.
    /// </summary>
    public class CirclePattern
    {
        /// <summary>
        /// Define a delegate for delivering points
        /// </summary>
        /// <param name="xOffset">relative x offset</param>
        /// <param name="yOffset">relative y offset</param>
        public delegate void PointDelivery(int xOffset, int yOffset);

        private int[] _rightBounds;
        private int _radius;

        /// <summary>
        /// Initializes a new instance of the CirclePattern class.
        /// </summary>
        public CirclePattern()
        {
            // Placeholder only; each call to SendQuadrantPoints replaces this with an array of
            // radius + 1 entries.
            _rightBounds = new int[20];
        }

        /// <summary>
        /// Gets the array of right extrema.
        /// </summary>
        public int[] RightBounds
        {
            get { return _rightBounds; }
        }

        /// <summary>
        /// Gets the radius of the last computed pattern.
        /// </summary>
        public int Radius
        {
            get { return _radius; }
        }

        /// <summary>
        /// Compute the bounding box for the pattern starting at 0,0.
        /// </summary>
        /// <param name="radius">The radius of the circle.</param>
        public void CircleBounds(int radius)
        {
            // Fills RightBounds[d] with the widest x offset at d rows above the center. For
            // example, radius 2 gives entries for d = 2, 1 and 0.
            SendQuadrantPoints(radius, DeliverPointToRightBounds);
        }

        /// <summary>
        /// Transmit the list of points on a quadrant line
        /// </summary>
        /// <param name="radius">integer radius</param>
        /// <param name="pointDelivery">delivery method</param>
        public void SendQuadrantPoints(int radius, PointDelivery pointDelivery)
        {
            // Integer midpoint-style stepping: t1 tracks the error x² + y² − r², and each step
            // picks whichever move of x, y or both keeps that error smallest.
            int x, y, dx, dy, t1, tx, t2, sum, tsum;

            _radius = radius;
            _rightBounds = new int[radius + 1];

            x = 0;
            // Starts at the top of the circle, with y negative, and walks clockwise to the
            // right-hand side where y is 0.
            y = -radius;
            t1 = 0;
            pointDelivery(x, y);
            do
            {
                // dx and dy are the change in x² and y² for a one-step move: (x+1)² − x² = 2x + 1.
                dx = x + x + 1;
                dy = y + y + 1;
                sum = dx + dy;
                tx = t1 + dx;
                t2 = t1 + dy;
                tsum = t1 + sum;
                // Every branch moves y, x or both, so y always reaches 0 and the loop ends for any
                // radius ≥ 0. For radius 0 the loop body still runs once.
                if (System.Math.Abs(tx) > System.Math.Abs(t2))
                {
                    if (System.Math.Abs(tsum) > System.Math.Abs(t2))
                    {
                        y++;
                        t1 = t2;
                    }
                    else
                    {
                        y++;
                        x++;
                        t1 = tsum;
                    }
                }
                else
                {
                    if (System.Math.Abs(tsum) > System.Math.Abs(tx))
                    {
                        x++;
                        t1 = tx;
                    }
                    else
                    {
                        y++;
                        x++;
                        t1 = tsum;
                    }
                }
                pointDelivery(x, y);
            } while (y != 0);
        }

        /// <summary>
        /// Method to collect maximum offsets.
        /// </summary>
        /// <param name="offsetX">relative x offset</param>
        /// <param name="offsetY">relative y offset</param>
        private void DeliverPointToRightBounds(int offsetX, int offsetY)
        {
            // Only y offsets from −radius to 0 are delivered, so −offsetY stays inside the radius
            // + 1 array.
            _rightBounds[-offsetY] = System.Math.Max(_rightBounds[-offsetY], offsetX);
        }
    }
}
