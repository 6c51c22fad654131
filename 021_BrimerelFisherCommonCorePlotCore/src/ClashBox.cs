/*
 * Keeps a list of rectangles in screen coordinates, where Top is the smaller y, and answers
 * whether a rectangle or a line segment overlaps any of them. It also finds how high a column span
 * must start to sit just above every box under it. Boxes are only appended or dropped all at once,
 * and each carries client data that ClearClientData can drop.
 */
using System.Collections.Generic;

namespace BrimerelFisher.CommonCore.PlotCore
{
    public class ClashBox
    {
        private const int InitialBoundBoxCount = 50;

        internal List<BoundingBox> Boxes => _boxes;

        private List<BoundingBox> _boxes = new List<BoundingBox>(InitialBoundBoxCount);

        public ClashBox()
        {
        }

        /// <summary>
        /// makes a deep copy of the old
        /// </summary>
        public ClashBox(ClashBox old)
        {
            // Each box is rebuilt as a new BoundingBox, so later edits to one list's boxes leave
            // the other's alone; ClientData references are shared.
            foreach (BoundingBox box in old._boxes)
            {
                _boxes.Add(new BoundingBox { Left = box.Left, Right = box.Right, Top = box.Top, Bottom = box.Bottom, ClientData = box.ClientData });
            }
        }

        public void Clear()
        {
            // A new list is made rather than clearing the old one, so a list obtained earlier
            // through Boxes keeps its contents.
            _boxes = new List<BoundingBox>(InitialBoundBoxCount);
        }

        public bool Add(int left, int right, int top, int bottom, object clientData)
        {
            BoundingBox newBox = new BoundingBox { Left = left, Right = right, Top = top, Bottom = bottom, ClientData = clientData };
            _boxes.Add(newBox);
            // The result is always false; no overlap test is made here.
            return false;
        }

        public void ClearClientData()
        {
            foreach (BoundingBox box in _boxes)
            {
                box.ClientData = null;
            }
        }

        public bool TestLine(int startX, int startY, int endX, int endY)
        {
            int lowX;
            int highX;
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
            int lowY;
            int highY;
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

            // A vertical segment is tested as a zero-width rectangle spanning its y range.
            if (startX == endX)
            {
                return Test(startX, startX, lowY, highY);
            }

            // The endpoints are swapped so the segment runs left to right, with the y pair swapped
            // to match.
            if (startX > endX)
            {
                startX = lowX;
                endX = highX;
                int temp = startY;
                startY = endY;
                endY = temp;
            }

            float slope = startX == endX ? 0 : (float)(endY - startY) / (endX - startX);

            foreach (BoundingBox box in _boxes)
            {
                if (TestLineAgainstBox(startX, endX, startY, endY, lowX, highX, box, highY, lowY, slope))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool TestLineAgainstBox(int startX, int endX, int startY, int endY, int lowX, int highX, BoundingBox testBox, int highY, int lowY, float slope)
        {
            // Box edges are inclusive. Exact checks are made only when the segment's bounding
            // rectangle overlaps the box. A horizontal segment then always hits, and so does
            // either endpoint lying inside. The line also hits when its y at the left or right
            // edge, or its x at the top edge, falls within that edge.
            if ((highY >= testBox.Top) && (lowY <= testBox.Bottom) && (highX >= testBox.Left) && (lowX <= testBox.Right))
            {
                if ((startX == endX) || (slope == 0))
                {
                    return true;
                }
                if (testBox.PointInBox(startX, startY))
                {
                    return true;
                }
                if (testBox.PointInBox(endX, endY))
                {
                    return true;
                }

                // For a segment from (0,0) to (10,10), slope 1, a box with Left 4 gives y1 = 4,
                // which is a hit if 4 lies between Top and Bottom.
                int y1 = startY + (int)(slope * (testBox.Left - startX));
                if ((testBox.Left >= lowX) && (testBox.Left <= highX) && (y1 >= testBox.Top) && (y1 <= testBox.Bottom))
                {
                    return true;
                }

                int y2 = startY + (int)(slope * (testBox.Right - startX));
                if ((testBox.Right >= lowX) && (testBox.Right <= highX) && (y2 >= testBox.Top) && (y2 <= testBox.Bottom))
                {
                    return true;
                }

                int x = startX + (int)((testBox.Top - startY) / slope);
                if ((x >= lowX) && (x <= highX) && (x >= testBox.Left) && (x <= testBox.Right))
                {
                    return true;
                }
            }

            return false;
        }

        public bool Test(int left, int right, int top, int bottom)
        {
            // Scans from the most recently added box and returns on the first overlap, with
            // inclusive edges.
            for (int index = _boxes.Count - 1; index >= 0; index--)
            {
                BoundingBox testBox = _boxes[index];
                if ((bottom >= testBox.Top) && (top <= testBox.Bottom) && (right >= testBox.Left) && (left <= testBox.Right))
                {
                    return true;
                }
            }
            return false;
        }

        // find the smallest Y, which is higher on the screen
        public int Above(int leftX, int rightX)
        {
            // noneFound turns true once any box overlapping the span has been seen; x overlap here
            // is strict, so a box that only touches leftX or rightX is ignored.
            bool noneFound = false;
            int smallestYFound = -1;
            foreach (BoundingBox testBox in _boxes)
            {
                if ((rightX > testBox.Left) && (leftX < testBox.Right))
                {
                    if (noneFound)
                    {
                        if (testBox.Top < smallestYFound)
                        {
                            smallestYFound = testBox.Top;
                        }
                    }
                    else
                    {
                        noneFound = true;
                        smallestYFound = testBox.Top;
                    }
                }
            }

            // The result is one pixel above the highest overlapping top: tops 40 and 25 give 24,
            // and with no overlapping box the result is -2.
            smallestYFound--;

            return smallestYFound;
        }
        public void Add(BoundingBox newBox)
        {
            _boxes.Add(newBox);
        }
    }
}
