namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A connected run of segments from a start point.
    /// </summary>
    public class PlotPathFigure
    {
        public PlotPathFigure()
        {
        }

        public PlotPathFigure(PlotPoint start, IEnumerable<PlotPathSegment> segments, bool isFilled, bool isClosed)
        {
            StartPoint = start;
            Segments.AddRange(segments);
            IsFilled = isFilled;
            IsClosed = isClosed;
        }

        public PlotPoint StartPoint { get; set; }
        public List<PlotPathSegment> Segments { get; } = new List<PlotPathSegment>();
        public bool IsFilled { get; set; }
        public bool IsClosed { get; set; }

        internal IEnumerable<PlotPoint> AllPoints()
        {
            yield return StartPoint;
            foreach (var segment in Segments)
            {
                switch (segment)
                {
                    case PlotLineSegment line:
                        yield return line.PathPoint;
                        break;
                    case PlotPolyBezierSegment bezier:
                        foreach (var point in bezier.Points)
                        {
                            yield return point;
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// One part of a figure.
    /// </summary>
    public abstract class PlotPathSegment
    {
    }

    /// <summary>
    /// A move (IsLine false) or a straight line (IsLine true) to a point.
    /// </summary>
    public class PlotLineSegment : PlotPathSegment
    {
        public PlotLineSegment(PlotPoint point, bool isLine)
        {
            PathPoint = point;
            IsLine = isLine;
        }

        public PlotPoint PathPoint { get; }
        public bool IsLine { get; }

        /// <summary>
        /// Gets or sets whether the line is drawn without anti-aliasing.
        /// </summary>
        public bool Aliased { get; set; }
    }

    /// <summary>
    /// Cubic bezier curves, three points (two controls and an end) each.
    /// </summary>
    public class PlotPolyBezierSegment : PlotPathSegment
    {
        public PlotPolyBezierSegment(PlotPoint[] points)
        {
            Points = points;
        }

        public PlotPoint[] Points { get; }
    }
}
