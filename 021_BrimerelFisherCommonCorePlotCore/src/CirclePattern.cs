/*
 * Walks one quarter of a circle of the given radius in integer steps and passes each point to a
 * callback. CircleBounds uses this to record, for each row from the top down to the center row,
 * the largest x offset reached, which is the circle's right half-width on that row.
 */
using System;

namespace BrimerelFisher.CommonCore.PlotCore
{
    public class CirclePattern
    {
        public delegate void PointDelivery(int xOffset, int yOffset);

        private int[] _rightBounds;
        private int _radius;

        public CirclePattern()
        {
            _rightBounds = new int[20];
        }

        public int[] RightBounds => _rightBounds;

        public int Radius => _radius;

        public void CircleBounds(int radius)
        {
            SendQuadrantPoints(radius, DeliverPointToRightBounds);
        }

        public void SendQuadrantPoints(int radius, PointDelivery pointDelivery)
        {
            _radius = radius;
            _rightBounds = new int[radius + 1];

            int x = 0;
            int y = -radius;
            // md is x*x + y*y - radius*radius at the current point, so it is 0 at the start.
            int md = 0;

            pointDelivery(x, y);
            do
            {
                int dx = (2 * x) + 1;
                int dy = (2 * y) + 1;
                int horizD = dx + dy;
                // manD, hmD and cmmD are md after stepping x, y or both, since moving x to x+1
                // adds 2x+1 and moving y to y+1 adds 2y+1; the step with the least absolute error
                // wins.
                int manD = md + dx;
                int hmD = md + dy;
                int cmmD = md + horizD;
                int hmmD = Math.Abs(manD);
                int hyD = Math.Abs(hmD);
                int cmmmD = Math.Abs(cmmD);

                if (hmmD > hyD)
                {
                    y++;
                    if (cmmmD > hyD)
                    {
                        md = hmD;
                    }
                    else
                    {
                        x++;
                        md = cmmD;
                    }
                }
                else
                {
                    x++;
                    if (cmmmD > hmmD)
                    {
                        md = manD;
                    }
                    else
                    {
                        y++;
                        md = cmmD;
                    }
                }

                pointDelivery(x, y);
            } while (y != 0);
        }

        private void DeliverPointToRightBounds(int offsetX, int offsetY)
        {
            // Radius 1 delivers (0,-1) then (1,0), so RightBounds becomes [1, 0].
            _rightBounds[-offsetY] = Math.Max(_rightBounds[-offsetY], offsetX);
        }
    }
}
