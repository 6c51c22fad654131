using System.Numerics;

namespace Welveza.I2MS.Transients.Segmentation
{
    /// <summary>
    /// A segment creator that finds the breakpoints of a STORI plot by sliding linear regression: at each
    /// point the slope of the HalfLengthSlr points before it is compared with the slope of the points after
    /// it, and a point where the rise over the half window changes by more than MaxDeviationSlr (and most
    /// within GoldenPointSlr points) becomes a breakpoint. Segments are then fitted and judged as in
    /// <see cref="SegmentCreator"/>.
    /// </summary>
    public class SlrSegmentCreator : SegmentCreator
    {
        private readonly double _maxDeviation;
        private readonly int _halfLength;
        private readonly int _goldenPoint;

        public SlrSegmentCreator(StoriTransientProcessor.Parameters parameters, IThresholdAggregator aggregator = null)
            : base(parameters, aggregator)
        {
            _maxDeviation = parameters.GetParameter<double>(StoriTransientProcessor.Parameters.MaxDeviationSlr);
            _halfLength = parameters.GetParameter<int>(StoriTransientProcessor.Parameters.HalfLengthSlr);
            _goldenPoint = parameters.GetParameter<int>(StoriTransientProcessor.Parameters.GoldenPointSlr);
        }

        public override StoriPeak CreateStoriSegments(FTPeak peak, StoriPlot storiPlot, double noise_attenuation = 0.5)
        {
            if (storiPlot == null)
                throw new ArgumentNullException(nameof(storiPlot));

            var y = storiPlot.Data.Select(x => (float)Complex.Abs(x)).ToArray();
            int h = _halfLength;
            var deviation = new double[y.Length];
            for (int i = h; i + h < y.Length; i++)
            {
                var left = equalspaced_regress(y[(i - h)..(i + 1)]);
                var right = equalspaced_regress(y[i..(i + h + 1)]);
                deviation[i] = Math.Abs(right.slope - left.slope) * h;
            }

            var breakPoints = new List<int>();
            for (int i = h; i + h < y.Length; i++)
            {
                if (deviation[i] <= _maxDeviation)
                    continue;
                int from = Math.Max(0, i - _goldenPoint);
                int to = Math.Min(y.Length - 1, i + _goldenPoint);
                bool isMax = true;
                for (int j = from; j <= to && isMax; j++)
                    isMax = deviation[j] < deviation[i] || (deviation[j] == deviation[i] && j >= i);
                if (isMax)
                    breakPoints.Add(i);
            }

            var segments = new ContiguousSegments(piecewise_regression(y, breakPoints.ToArray(), (float)Complex.Abs(peak.ApexY),
                (float)(peak.NoiseMed + peak.NoiseMad)));
            segments = segments.iterative_merge_split_by_slope_similarity(y, noise_attenuation);
            return new StoriPeak(peak, storiPlot, segments);
        }
    }
}
