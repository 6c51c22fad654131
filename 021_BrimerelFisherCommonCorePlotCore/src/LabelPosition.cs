
namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A class to maintain the size and position of a peak label
    /// </summary>
    internal class LabelPosition
    {
        /// <summary>
        /// Gets or sets the bottom of the bounding box for this label
        /// </summary>
        public int Bottom { get; set; }

        /// <summary>
        /// Gets or sets the top of the bounding box for this label
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Gets or sets the left of the bounding box for this label
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Gets or sets the right of the bounding box for this label
        /// </summary>
        public int Right { get; set; }

        /// <summary>
        /// Shifts the box, without resizing it, so that it lies inside the graph. Returns false and
        /// leaves the box unmoved if it is larger than the graph in either direction.
        /// </summary>
        public bool PutLabelBoxInGraph(PlotRectangle graphRectangle)
        {
            // See if it fits
            int labelBoxWidth = Right - Left + 1;
            // The +1 counts both edges as inclusive pixels, so Left 10 and Right 19 give a width
            // of 10.
            int labelBoxHeight = Bottom - Top + 1;
            int rectWidth = graphRectangle.Right - graphRectangle.Left + 1;
            int rectHeight = graphRectangle.Bottom - graphRectangle.Top + 1;
            bool rval = (labelBoxWidth <= rectWidth && labelBoxHeight <= rectHeight);
            if (rval)
            {
                // Only one horizontal shift applies. Since the box fits, moving it off one edge
                // cannot push it past the other.
                if (Left < graphRectangle.Left)
                {
                    Right += (graphRectangle.Left - Left);
                    Left = graphRectangle.Left;
                }
                else if (Right > graphRectangle.Right)
                {
                    Left -= (Right - graphRectangle.Right);
                    Right = graphRectangle.Right;
                }

                if (Top < graphRectangle.Top)
                {
                    Bottom += (graphRectangle.Top - Top);
                    Top = graphRectangle.Top;
                }
                else if (Bottom > graphRectangle.Bottom)
                {
                    Top -= (Bottom - graphRectangle.Bottom);
                    Bottom = graphRectangle.Bottom;
                }
            }
            return rval;
        }
    }
}
