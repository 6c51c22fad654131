namespace Welveza.I2MS.Transients.Segmentation
{
    /// <summary>
    /// The linked, time-ordered linear segments of one STORI plot.
    /// </summary>
    public class ContiguousSegments
    {
        public ContiguousSegments(IList<LinearSegment> segments)
        {
            Segments = segments;
        }

        public IList<LinearSegment> Segments { get; }

        /// <summary>
        /// Merges neighbouring segments that lie on one line, refitting the merged span of y; the most similar
        /// pair is merged first and the search repeats until no pair qualifies. Their joint departs from one
        /// line by the slope difference times a·b/(a+b) (a, b their spans), so they merge when that is within
        /// the peak's noise (scaled by noise_attenuation) plus one point's rise, the plot's resolution in time:
        /// in slope, the SlopeDelta of both plus the mean slope over each span.
        /// </summary>
        public ContiguousSegments iterative_merge_split_by_slope_similarity(float[] y, double noise_attenuation)
        {
            var segments = Segments.OrderBy(x => x.Start).ToList();
            while (true)
            {
                int best = -1;
                double bestScore = double.PositiveInfinity;
                for (int i = 0; i < segments.Count - 1; i++)
                {
                    var a = segments[i];
                    var b = segments[i + 1];
                    if (a.NextSegment != b)
                        continue;
                    double tolerance = noise_attenuation * (a.SlopeDelta + b.SlopeDelta)
                        + (Math.Abs(a.Slope) + Math.Abs(b.Slope)) / 2 * (1d / (a.Stop - a.Start) + 1d / (b.Stop - b.Start));
                    double score = Math.Abs(a.Slope - b.Slope) / tolerance;
                    if (score <= 1 && score < bestScore)
                    {
                        bestScore = score;
                        best = i;
                    }
                }

                if (best < 0)
                    return new ContiguousSegments(segments);

                var first = segments[best];
                var second = segments[best + 1];
                var section = new float[second.Stop - first.Start + 1];
                Array.Copy(y, first.Start, section, 0, section.Length);
                var merged = new LinearSegment(first.Start, second.Stop, SegmentCreator.equalspaced_regress(section), first.NoiseLevel, first.FtHtConversion)
                {
                    PreviousSegment = first.PreviousSegment,
                    NextSegment = second.NextSegment
                };
                merged.insert_to_adjacent();
                segments.RemoveRange(best, 2);
                segments.Insert(best, merged);
            }
        }
    }
}
