/*
 * Holds a list of integer rectangles that are already occupied and answers whether a new rectangle
 * or line segment would overlap any of them. Callers Add boxes, then ask Test, TestLine or Above.
 * Every edge comparison is inclusive except in Above. A smaller Y is higher up, since Above picks
 * the smallest Top. The copy constructor duplicates each box but keeps the same ClientData
 * references.
 */
using System;
using System.Collections.Generic;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    internal class ClashBox
    {
        /// <summary>
        /// Exposes the live list, so callers can change it directly; Clear replaces the list, and
        /// any reference taken earlier then goes stale.
        /// </summary>
        internal List<BoxInt> Boxes
        {
            get { return _boxes; }
        }

        private List<BoxInt> _boxes = new List<BoxInt>(50);

        public ClashBox()
        {
        }

        public ClashBox(ClashBox old)
        {
            foreach (var box in old._boxes)
            {
                _boxes.Add(new BoxInt()
                {
                    Left = box.Left,
                    Right = box.Right,
                    Top = box.Top,
                    Bottom = box.Bottom,
                    ClientData = box.ClientData
                });
            }
        }

        internal class BoxInt
        {
            public int Left {get; set;}
            public int Right {get; set;}
            public int Top {get; set;}
            public int Bottom {get; set;}
            public object ClientData {get; set;}

            /// <summary>
            /// Inclusive on all four edges, so a point lying on a border counts as inside.
            /// </summary>
            public bool PointInBox(int x, int y)
            {
                bool returnValue = (x.CompareTo(Left) >= 0) && (x.CompareTo(Right) <= 0) &&
                                (y.CompareTo(Top) >= 0) && (y.CompareTo(Bottom) <= 0);
                return returnValue;
            }
        }

        public void Clear()
        {
            _boxes = new List<BoxInt>(50);
        }

        /// <summary>
        /// Appends without any clash test, so overlapping or duplicate boxes are kept; the result
        /// is false in every case.
        /// </summary>
        public bool Add(int left, int right, int top, int bottom, object clientData)
        {
            BoxInt box = new BoxInt();

            box.Left = left;
            box.Right = right;
            box.Top = top;
            box.Bottom = bottom;
            box.ClientData = clientData;
            _boxes.Add(box);
            return false;
        }

        public void ClearClientData()
        {
            foreach (BoxInt i in _boxes)
            {
                i.ClientData = null;
            }
        }

        public bool TestLine(int startX, int startY, int endX, int endY)
        {
            // Test if a line clashes with any other line
            int lowX, highX;
            int lowY, highY;

            if (startX < endX)
            {
                lowX = startX;
                highX = endX;
            }
            else
            {
                lowX = endX;
                highX = startX;
            }
            if (startY < endY)
            {
                lowY = startY;
                highY = endY;
            }
            else
            {
                lowY = endY;
                highY = startY;
            }
            // A vertical segment is tested as a zero-width rectangle covering its Y span.
            if (startX == endX)
                return (Test(startX, startX, lowY, highY));

            // Reorders the endpoints so start is the left one, swapping the Ys with them so the
            // slope sign is kept.
            if (startX > endX)
            {
                startX = lowX;
                endX = highX;
                int t = startY;
                startY = endY;
                endY = t;
            }

            float slope;
            if (startX == endX)
            {
                slope = 0.0f;
            }
            else
            {
                // Float slope of the left-to-right segment, e.g. (0,0) to (10,5) gives 0.5.
                slope = (float)((endY - startY) / (float)(endX - startX));
            }

            // Stops at the first box hit; boxes are tried in insertion order.
            foreach (var box in _boxes)
            {
                bool hit = TestLineAgainstBox(startX, endX, startY, endY, lowX, highX, box, highY, lowY, slope);
                if (hit) return true;
            }

            return false;
        }

        private static bool TestLineAgainstBox(int startX, int endX, int startY, int endY, int lowX, int highX, BoxInt testBox, int highY,
            int lowY, float slope)
        {
            // Quick rejection: the segment's bounding rectangle must overlap the box before any
            // edge crossing is computed.
            if ((highY >= testBox.Top) && (lowY <= testBox.Bottom) && (highX >= testBox.Left) && (lowX <= testBox.Right))
            {
                // Check for line hitting box, standard line equations
                // They will be correct and safe to calculate unless the two
                // boxes overlap totally
                if (startX == endX || slope == 0.0f)
                {
                    // It is vertical, so has to hit box
                    return true;
                }
                    
                if (testBox.PointInBox(startX, startY)) 
                    return true;
                if (testBox.PointInBox(endX, endY)) 
                    return true;

                // See if line end has dropped into box
                int testY = startY + (int)(slope * (testBox.Left - startX));
                // Crossing of the box's left edge, e.g. start (0,0) with slope 0.5 and Left 4
                // gives testY 2, a hit if 2 lies between Top and Bottom and 4 lies within the
                // segment's X span.
                if ((testBox.Left >= lowX) && (testBox.Left <= highX) && (testY >= testBox.Top) && (testY <= testBox.Bottom))
                    return true;

                testY = startY + (int)(slope * (testBox.Right - startX));
                if ((testBox.Right >= lowX) && (testBox.Right <= highX) && (testY >= testBox.Top) && (testY <= testBox.Bottom))
                    return true;

                // Crossing of the top edge, solving for X; slope is non-zero here because zero
                // slopes returned above.
                int testX = startX + (int)((testBox.Top - startY) / slope);
                if ((testX >= lowX) && (testX <= highX) && (testX >= testBox.Left) && (testX <= testBox.Right))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Inclusive overlap test, scanning newest boxes first and stopping at the first overlap.
        /// </summary>
        public bool Test(int left, int right, int top, int bottom)
        {
            // Test if the region overlaps any current box
            for (int i = _boxes.Count - 1; i >= 0; i--)
            {
                BoxInt box = _boxes[i];
                if ((bottom >= box.Top) && (top <= box.Bottom) &&
                    (right >= box.Left) && (left <= box.Right))
                    return true;
            }
            return false;
        }

        public int Above(int leftX, int rightX)
        {
            // Return latest Y value of top of a box in the bounds..
            bool top = false;
            int returnValue = -1;

            // Find highest hit Y
            foreach (BoxInt box in _boxes)
            {
                // Strict comparisons, so a box that only touches leftX or rightX is not counted.
                if ((rightX > box.Left) && (leftX < box.Right))
                {
                    if (top)
                    {
                        if (box.Top < returnValue)
                            returnValue = box.Top;
                    }
                    else
                    {
                        top = true;
                        returnValue = box.Top;
                    }
                }
            }
            // Returns one row above the highest overlapping box, e.g. tops 40 and 25 give 24; with
            // no overlapping box the result is -2.
            returnValue--;

            return returnValue;
        }
    }
}
